/*
 * Binder symbol for a function supplied by the host. It can hold several overloads, each with its
 * own parameter list, result type and optional method that computes the result type from the
 * arguments. ValidateParameters decides whether a call's arguments fit some overload by checking
 * arity, type flags and expected userdata names. GetResultType takes the first overload whose
 * arity and type flags fit and reports its result type.
 */
using System.Linq;
using System.Reflection;
using Upsilon.BaseTypes;
using Upsilon.Binder.VariableSymbols;
using Upsilon.BoundTypes;

namespace Upsilon.Binder.VariableSymbols
{
    public class InternalFunctionVariableSymbol : FunctionVariableSymbol
    {
        public InternalFunctionVariableSymbol(string name, bool local, TypeContainer resultType,
            InternalFunctionParameter[] functionParameters, MethodInfo overrideResultType, bool isCoroutine) : base(name, local, isCoroutine)
        {
            // This constructor stores a single overload. The list constructor below sets several
            // overloads at once when they are merged.
            FunctionOption.Add(new InternalFunctionVariableOption(resultType, functionParameters, overrideResultType));
        }

        /// <summary>
        /// One parameter of an overload. ValidTypes is the set of Type flags an argument may have.
        /// ExpectedUserData limits which userdata type names are accepted, and the first
        /// constructor leaves it null.
        /// </summary>
        public class InternalFunctionParameter
        {

            public string Name { get; }
            public TypeContainer ValidTypes { get; }
            public string[] ExpectedUserData { get; }
            public bool IsOptional { get; }

            public InternalFunctionParameter(string name, TypeContainer type, bool isOptional)
            {
                ValidTypes = type;
                IsOptional = isOptional;
                Name = name;
            }

            public InternalFunctionParameter(string name, TypeContainer type, string[] expectedUserData,
                bool isOptional)
            {
                ValidTypes = type;
                ExpectedUserData = expectedUserData;
                IsOptional = isOptional;
                Name = name;
            }
        }

        /// <summary>
        /// Used for merging internal functions. Overloaded functions.
        /// </summary>
        public InternalFunctionVariableSymbol(string name, bool local, System.Collections.Generic.List<FunctionVariableSymbolOption> options, bool isCoroutine) : base(name, local, isCoroutine)
        {
            FunctionOption = options;
        }

        /// <summary>
        /// Returns true for the first overload that takes the argument count, leaving out only
        /// optional parameters, and whose every argument fits.
        /// </summary>
        public override bool ValidateParameters(System.Collections.Immutable.ImmutableArray<BoundExpression> callingParameters)
        {
            foreach (var option in FunctionOption)
            {
                if (!(option is InternalFunctionVariableOption internalFunctionVariableOption))
                    continue;

                // An overload is tried only when it has at least as many parameters as there are
                // arguments and no more required parameters than arguments. With parameters
                // (required, optional), a call with one or two arguments passes this check and a
                // call with three does not.
                if (internalFunctionVariableOption.FunctionParameters.Length < callingParameters.Length ||
                    internalFunctionVariableOption.FunctionParameters.Count(x => !x.IsOptional) > callingParameters.Length)
                    continue;

                bool valid = true;

                for (int i = 0; i < callingParameters.Length; i++)
                {
                    InternalFunctionParameter internalFunctionParameter = internalFunctionVariableOption.FunctionParameters[i];
                    BoundExpression boundExpression = callingParameters[i];

                    // An argument whose type is unknown at bind time, or that is nil, is accepted
                    // for any parameter. A parameter declared Unknown accepts any argument.
                    if (boundExpression.ValueType == Type.Unknown || boundExpression.ValueType == Type.Nil)
                        continue;

                    if (internalFunctionParameter.ValidTypes == Type.Unknown)
                        continue;

                    // HasFlag requires every flag of the argument's type to be in the parameter's
                    // set. A parameter that allows Number and String therefore accepts a String
                    // argument.
                    if (!internalFunctionParameter.ValidTypes.Type.HasFlag(boundExpression.ValueType))
                    {
                        valid = false;
                        break;
                    }

                    if (internalFunctionParameter.ValidTypes.Type.HasFlag(Type.UserData))
                    {
                        // The bound type name is checked against ExpectedUserData only when the
                        // argument resolves to a userdata variable. A null list accepts any
                        // userdata.
                        var variable = Binder.ResolveVariable(boundExpression, null);
                        if (variable != null && variable.TypeContainer == Type.UserData)
                        {
                            UserDataBoundTypeDefinition boundTypeDefinition = (UserDataBoundTypeDefinition) ((UserDataVariableSymbol) variable).BoundTypeDefinition;
                            if (internalFunctionParameter.ExpectedUserData != null && !internalFunctionParameter.ExpectedUserData.Contains(boundTypeDefinition.Name))
                            {
                                valid = false;
                                break;
                            }
                        }
                    }
                }

                if (!valid)
                    continue;

                return true;
            }

            return false;
        }

        public TypeContainer GetResultType(BoundExpression[] parameters)
        {
            foreach (var option in FunctionOption)
            {
                if (!(option is InternalFunctionVariableOption internalFunctionVariableOption))
                    continue;

                // This uses the same arity filter as ValidateParameters but checks only the type
                // flags. Unknown or nil arguments get no special treatment, and userdata names are
                // not compared.
                if (internalFunctionVariableOption.FunctionParameters.Length < parameters.Length ||
                    internalFunctionVariableOption.FunctionParameters.Count(x => !x.IsOptional) > parameters.Length)
                    continue;

                bool valid = true;

                for (int i = 0; i < parameters.Length; i++)
                {
                    InternalFunctionParameter internalFunctionParameter = internalFunctionVariableOption.FunctionParameters[i];
                    BoundExpression boundExpression = parameters[i];

                    if (!internalFunctionParameter.ValidTypes.Type.HasFlag(boundExpression.ValueType))
                    {
                        valid = false;
                        break;
                    }
                }

                if (!valid)
                    continue;

                // The override is invoked as a static method whose single argument is the whole
                // parameter array, and its result is cast to TypeContainer. Without an override,
                // the declared result type is returned.
                return internalFunctionVariableOption.OverrideResultType == null
                    ? internalFunctionVariableOption.ResultType
                    : (TypeContainer)internalFunctionVariableOption.OverrideResultType.Invoke(null, new object[] { parameters });
            }

            // Reached when no overload fits the arguments.
            return Type.Unknown;
        }
    }

    public class InternalFunctionVariableOption : FunctionVariableSymbolOption
    {
        public InternalFunctionVariableSymbol.InternalFunctionParameter[] FunctionParameters { get; }
        public MethodInfo OverrideResultType { get; }

        public InternalFunctionVariableOption(TypeContainer resultType, InternalFunctionVariableSymbol.InternalFunctionParameter[] functionParameters, MethodInfo overrideResultType) : base(resultType)
        {
            FunctionParameters = functionParameters;
            OverrideResultType = overrideResultType;
        }

        /// <summary>
        /// The valid type set of each parameter, in declaration order.
        /// </summary>
        public override TypeContainer[] GetParameterTypes()
        {
            return FunctionParameters.Select(x => x.ValidTypes).ToArray();
        }
    }
}
