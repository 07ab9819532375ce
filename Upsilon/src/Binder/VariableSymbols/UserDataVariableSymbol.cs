/*
 * Binder symbol for a userdata variable. Its reported type comes from its bound type definition
 * when one is set and from a stored container otherwise.
 */
using Upsilon.BaseTypes;
using Upsilon.BoundTypes;

namespace Upsilon.Binder.VariableSymbols
{
    public class UserDataVariableSymbol : VariableSymbol
    {
        private TypeContainer _typeContainer;

        public BoundTypeDefinition BoundTypeDefinition { get; set; }
        public UserDataBoundTypeDefinition Parent { get; }

        public UserDataVariableSymbol(string name, TypeContainer typeContainer, bool isLocal) : base(name, typeContainer, isLocal)
        {
            _typeContainer = typeContainer;
        }

        public UserDataVariableSymbol(string name, BoundTypeDefinition type, bool isLocal, UserDataBoundTypeDefinition parent = null)
            : base(name, type.ScriptType, isLocal)
        {
            BoundTypeDefinition = type;
            Parent = parent;
        }

        /// <summary>
        /// The setter writes only the fallback, so while a definition is set, assigning here does
        /// not change what is read.
        /// </summary>
        public override TypeContainer TypeContainer
        {
            get => BoundTypeDefinition?.ScriptType ?? _typeContainer;
            set => _typeContainer = value;
        }
    }
}
