/*
 * Wraps one script, given as source text or as a pre-bound tree, together with its diagnostics,
 * binder and evaluator, and exposes the host-facing API. Source goes through Parse, then Bind,
 * which caches the bound tree, then evaluation. The result is converted to a C# object or to a
 * requested type. Each new script's evaluation scope can read the static library scope but not
 * assign into it, unless the options supply other scopes. ContinueWith builds a follow-on script
 * that shares the previous script's binder and evaluation scopes, so earlier globals stay visible,
 * while keeping its own diagnostics.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Upsilon.BaseTypes;
using Upsilon.BaseTypes.UserData;
using Upsilon.Binder;
using Upsilon.Parser;
using Upsilon.StandardLibraries;
using Upsilon.Text;
using Upsilon.Utilities;

namespace Upsilon.Evaluator
{
    public class Script : IDisposable
    {
        private readonly string _scriptString;

        private BlockStatementSyntax _parsed;
        private BoundScript _bound;
        public string FileName { get; }

        public ScriptOptions Options { get; }

        public SourceText ScriptString { get; }

        public List<string> ModuleDependencies { get; } = new List<string>();

        private Evaluator Evaluator { get; }
        public Diagnostics Diagnostics { get; }
        private Binder.Binder Binder { get; }
        private EvaluationScope Scope { get; }

        /// <summary>
        /// Parse must be called before Bind or Evaluate for a script made this way, because Bind
        /// reads the parsed tree.
        /// </summary>
        internal Script(string scriptString, string fileName, ScriptOptions options)
        {
            FileName = fileName;
            Options = options;

            _scriptString = scriptString;

            ScriptString = new SourceText(scriptString);
            Diagnostics = new Diagnostics(ScriptString, options.ThrowExceptionOnError, fileName);

            BoundScope staticBoundScope = options.OverrideStaticBoundScope ?? StaticScope.BoundScope;
            BoundScope sandboxBoundScope = BoundScope.WithReadOnlyScope(staticBoundScope);
            Binder = Upsilon.Binder.Binder.CreateWithSetScope(Diagnostics, sandboxBoundScope, this);

            EvaluationScope staticScope = options.OverrideStaticScope ?? StaticScope.Scope;
            // New globals land in this script scope; the static scope is only read from, as
            // EvaluationScope.TryGet shows.
            Scope = EvaluationScope.CreateWithGetOnlyParent(staticScope);
            Evaluator = Evaluator.CreateWithSetScope(Diagnostics, Scope, this);
        }

        /// <summary>
        /// Starts from an already bound tree, so Parse is not needed; binding continues in the
        /// bound tree's own scope.
        /// </summary>
        public Script(BoundScript s, ScriptOptions options)
        {
            FileName = s.FileName;
            Options = options;
            Diagnostics = new Diagnostics(ScriptString, options.ThrowExceptionOnError, s.FileName);
            _bound = s;

            Binder = Upsilon.Binder.Binder.CreateWithSetScope(Diagnostics, s.Scope, this);
            EvaluationScope staticScope = options.OverrideStaticScope ?? StaticScope.Scope;
            Scope = EvaluationScope.CreateWithGetOnlyParent(staticScope);
            Evaluator = Evaluator.CreateWithSetScope(Diagnostics, Scope, this);
        }

        /// <summary>
        /// Reuses the earlier binder's scope and evaluator's scope rather than creating new ones,
        /// so definitions made by either script are visible to the other.
        /// </summary>
        private Script(string fileName, string scriptString, Binder.Binder binder, Evaluator evaluator, ScriptOptions options)
        {
            FileName = fileName;
            ScriptString = new SourceText(scriptString);
            Options = options;
            _scriptString = scriptString;

            Diagnostics = new Diagnostics(ScriptString, options.ThrowExceptionOnError, fileName);
            Binder = Upsilon.Binder.Binder.CreateWithSetScope(Diagnostics, binder.Scope, this);
            Evaluator = Evaluator.CreateWithSetScope(Diagnostics, evaluator.Scope, this);
            Scope = Evaluator.Scope;
        }

        private Script(BoundScript boundScript, Binder.Binder binder, Evaluator evaluator, ScriptOptions options)
        {
            FileName = boundScript.FileName;
            Options = options;
            _bound = boundScript;

            Diagnostics = new Diagnostics(ScriptString, options.ThrowExceptionOnError, boundScript.FileName);
            Binder = Upsilon.Binder.Binder.CreateWithSetScope(Diagnostics, binder.Scope, this);
            Evaluator = Evaluator.CreateWithSetScope(Diagnostics, evaluator.Scope, this);
            Scope = Evaluator.Scope;
        }

        /// <summary>
        /// The previous script's options carry over to the new one.
        /// </summary>
        internal static Script ContinueWith(Script previousScript, string fileName, string scriptString)
        {
            return new Script(fileName, scriptString, previousScript.Binder, previousScript.Evaluator, previousScript.Options);
        }

        internal static Script ContinueWith(Script previousScript, BoundScript boundScript)
        {
            return new Script(boundScript, previousScript.Binder, previousScript.Evaluator, previousScript.Options);
        }

        internal void Parse()
        {
            _parsed = Parser.Parser.Parse(_scriptString, Diagnostics, Options.SaveDataComments);
        }

        /// <summary>
        /// Binds at most once; later calls return the cached tree, including a tree supplied at
        /// construction.
        /// </summary>
        public BoundScript Bind()
        {
            return _bound ?? (_bound = Binder.BindScript(FileName, _parsed));
        }

        public object Evaluate()
        {
            return Convert(Evaluator.Evaluate(Bind()));
        }

        public object EvaluateFunction(string functionName, object[] parameters = null)
        {
            return Convert(Evaluator.Evaluate(Bind(), functionName, parameters));
        }

        /// <summary>
        /// Each yielded script value is converted to a C# object before being passed on; other
        /// yielded objects pass through unchanged.
        /// </summary>
        public IEnumerator EvaluateFunctionCoroutine(string functionName, object[] parameters = null)
        {
            IEnumerator coroutine = Evaluator.EvaluateCoroutine(Bind(), functionName, parameters);
            while (coroutine.MoveNext())
            {
                object current = coroutine.Current;
                if (current is ScriptType type)
                    yield return type.ToCSharpObject();
                else
                    yield return current;
            }
        }

        /// <summary>
        /// Converts with the library's binder and the invariant culture; a null conversion result
        /// becomes default(T), for example 0 for int.
        /// </summary>
        private static T Convert<T>(ScriptType t)
        {
            object converted = UpsilonBinder.Default.ChangeType(t, typeof(T), CultureInfo.InvariantCulture);
            if (converted == null)
                return default(T);
            return (T)converted;
        }

        private static object Convert(System.Type type, ScriptType t)
        {
            return UpsilonBinder.Default.ChangeType(t, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A null script value gives null.
        /// </summary>
        private static object Convert(ScriptType t)
        {
            return t?.ToCSharpObject();
        }

        public T Evaluate<T>()
        {
            return Convert<T>(Evaluator.Evaluate(Bind()));
        }

        public T EvaluateFunction<T>(string functionName, object[] parameters = null)
        {
            return Convert<T>(Evaluator.Evaluate(Bind(), functionName, parameters));
        }

        /// <summary>
        /// Returns the scope's own dictionary rather than a copy, so edits to it affect later
        /// evaluation.
        /// </summary>
        public Dictionary<string, ScriptType> GetVariables()
        {
            return Evaluator.Scope.Variables;
        }

        /// <summary>
        /// Looks up through the whole scope chain, including static values; a missing name raises
        /// NullReferenceException.
        /// </summary>
        public T GetVariable<T>(string variableName)
        {
            if (!Scope.TryGet(variableName, out ScriptType obj))
            {
                throw new NullReferenceException();
            }

            return Convert<T>(obj);
        }

        public bool HasVariable(string variableName)
        {
            return Scope.TryGet(variableName, out _);
        }

        public string PrettyPrintSyntaxTree()
        {
            return NodeStringFormatter.Print(_parsed, 0);
        }

        /// <summary>
        /// Disposing the scope clears its variables, and scripts continued from this one share that
        /// scope.
        /// </summary>
        public void Dispose()
        {
            Binder?.Dispose();
            Scope?.Dispose();

            _parsed = null;
            _bound = null;
        }
    }
}
