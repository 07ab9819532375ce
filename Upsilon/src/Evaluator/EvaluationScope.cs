/*
 * Holds runtime variable values in a chain of scopes. Lookups search the scope's own dictionary,
 * then the regular parent chain, then a separate get-only parent. Assignments follow only the
 * regular parent chain, so a scope made by CreateWithGetOnlyParent can read the parent's values
 * but stores new names in itself. Disposing a scope also disposes its regular parents and empties
 * its dictionary.
 */
using System;
using System.Collections.Generic;
using Upsilon.BaseTypes;
using Upsilon.Binder.VariableSymbols;

namespace Upsilon.Evaluator
{
    public class EvaluationScope : IDisposable
    {
        /// <summary>
        /// Name-to-value map for this scope only; the dictionary passed to the second constructor
        /// is stored as is.
        /// </summary>
        public readonly Dictionary<string, ScriptType> Variables;
        /// <summary>
        /// TryGet searches this after ParentScope, but AssignToNearest, CreateLocal and Delete
        /// never write to it.
        /// </summary>
        private EvaluationScope _getOnlyParentScope;

        public EvaluationScope ParentScope { get; private set; }

        internal EvaluationScope(EvaluationScope parentScope)
        {
            ParentScope = parentScope;
            Variables = new Dictionary<string, ScriptType>();
        }

        internal EvaluationScope(Dictionary<string, ScriptType> vars)
        {
            Variables = vars;
        }

        /// <summary>
        /// Example: a script scope created over the static scope sees its values through TryGet.
        /// Assigning a new global stores it in the script scope, because ParentScope is null there.
        /// </summary>
        internal static EvaluationScope CreateWithGetOnlyParent(EvaluationScope parent)
        {
            return new EvaluationScope(new Dictionary<string, ScriptType>())
            {
                _getOnlyParentScope = parent
            };
        }

        /// <summary>
        /// Disposal cascades up ParentScope, clearing every ancestor's variables, but leaves the
        /// get-only parent untouched.
        /// </summary>
        public void Dispose()
        {
            ParentScope?.Dispose();
            ParentScope = null;
            Variables.Clear();
        }

        /// <summary>
        /// Updates the nearest scope that already holds the name. If no scope in the ParentScope
        /// chain has it, the outermost scope (the one with no ParentScope) gets a new entry. Each
        /// level locks its own dictionary while it recurses upward.
        /// </summary>
        public void AssignToNearest(VariableSymbol symbol, ScriptType value)
        {
            lock (Variables)
            {
                if (Variables.ContainsKey(symbol.Name))
                {
                    Variables[symbol.Name] = value;
                }
                else if (ParentScope != null)
                {
                    ParentScope.AssignToNearest(symbol, value);
                }
                else
                {
                    Variables.Add(symbol.Name, value);
                }
            }
        }

        /// <summary>
        /// Always writes to this scope, shadowing any same-named variable in a parent.
        /// </summary>
        public void CreateLocal(VariableSymbol symbol, ScriptType value)
        {
            Variables[symbol.Name] = value;
        }

        /// <summary>
        /// Removes only from this scope; parents keep their entries, and a missing name is ignored.
        /// </summary>
        public void Delete(VariableSymbol symbol)
        {
            Variables.Remove(symbol.Name);
        }

        public void Delete(string name)
        {
            Variables.Remove(name);
        }

        /// <summary>
        /// Search order is own variables, then ParentScope recursively, then the get-only parent;
        /// the first hit wins, so inner names shadow outer ones.
        /// </summary>
        public bool TryGet(VariableSymbol symbol, out ScriptType obj)
        {
            if (Variables.TryGetValue(symbol.Name, out obj))
                return true;
            if (ParentScope != null)
                if (ParentScope.TryGet(symbol, out obj))
                    return true;
            if (_getOnlyParentScope != null)
                if (_getOnlyParentScope.TryGet(symbol, out obj))
                    return true;

            return false;
        }

        /// <summary>
        /// Same search as the symbol overload, keyed by a plain name.
        /// </summary>
        public bool TryGet(string variable, out ScriptType obj)
        {
            if (Variables.TryGetValue(variable, out obj))
                return true;
            if (ParentScope != null)
                if (ParentScope.TryGet(variable, out obj))
                    return true;
            if (_getOnlyParentScope != null)
                if (_getOnlyParentScope.TryGet(variable, out obj))
                    return true;
            return false;
        }
    }
}
