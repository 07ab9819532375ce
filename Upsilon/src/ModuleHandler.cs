/*
 * Caches each module's bound script by name. The first GetModule call loads the source through the
 * calling script's loader, parses it as a continuation of that script and binds it; later calls
 * return the cached tree.
 */
using System.Collections.Generic;
using Upsilon.Binder;
using Upsilon.Evaluator;

namespace Upsilon
{
    public class ModuleHandler
    {
        private readonly Dictionary<string, BoundScript> _cachedModules = new Dictionary<string, BoundScript>();

        public virtual BoundScript GetModule(Script script, string name)
        {
            if (_cachedModules.TryGetValue(name, out BoundScript returned))
                return returned;

            string data = script.Options.ScriptLoader.LoadModule(name);
            // A missing module is not cached, so each later request asks the loader again.
            if (data == null)
                return null;
            
            Script newScript = Executor.ContinueWith(script, data, name);
            returned = newScript.Bind();

            _cachedModules.Add(name, returned);

            return returned;
        }

        public void ClearCachedModule(string name)
        {
            _cachedModules.Remove(name);
        }
    }
}
