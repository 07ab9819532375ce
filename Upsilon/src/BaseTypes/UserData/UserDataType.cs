/*
 * Caches reflection data for one registered host type so scripts can read and write its members
 * and apply its operators. The constructor reduces generic types to their definition. It indexes
 * public fields, properties and methods by lower-cased name, groups methods that share a name or a
 * ScriptFunctionAttribute name into one UserDataMethod, and skips methods marked UpsilonHidden.
 * Get and Set first check that the value's type, reduced the same way, is this type, then look the
 * member up case-insensitively: fields first, then properties, then (in Get) methods. Failures
 * come back as an error flag and message rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Upsilon.BaseTypes.ScriptFunction;
using Upsilon.BoundTypes;
using Upsilon.Evaluator;
using Upsilon.StandardLibraries;

namespace Upsilon.BaseTypes.UserData
{
    using Type = System.Type;

    internal class UserDataType
    {
        public UserDataType(Type type)
        {
            if (type.IsGenericType)
            {
                type = type.GetGenericTypeDefinition();
            }

            Type = type;
            BoundTypeName = BoundTypeHandler.GetTypeName(type);
            // Keys are lower-cased, so ToDictionary throws ArgumentException if two public fields,
            // or two properties, differ only by case.
            Variables = type.GetFields().ToDictionary(x => x.Name.ToLowerInvariant(), x => x);
            Properties = type.GetProperties().ToDictionary(x => x.Name.ToLowerInvariant(), x => x);
            Methods = new Dictionary<string, UserDataMethod>();

            // GetMethods also returns inherited public methods, static ones and accessors such as
            // get_X, so these are registered under their lower-cased names as well.
            foreach (MethodInfo method in type.GetMethods())
            {
                var hidden = method.GetCustomAttribute(typeof(UpsilonHiddenAttribute));
                if (hidden != null)
                    //Method is hidden from Upsilon Runtime
                    continue;

                var name = method.Name.ToLowerInvariant();

                // An attribute name replaces the C# name as the key, so differently named C#
                // methods can be merged under one script name.
                if (method.GetCustomAttribute(typeof(ScriptFunctionAttribute)) is ScriptFunctionAttribute attribute)
                    name = attribute.Name.ToLowerInvariant();
                
                // Methods whose keys match after lower-casing become parts of one UserDataMethod,
                // in reflection order.
                if (Methods.TryGetValue(name, out UserDataMethod m))
                {
                    m.LoadMethodPart(method);
                }
                else
                {
                    Methods.Add(name, new UserDataMethod(method));
                }
            }

            OperatorHandler = new UserDataTypeOperators(type);
        }

        public string BoundTypeName { get; }

        private Type Type { get; }

        private Dictionary<string, FieldInfo> Variables { get; }

        private Dictionary<string, PropertyInfo> Properties { get; }

        private Dictionary<string, UserDataMethod> Methods { get; }

        private UserDataTypeOperators OperatorHandler { get; }

        public (ScriptType Value, bool Error, string ErrorMessage) Get(object value, string member)
        {
            var type = value.GetType();
            if (type.IsGenericType)
                type = type.GetGenericTypeDefinition();

            // Because both sides are reduced to the generic definition, a List<int> value passes
            // the check for a type registered as List<string>.
            if (type != Type)
                return (null, true, "Invalid Type");

            member = member.ToLowerInvariant();

            if (Variables.TryGetValue(member, out FieldInfo info))
            {
                // The member is re-resolved by its original name on the value's runtime type, so a
                // closed generic instance uses its own member rather than the open definition's.
                var field = value.GetType().GetField(info.Name);
                return (TypeConversion.ToScriptType(field!.GetValue(value)), false, default);
            }

            if (Properties.TryGetValue(member, out PropertyInfo propInfo))
            {
                var propertyInfo = value.GetType().GetProperty(propInfo.Name);
                // If the runtime type lacks the property, lookup falls through to methods.
                if (propertyInfo != null)
                    return (TypeConversion.ToScriptType(propertyInfo.GetValue(value, BindingFlags.GetProperty,
                        UpsilonBinder.Default, null, CultureInfo.InvariantCulture)), false, default);
            }

            if (Methods.TryGetValue(member, out UserDataMethod method))
            {
                // A return type assignable to IEnumerator marks the method as a coroutine; only
                // the first overload's return type is checked.
                var isCoroutine = typeof(System.Collections.IEnumerator).IsAssignableFrom(method.ReturnType);
                // Each Get builds a new function bound to this value, with direct manipulation off
                // unless the method's attribute turns it on.
                return (new ScriptMethodInfoFunction(method, value, false, isCoroutine), false, default);
            }

            return (null, true, $"Can't find public member '{member}' on type '{Type}'.");
        }

        public (bool Error, string ErrorMessage) Set(object value, string member, ScriptType newValue)
        {
            member = member.ToLowerInvariant();

            var type = value.GetType();
            if (type.IsGenericType)
                type = type.GetGenericTypeDefinition();

            if (type != Type)
                return (true, "Invalid Type");

            if (Variables.TryGetValue(member, out FieldInfo info))
            {
                var field = value.GetType().GetField(info.Name);
                // The script value itself is handed to SetValue, and UpsilonBinder.Default is left
                // to convert it to the field type.
                field!.SetValue(value, newValue, BindingFlags.SetField, UpsilonBinder.Default, CultureInfo.InvariantCulture);
                return (false, default);
            }

            if (Properties.TryGetValue(member, out PropertyInfo propInfo))
            {
                var propertyInfo = value.GetType().GetProperty(propInfo.Name);
                if (propertyInfo != null)
                {
                    // A missing or private setter is reported as an error instead of throwing.
                    if (propertyInfo.SetMethod == null || propertyInfo.SetMethod.IsPrivate)
                    {
                        return (true,
                            $"Property '{member}' on type '{Type}' does not have a publicly available setter.");
                    }

                    propertyInfo.SetValue(value, newValue, BindingFlags.SetProperty, UpsilonBinder.Default, null, CultureInfo.InvariantCulture);

                    return (false, default);
                }
            }

            // Method names also end up here, since Set never looks at Methods, as do properties
            // that the runtime type lacks.
            return (true, $"Cannot find member '{member}' on type '{Type}'");
        }

        public (ScriptType Value, bool Error) BinaryOperator(object value, ScriptType left, OperatorType op, ScriptType right)
        {
            // Operators are looked up by both operands' C# types; a true error flag with
            // ScriptNull means no matching operator is defined.
            var operatorMethod = OperatorHandler.GetBinaryOperator(op, left.GetCSharpType(), right.GetCSharpType());

            if (operatorMethod == null)
            {
                //The user didn't define this operator.
                return (new ScriptNull(), true);
            }

            // An operator found through a generic definition is still open, so it is fetched again
            // from the value's closed runtime type using the two operand types.
            if (operatorMethod.ContainsGenericParameters)
            {
                operatorMethod = value.GetType().GetMethod(operatorMethod.Name,
                    new[] { left.GetCSharpType(), right.GetCSharpType() });
            }
            
            // Operands are passed in their host form and the result is converted back; operators
            // are static, so reflection ignores the value passed as target.
            return (TypeConversion.ToScriptType(operatorMethod.Invoke(value,
                new object[] { left.ToCSharpObject(), right.ToCSharpObject() })), false);
        }

        public (ScriptType Value, bool Error) UnaryOperator(object value, ScriptType operand, OperatorType op)
        {
            var operatorMethod = OperatorHandler.GetUnaryOperator(op, operand.GetCSharpType());

            if (operatorMethod == null)
            {
                //The user didn't define this operator.
                return (new ScriptNull(), true);
            }

            if (operatorMethod.ContainsGenericParameters)
            {
                // Same re-fetch as the binary case, using the single operand type.
                operatorMethod = value.GetType().GetMethod(operatorMethod.Name,
                    new[] { operand.GetCSharpType() });
            }
            
            return (TypeConversion.ToScriptType(operatorMethod.Invoke(value,
                new object[] { operand.ToCSharpObject() })), false);

        }

    }
}
