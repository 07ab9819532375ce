using Upsilon.BaseTypes;

namespace Upsilon.BoundTypes
{
    /// <summary>
    /// What the binder knows about a type name: its script type, and the host types that stand for it.
    /// </summary>
    public class BoundTypeDefinition
    {
        public BoundTypeDefinition(TypeContainer scriptType, System.Type[] validInternalTypes)
        {
            ScriptType = scriptType;
            ValidInternalTypes = validInternalTypes;
        }

        public TypeContainer ScriptType { get; }
        public System.Type[] ValidInternalTypes { get; }
    }
}
