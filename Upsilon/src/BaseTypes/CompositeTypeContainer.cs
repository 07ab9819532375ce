/*
 * A table type that also carries a list of element types. Its text form is the table type followed
 * by those types in parentheses.
 */
using System.Collections.Immutable;
using System.Linq;

namespace Upsilon.BaseTypes
{
    public class CompositeTypeContainer : TypeContainer
    {
        public ImmutableArray<TypeContainer> Types { get; }

        public CompositeTypeContainer(ImmutableArray<TypeContainer> types) : base(Type.Table)
        {
            Types = types;
        }

        public override string ToString()
        {
            return Type + " (" + string.Join(", ", Types) + ")";
        }
    }
}
