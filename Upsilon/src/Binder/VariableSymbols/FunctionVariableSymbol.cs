/*
 * Base for function symbols that can hold several call options, each with its own parameter types.
 * GetFirstValid picks the first option that fits the argument types given; subclasses fill the
 * option list and decide parameter validation.
 */
using Upsilon.BaseTypes;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Upsilon.Binder.VariableSymbols
{
    public abstract class FunctionVariableSymbol : VariableSymbol
    {
        public abstract bool ValidateParameters(ImmutableArray<BoundExpression> callingParameters);

        /// <summary>
        /// The option list starts empty; only this class and subclasses can replace it, and their
        /// order sets which option GetFirstValid prefers.
        /// </summary>
        public List<FunctionVariableSymbolOption> FunctionOption { get; protected set; } = new List<FunctionVariableSymbolOption>();

        public bool IsCoroutine { get; }

        public FunctionVariableSymbol(string name, bool local, bool isCoroutine) : base(name, Type.FunctionDefinition, local)
        {
            IsCoroutine = isCoroutine;
        }

        /// <summary>
        /// Returns null when no option fits.
        /// </summary>
        public FunctionVariableSymbolOption GetFirstValid(TypeContainer[] types)
        {
            return FunctionOption.FirstOrDefault(x =>
            {
                var funcParameters = x.GetParameterTypes();
                // An option only fits a call with as many arguments as it has parameters.
                if (funcParameters.Length != types.Length)
                    return false;
                for (int i = 0; i < funcParameters.Length; i++)
                {
                    TypeContainer scriptFuncType = funcParameters[i];
                    TypeContainer calledType = types[i];

                    // An Unknown type on either side accepts the argument without a check.
                    if (scriptFuncType == Type.Unknown || calledType == Type.Unknown)
                        continue;

                    // A parameter accepts an argument if its type flags include all of the
                    // argument's flags. For example, a parameter typed Number|String accepts a
                    // Number but rejects a Table.
                    if (!scriptFuncType.Type.HasFlag((Type)calledType))
                        return false;
                }

                return true;
            });
        }
    }
}
