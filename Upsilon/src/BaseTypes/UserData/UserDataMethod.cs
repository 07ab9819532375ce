/*
 * Describes a named group of host method overloads for script calls. UserDataMethod collects one
 * UserDataMethodPart per MethodInfo. Each part caches the method's ScriptFunctionAttribute and the
 * parameters a script must supply. GetMethod picks the first part whose parameters match the
 * runtime argument types and converts the arguments in place. UserDataMethodKey pairs a name with
 * parameter-type hash codes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Upsilon.StandardLibraries;

namespace Upsilon.BaseTypes.UserData
{
    using Type = System.Type;

    public class UserDataMethod
    {
        public string Name { get; }

        private List<UserDataMethodPart> MethodParts { get; }

        public Type ReturnType { get; }

        public UserDataMethod(MethodInfo method)
        {
            // Name and ReturnType come from the first overload only; parts added later by
            // LoadMethodPart do not change them.
            Name = method.Name;
            var part = new UserDataMethodPart(method);
            MethodParts = new List<UserDataMethodPart> { part };
            ReturnType = part.Method.ReturnType;
        }

        public void LoadMethodPart(MethodInfo method)
        {
            var part = new UserDataMethodPart(method);
            MethodParts.Add(part);
        }

        public List<UserDataMethodPart> GetMethods()
        {
            // Returns the internal list itself, so changes made by a caller affect this method
            // group.
            return MethodParts;
        }

        public MethodInfo GetMethod(ref object[] arguments)
        {
            // Parts are tried in the order they were loaded, and the first valid match wins. When
            // no part matches, null is returned.
            foreach (var part in MethodParts)
            {
                var method = part.Method;
                if (UpsilonBinder.Default.IsValidMatch(method, arguments.Select(x => x.GetType()).ToArray()))
                {
                    var paramInfo = method.GetParameters();
                    // Converts one argument per declared parameter, so arguments must hold at
                    // least as many entries; each converted value overwrites the caller's entry.
                    for (var index = 0; index < paramInfo.Length; index++)
                    {
                        var arg = arguments[index];
                        var param = paramInfo[index].ParameterType;
                        arguments[index] = UpsilonBinder.Default.ChangeType(arg, param, CultureInfo.InvariantCulture);
                    }

                    return method;
                }
            }

            return null;
        }

        public class UserDataMethodPart
        {
            public UserDataMethodPart(MethodInfo method)
            {
                Method = method;
                var methodInfoParameters = method.GetParameters();
                // Null when the method carries no ScriptFunctionAttribute.
                Attribute = (ScriptFunctionAttribute) method.GetCustomAttribute(typeof(ScriptFunctionAttribute));
                var parameters = new List<UserDataMethodParameter>();
                foreach (var paramInfo in methodInfoParameters)
                {
                    //Skip Parameters that are injected by the Upsilon runtime to make 
                    //the code compatible with standard C# classes.
                    if (paramInfo.ParameterType == typeof(Evaluator.Script) ||
                        paramInfo.ParameterType == typeof(Evaluator.EvaluationScope))
                        continue;

                    parameters.Add(new UserDataMethodParameter(paramInfo));
                }

                Parameters = parameters.ToArray();
            }

            public MethodInfo Method { get; }

            public ScriptFunctionAttribute? Attribute { get; }

            public UserDataMethodParameter[] Parameters { get; }
        }

        //Not a Properties as we want a copy of this every time it's called
        public struct UserDataMethodParameter
        {
            public UserDataMethodParameter(ParameterInfo info)
            {
                Type = info.ParameterType;
                // A closed generic type is reduced to its definition, so List<int> is recorded as
                // List<>.
                if (Type.IsGenericType)
                    Type = Type.GetGenericTypeDefinition();
                IsOptional = info.IsOptional;
            }

            public Type Type { get; }

            public bool IsOptional { get; }
        }
    }

    public struct UserDataMethodKey
    {
        public UserDataMethodKey(string name, Type[] parameterTypes)
        {
            Name = name;
            // Keeps each parameter type's hash code, in parameter order, instead of the Type
            // itself.
            ParameterTypeHashes = parameterTypes.Select(x => x.GetHashCode()).ToArray();
        }

        public UserDataMethodKey(string name, int[] parameterTypeHashes)
        {
            Name = name;
            ParameterTypeHashes = parameterTypeHashes;
        }

        public string Name { get; }
        public int[] ParameterTypeHashes { get; }
    }
}
