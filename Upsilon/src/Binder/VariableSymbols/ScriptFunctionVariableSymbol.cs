/*
 * Binder symbol for a function defined in script code, where each option holds the declared
 * parameter symbols and the result type. ValidateParameters accepts a call when some option has
 * exactly as many parameters as there are arguments. Each argument must also fit by Type flags,
 * and a userdata argument must fit by type name or by a shared internal type.
 */
using System.Collections.Immutable;
using System.Linq;
using Upsilon.BaseTypes;
using Upsilon.BoundTypes;

namespace Upsilon.Binder.VariableSymbols
{
    public class ScriptFunctionVariableSymbol : FunctionVariableSymbol
    {
        public ScriptFunctionVariableSymbol(string name, bool local, ImmutableArray<VariableSymbol> parameters, TypeContainer resultType,
            bool isCoroutine) : base(name, local, isCoroutine)
        {
            FunctionOption.Add(new ScriptFunctionVariableOption(resultType, parameters));
        }

        public override bool ValidateParameters(ImmutableArray<BoundExpression> callingParameters)
        {
            foreach (var option in FunctionOption)
            {
                if (!(option is ScriptFunctionVariableOption scriptFunctionVariableOption))
                    continue;
                // There are no optional parameters here, so the argument count must match exactly.
                if (scriptFunctionVariableOption.Parameters.Length != callingParameters.Length)
                    continue;

                bool valid = true;

                for (int i = 0; i < scriptFunctionVariableOption.Parameters.Length; i++)
                {
                    var parameter = scriptFunctionVariableOption.Parameters[i];
                    var boundExpression = callingParameters[i];

                    // An untyped parameter, or an argument that is unknown or nil, skips every
                    // check for that position.
                    if (parameter.TypeContainer == Type.Unknown || boundExpression.ValueType == Type.Unknown || boundExpression.ValueType == Type.Nil)
                        continue;

                    if (!parameter.TypeContainer.Type.HasFlag(boundExpression.ValueType))
                    {
                        valid = false;
                        break;
                    }

                    if (parameter.TypeContainer.Type.HasFlag(Type.UserData))
                    {
                        var variable = Binder.ResolveVariable(boundExpression, null);
                        if (variable != null && variable.TypeContainer == Type.UserData)
                        {
                            var userDataName = parameter.TypeContainer.UserData;
                            // A userdata parameter with no type name accepts any userdata
                            // argument, and the loop moves on to the next parameter.
                            if (string.IsNullOrEmpty(userDataName))
                                continue;
                            if (!string.Equals(userDataName, boundExpression.ValueType.UserData))
                            {

                                // When the names differ, the argument still fits if its bound
                                // type's internal C# types include the first internal type of the
                                // parameter's bound type. Otherwise the option is rejected.
                                System.Type subType = BoundTypeHandler
                                    .GetTypeDefinition(userDataName).ValidInternalTypes.FirstOrDefault();
                                var boundType = BoundTypeHandler.GetTypeDefinition(boundExpression.ValueType.UserData);
                                if (boundType.ValidInternalTypes.Contains(subType))
                                    continue;
                                valid = false;
                                break;
                            }
                        }
                    }
                }

                if (!valid)
                    continue;

                // The first option that fits decides the result, and later options are not
                // checked.
                return true;
            }

            return false;
        }
    }

    public class ScriptFunctionVariableOption : FunctionVariableSymbolOption
    {
        public ImmutableArray<VariableSymbol> Parameters { get; }
        public bool IsBound { get; set; }

        public ScriptFunctionVariableOption(TypeContainer resultType, ImmutableArray<VariableSymbol> parameters) : base(resultType)
        {
            Parameters = parameters;
        }

        /// <summary>
        /// The type container of each declared parameter, in order.
        /// </summary>
        public override TypeContainer[] GetParameterTypes()
        {
            return Parameters.Select(x => x.TypeContainer).ToArray();
        }
    }
}
