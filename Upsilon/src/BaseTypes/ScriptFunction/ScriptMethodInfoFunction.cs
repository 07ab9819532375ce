/*
 * Wraps a group of reflected host method overloads as a callable script function. Run and
 * RunCoroutine both go through Execute, which builds the argument list, chooses an overload and
 * invokes it. The argument list holds the optional Script and EvaluationScope first, then the
 * script values. With no target object, UserDataMethod chooses the overload and converts the
 * arguments. With a target object, the target's public instance methods are scanned by name, and
 * the matching overload with the most parameters is chosen. Run converts the result into a script
 * value unless direct type manipulation is on, while RunCoroutine streams an IEnumerator result
 * item by item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Upsilon.BaseTypes.ScriptTypeInterfaces;
using Upsilon.BaseTypes.UserData;
using Upsilon.Evaluator;
using Upsilon.Exceptions;
using Upsilon.StandardLibraries;
using Upsilon.Text;

namespace Upsilon.BaseTypes.ScriptFunction
{
    using Type = System.Type;

    /// <summary>
    /// This class acts in a very similar manner to the <see cref="ScriptFunction"/> but has
    /// support for more complicated methods, utilising the concepts of the <see cref="UserDataMethod"/>
    /// property.
    /// </summary>
    public class ScriptMethodInfoFunction : ScriptFunction
    {
        /// <summary>
        /// Target instance; null sends Execute down the static path.
        /// </summary>
        private readonly object _object;
        /// <summary>
        /// When true, Run casts the host result straight to ScriptType instead of converting it.
        /// </summary>
        private readonly bool _directTypeManipulation;
        private readonly bool _passScriptReference;
        private readonly bool _passScopeReference;
        
        public ScriptMethodInfoFunction(UserDataMethod method, object o, bool directTypeManipulation, bool isCoroutine, bool passScriptReference = false, bool passScopeReference = false) : base(isCoroutine)
        {
            Method = method;
            _object = o;
            _directTypeManipulation = directTypeManipulation;
            _passScriptReference = passScriptReference;
            _passScopeReference = passScopeReference;
            ReturnType = Method.ReturnType;

            // A ScriptFunctionAttribute on the first overload overrides all three flags, so the
            // constructor arguments only count when that overload has no attribute.
            if (Method.GetMethods().First().Attribute != null)
            {
                var info = Method.GetMethods().First().Attribute;
                _directTypeManipulation = info!.DirectScriptManipulation;
                _passScriptReference = info.PassScriptReference;
                _passScopeReference = info.PassScopeReference;
            }
        }

        public UserDataMethod Method { get; }
        public Type ReturnType { get; }

        public IEnumerable<UserDataMethod.UserDataMethodParameter> GetParameterInfo()
        {
            // Only the first overload's parameters are reported, and UserDataMethodPart has
            // already left out its Script and EvaluationScope parameters.
            return Method.GetMethods().First().Parameters;
        }

        public override ScriptType Run(Diagnostics diagnostics, ScriptType[] variables, Script script, EvaluationScope scope,
            TextSpan span)
        {
            var obj = Execute(diagnostics, variables, script, scope, span);
            // The cast assumes the host method already returns a ScriptType.
            if (_directTypeManipulation) return (ScriptType) obj;

            return TypeConversion.ToScriptType(obj);
        }

        public override IEnumerator RunCoroutine(Diagnostics diagnostics, ScriptType[] variables, Script script,
            EvaluationScope scope, TextSpan span)
        {
            var result = Execute(diagnostics, variables, script, scope, span);
            // An IEnumerator result is yielded item by item; any other result, including null, is
            // yielded once, unconverted.
            if (result is IEnumerator e)
            {
                while (e.MoveNext())
                {
                    yield return e.Current;
                }
            }
            else
            {
                yield return result;
            }
        }

        private object Execute(Diagnostics diagnostics, ScriptType[] variables, Script script, EvaluationScope scope,
            TextSpan span)
        {
            // Order matters: Script first, then EvaluationScope, then the script arguments, so
            // host methods must declare the injected parameters ahead of their other parameters
            // and in that order.
            var objectsList = new List<object>();
            if (_passScriptReference) objectsList.Add(script);
            if (_passScopeReference) objectsList.Add(scope);
            objectsList.AddRange(variables);
            try
            {
                object returnObject;
                
                //Locate and invoke the correct method.
                if (_object == null)
                {
                    //If the user is invoking a static API method we can
                    //take the fast path.
                    var arguments = objectsList.ToArray();
                    // GetMethod replaces the entries of arguments with values converted to the
                    // chosen overload's parameter types before the static invoke.
                    var method = Method.GetMethod(ref arguments);
                    returnObject = method.Invoke(null, arguments);
                }
                else
                {
                    var types = new Type[objectsList.Count];
                    for (var index = 0; index < objectsList.Count; index++)
                    {
                        var obj = objectsList[index];
                        if (obj is IUserData data)
                        {
                            // For user data, the wrapped host type is used for matching rather
                            // than the wrapper's own runtime type.
                            types[index] = data.GetCSharpType();
                        }
                        else
                        {
                            types[index] = obj.GetType();
                        }
                    }

                    // Lookup uses the C# name of the first registered MethodInfo, compared
                    // case-sensitively, not the lower-cased script name.
                    var targetObjectInfo = _object.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance);
                    MethodInfo selectedInfo = default;
                    var longestParameterCount = -1;
                    foreach (var method in targetObjectInfo)
                    {
                        if (!string.Equals(method.Name, Method.Name)) continue;

                        if (UpsilonBinder.Default.IsValidMatch(method, types))
                        {
                            //Find the longest matching method.
                            var parameterLength = method.GetParameters().Length;
                            // Strict greater-than keeps the first-seen overload on a tie. For
                            // example, if valid matches take 1 and 3 parameters, the 3-parameter
                            // one is used.
                            if (parameterLength > longestParameterCount)
                            {
                                selectedInfo = method;
                                longestParameterCount = parameterLength;
                            }
                        }
                    }

                    // Null here means no overload of that name accepted the argument types.
                    if (selectedInfo == default)
                    {
                        throw new ScriptRuntimeException(script.FileName,
                            "Can't find method " + Method.Name + " with parameter types " +
                            string.Join(", ", types.Select(x => x.Name)) + " on type " + _object.GetType().Name, span,
                            diagnostics.ScriptString.GetSpan(span));
                    }

                    var parameters = selectedInfo.GetParameters();

                    var args = objectsList.ToArray();
                    // Example: the chosen overload declares 3 parameters and 1 argument was
                    // passed, so args grows to 3 and slots 1 and 2 hold Missing.
                    if (parameters.Length != args.Length)
                    {
                        // Pads missing trailing arguments with Missing when the chosen overload
                        // declares more parameters than were passed, so they take their defaults.
                        var passed = args.Length;
                        Array.Resize(ref args, parameters.Length);
                        for (var i = passed; i < args.Length; i++)
                            args[i] = System.Type.Missing;
                    }

                    // Binding is handed to UpsilonBinder.Default with invariant culture.
                    returnObject = selectedInfo.Invoke(_object,
                        BindingFlags.InvokeMethod, UpsilonBinder.Default, args, CultureInfo.InvariantCulture);
                }

                return returnObject;
            }
            catch (TargetInvocationException e)
            {
                // Callers see the host method's own exception type rather than
                // TargetInvocationException; without an inner exception the original is rethrown.
                if(e.InnerException != null)
                    throw e.InnerException;
                throw;
            }
        }
    }
}
