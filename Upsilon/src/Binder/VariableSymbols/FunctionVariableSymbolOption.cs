using Upsilon.BaseTypes;

namespace Upsilon.Binder.VariableSymbols
{
    public abstract class FunctionVariableSymbolOption
    {
        public FunctionVariableSymbolOption(TypeContainer resultType)
        {
            ResultType = resultType;
        }

        public abstract TypeContainer[] GetParameterTypes();

        //Allow us to modify it after the fact, objects are just references in that way.
        public TypeContainer ResultType { get; internal set; }
    }
}
