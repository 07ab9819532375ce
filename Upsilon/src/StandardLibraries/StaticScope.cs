/*
 * Keeps two root scopes with no parent: one of binder symbols and one of runtime values. The
 * static constructor fills them with the basic functions and the string and list libraries.
 * RegisterStaticVariable writes a global into both scopes, while RegisterStaticSymbol writes the
 * binder side only. Both overwrite any earlier entry of the same name. LoadLibrary reflects over a
 * library's public instance methods declared on its own type. It merges methods that share a name
 * into one function, whose name, comment and flags come from the first one that carries a
 * ScriptFunction attribute.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Upsilon.BaseTypes;
using Upsilon.BaseTypes.ScriptFunction;
using Upsilon.BaseTypes.UserData;
using Upsilon.Binder;
using Upsilon.Binder.VariableSymbols;
using Upsilon.BoundTypes;
using Upsilon.Evaluator;

namespace Upsilon.StandardLibraries
{
    /// <summary>
    /// The globals that every script reads through its read-only parent scopes: the standard library and
    /// whatever the host registers.
    /// </summary>
    public static class StaticScope
    {
        /// <summary>
        /// Binder-side globals: symbols with types and comments for binding and editor help.
        /// </summary>
        public static BoundScope BoundScope { get; } = new BoundScope((BoundScope) null);
        /// <summary>
        /// Evaluation-side globals: the values scripts read at run time.
        /// </summary>
        public static EvaluationScope Scope { get; } = new EvaluationScope((EvaluationScope) null);

        static StaticScope()
        {
            LoadLibrary(new BasicFunctions());
            // Each library type is loaded before its instance is registered, because registering
            // converts the instance to a script value.
            UserDataTypeHandler.LoadType<StringLibrary>();
            RegisterStaticVariable("string", new StringLibrary());
            UserDataTypeHandler.LoadType<ListLibrary>();
            RegisterStaticVariable("list", new ListLibrary());
        }

        /// <summary>
        /// Makes a host value a global, for binding and for evaluation. A host object's type must be loaded
        /// through UserDataTypeHandler first.
        /// </summary>
        public static void RegisterStaticVariable(string name, object value)
        {
            // The script value's type decides the kind of symbol the binder sees for the name.
            var scriptValue = value.ToScriptType();
            RegisterStaticSymbol(name, scriptValue.Type);
            Scope.Variables[name] = scriptValue;
        }

        /// <summary>
        /// Makes a global of the given type known to the binder only, as an editor does for the globals a
        /// host registers.
        /// </summary>
        public static VariableSymbol RegisterStaticSymbol(string name, TypeContainer type)
        {
            VariableSymbol symbol;
            // A user-data global gets a user-data symbol only if BoundTypeHandler has a definition
            // for its type; otherwise it falls through to the table or plain-symbol cases.
            if (type == BaseTypes.Type.UserData && BoundTypeHandler.GetTypeDefinition(type.UserData) is BoundTypeDefinition definition)
                symbol = new UserDataVariableSymbol(name, definition, false);
            else if (type == BaseTypes.Type.Table)
                symbol = new TableVariableSymbol(name, false, type);
            else
                symbol = new VariableSymbol(name, type, false);

            // Assignment by index overwrites a global already registered under the same name.
            BoundScope.Variables[name] = symbol;
            return symbol;
        }

        private static void LoadLibrary(ScriptLibrary library)
        {
            // Ordering by 'attribute is null' puts attributed methods first, since false sorts
            // before true. A group whose first method has no attribute has none at all and is
            // dropped. An attributed Foo(number) plus a plain Foo(string) gives [Foo(number),
            // Foo(string)].
            var groups = library.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .GroupBy(x => x.Name)
                .Select(x => x.OrderBy(m => m.GetCustomAttribute<ScriptFunctionAttribute>() == null).ToArray())
                .Where(x => x[0].GetCustomAttribute<ScriptFunctionAttribute>() != null);

            foreach (var methods in groups)
            {
                var attribute = methods[0].GetCustomAttribute<ScriptFunctionAttribute>();
                // The first method forms the callable, and each other method of the same name is
                // added to it as a further overload.
                var userDataMethod = new UserDataMethod(methods[0]);
                foreach (var method in methods.Skip(1))
                    userDataMethod.LoadMethodPart(method);

                // With no helper type set, no lookup is made and the helper is null. The lookup
                // includes non-public static methods.
                var resultTypeHelper = attribute.ResultTypeHelperType?.GetMethod(attribute.ResultTypeHelperMethod,
                    BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                // One bind-time option per overload. Script and EvaluationScope parameters are
                // left out because the runtime supplies them, not the script caller.
                var options = methods.Select(method => (FunctionVariableSymbolOption) new InternalFunctionVariableOption(
                    method.ReturnType.GetScriptType(),
                    method.GetParameters()
                        .Where(x => x.ParameterType != typeof(Script) && x.ParameterType != typeof(EvaluationScope))
                        .Select(x => new InternalFunctionVariableSymbol.InternalFunctionParameter(x.Name,
                            x.ParameterType.GetScriptType(), x.IsOptional)).ToArray(),
                    resultTypeHelper)).ToList();

                // The binder symbol and the runtime function are stored under the same attribute
                // name, so binding and evaluation resolve to the same function.
                BoundScope.Variables[attribute.Name] =
                    new InternalFunctionVariableSymbol(attribute.Name, false, options, false)
                    {
                        CommentValue = new[] {attribute.Comment}
                    };
                // The library instance is passed along with the merged method, so calls run on
                // that one shared object.
                Scope.Variables[attribute.Name] = new ScriptMethodInfoFunction(userDataMethod, library,
                    attribute.DirectScriptManipulation, false, attribute.PassScriptReference,
                    attribute.PassScopeReference);
            }
        }
    }
}
