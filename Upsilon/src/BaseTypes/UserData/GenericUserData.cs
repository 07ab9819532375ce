/*
 * Exposes any other host object to scripts by looking up the UserDataType for its runtime type
 * once, at construction. Member reads and writes and binary and unary operators are all passed to
 * that type info along with the wrapped object. Errors it reports are logged to the diagnostics at
 * the given span instead of being thrown.
 */
using Upsilon.BaseTypes.ScriptTypeInterfaces;
using Upsilon.Evaluator;
using Upsilon.Text;

namespace Upsilon.BaseTypes.UserData
{
    internal sealed class GenericUserData : ScriptType, IUserData, IIndexable
    {
		private readonly UserDataType _typeInfo;

        /// <summary>
        /// obj must not be null, since GetType is called on it; the script type name comes from the
        /// bound name in the type info.
        /// </summary>
        public GenericUserData(object obj)
        {
			Value = obj;
			var t = obj.GetType();
			_typeInfo = UserDataTypeHandler.GetTypeInfo(t);
            Type = new TypeContainer(_typeInfo.BoundTypeName);
        }

        public override TypeContainer Type { get; }
        
        private object Value { get; }

        public override object ToCSharpObject()
        {
            return Value;
        }

        public override System.Type GetCSharpType()
        {
            return Value.GetType();
        }

        public ScriptType Get(Diagnostics diagnostics, TextSpan span, ScriptType index, EvaluationScope scope)
        {
	        // Any index, whatever its script type, is turned into text and used as a member name.
	        string member = index.ToCSharpObject().ToString();
	        (ScriptType scriptType, bool isError, string errorMessage) = _typeInfo.Get(Value, member);
	        
	        if (isError)
	        {
		        diagnostics.LogError(errorMessage, span);
	        }

	        // The value from the type info is returned even when an error was logged.
	        return scriptType;
        }
        public void Set(Diagnostics diagnostics, TextSpan span, ScriptType index, ScriptType value)
        {
	        string member = index.ToCSharpObject().ToString();
	        (bool isError, string errorMessage) = _typeInfo.Set(Value, member, value);
	        
	        if (isError)
	        {
		        diagnostics.LogError(errorMessage, span);
	        }
        }

        public (ScriptType Value, bool Error) BinaryOperator(ScriptType left, OperatorType op, ScriptType right)
        {
	        return _typeInfo.BinaryOperator(Value, left, op, right);
        }
        
        public (ScriptType Value, bool Error) UnaryOperator(ScriptType operand, OperatorType op)
        {
	        return _typeInfo.UnaryOperator(Value, operand, op);
        }

        protected bool Equals(GenericUserData other)
        {
            return Value.Equals(other.Value);
        }

        /// <summary>
        /// A host object of the wrapped runtime type is compared with obj.Equals(Value), so the
        /// wrapper can equal the raw object it holds.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() == Value.GetType())
            {
                return obj.Equals(Value);
            }
            if (obj.GetType() != GetType()) return false;
            return Equals((GenericUserData) obj);
        }
    }
}
