using System;
using Upsilon.Binder;
using Upsilon.Evaluator;

namespace Upsilon
{
    public class ScriptOptions
    {
        /// <summary>
        /// Whether or not to save data for comments.
        /// </summary>
        public bool SaveDataComments { get; set; } = false;

        /// <summary>
        /// Whether or not to throw an exception on an error encountered.
        /// </summary>
        public bool ThrowExceptionOnError { get; set; } = true;

        /// <summary>
        /// Override the bound scope that will be used, if you pre-compiled one.
        /// </summary>
        public BoundScope OverrideStaticBoundScope { get; set; } = null;
        
        /// <summary>
        /// Override the scope that will be used, if you pre-compiled one.
        /// </summary>
        public EvaluationScope OverrideStaticScope { get; set; } = null;

        /// <summary>
        /// The script loader that will be used when the script loads a file
        /// </summary>
        public ScriptLoader ScriptLoader { get; set; } = new ScriptLoader();

        /// <summary>
        /// Holds the module cache; keeping one instance across scripts lets them share loaded
        /// modules.
        /// </summary>
        public ModuleHandler ModuleHandler { get; set; } = new ModuleHandler();

        /// <summary>
        /// The action that will be used to print the result of a script
        /// </summary>
        public Action<string> PrintResult { get; set; } = Console.WriteLine;
    }
}
