/*
 * Indexes a type's public static C# operator methods by OperatorType at construction and caches
 * each one's parameter-type hash codes. GetBinaryOperator and GetUnaryOperator reduce generic
 * operand types to their generic definitions, then compare them against those hashes. Each returns
 * the first matching MethodInfo, or null when nothing matches. Only the eight operator names in
 * the switch are recognised; comparison and other operators are not loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Upsilon.BaseTypes.UserData
{
    using Type = System.Type;

    public class UserDataTypeOperators
    {
        private readonly Dictionary<OperatorType, List<OperatorMethod>> _operatorMethods;

        /// <summary>
        /// Any IReflect works here; only its public static methods are inspected.
        /// </summary>
        public UserDataTypeOperators(IReflect t)
        {
            //Locate all the operators defined in the given type, and
            //cache all their method references.
            var methods = t.GetMethods(BindingFlags.Static | BindingFlags.Public);
            _operatorMethods = new Dictionary<OperatorType, List<OperatorMethod>>();
            foreach (var method in methods)
            {
                switch (method.Name)
                {
                    case "op_UnaryPlus":
                        LoadMethod(OperatorType.UnaryPlus, method);
                        break;
                    case "op_UnaryNegation":
                        LoadMethod(OperatorType.UnaryNegation, method);
                        break;
                    case "op_LogicalNot":
                        LoadMethod(OperatorType.LogicalNot, method);
                        break;
                    case "op_Addition":
                        LoadMethod(OperatorType.Addition, method);
                        break;
                    case "op_Subtraction":
                        LoadMethod(OperatorType.Subtraction, method);
                        break;
                    case "op_Multiply":
                        LoadMethod(OperatorType.Multiplication, method);
                        break;
                    case "op_Division":
                        LoadMethod(OperatorType.Division, method);
                        break;
                    case "op_Modulus":
                        LoadMethod(OperatorType.Modulo, method);
                        break;
                }
            }
        }

        /// <summary>
        /// Overloads of one operator build up in a single list in reflection order, and that order
        /// decides which match the lookup methods return first.
        /// </summary>
        private void LoadMethod(OperatorType type, MethodInfo method)
        {
            if (_operatorMethods.TryGetValue(type, out List<OperatorMethod> list))
            {
                list.Add(new OperatorMethod(method));
            }
            else
            {
                _operatorMethods.Add(type, new List<OperatorMethod>()
                {
                    new OperatorMethod(method)
                });
            }
        }

        public MethodInfo GetBinaryOperator(OperatorType op, Type leftType, Type rightType)
        {
            // Null here and null at the end both mean no usable operator for these types.
            if (!_operatorMethods.TryGetValue(op, out var methodList))
            {
                //Type doesn't have any defined operators, so we return early.
                return null;
            }

            // Example: an operand of type List<int> is compared as List<>.
            if (leftType.IsGenericType)
                leftType = leftType.GetGenericTypeDefinition();
            
            if (rightType.IsGenericType)
                rightType = rightType.GetGenericTypeDefinition();

            foreach (var method in methodList)
            {
                // Types are matched by exact hash code, so an operand of a subclass, or of a type
                // with only an implicit conversion, does not match the declared parameter.
                if (method.ParameterTypeHashes[0] == leftType.GetHashCode() &&
                    method.ParameterTypeHashes[1] == rightType.GetHashCode())
                    return method.Info;
                
                if (method.ParameterTypeHashes[1] == rightType.GetHashCode() &&
                    method.ParameterTypeHashes[0] == leftType.GetHashCode())
                    return method.Info;
            }

            return null;
        }
        
        /// <summary>
        /// As in the binary lookup, a generic operand type is reduced to its generic definition.
        /// </summary>
        public MethodInfo GetUnaryOperator(OperatorType op, Type operandType)
        {
            if (!_operatorMethods.TryGetValue(op, out var methodList))
            {
                //Type doesn't have any defined operators, so we return early.
                return null;
            }

            if (operandType.IsGenericType)
                operandType = operandType.GetGenericTypeDefinition();

            foreach (var method in methodList)
            {
                // Only the first parameter is checked, which is the sole parameter of a C# unary
                // operator.
                if (method.ParameterTypeHashes[0] == operandType.GetHashCode())
                    return method.Info;
            }

            return null;
        }

        private class OperatorMethod
        {
            public OperatorMethod(MethodInfo info)
            {
                Info = info;
                // Hashes are computed once here, so each lookup only compares integers.
                ParameterTypeHashes = info.GetParameters().Select(x => x.ParameterType.GetHashCode()).ToArray();
            }

            public MethodInfo Info { get; }

            public int[] ParameterTypeHashes { get; }
        }
    }
}
