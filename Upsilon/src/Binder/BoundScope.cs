/*
 * Tracks variable symbols during binding as a chain of scopes, each with its own dictionary and a
 * link to its parent. Lookups can walk up the parent chain, and the root scope can fall back to a
 * separate read-only scope. The return type starts as Unknown. Dispose does nothing.
 */
using System;
using System.Collections.Generic;
using Upsilon.Binder.VariableSymbols;
using Upsilon.BaseTypes;
using Type = Upsilon.BaseTypes.Type;

namespace Upsilon.Binder
{
	public class BoundScope : IDisposable
	{
		public readonly BoundScope ParentScope;
		public readonly Dictionary<string, VariableSymbol> Variables;
		public BoundScope ReadOnlyScope { get; private set; }
		public TypeContainer ReturnType { get; set; } = Type.Unknown;

		public BoundScope(BoundScope parentScope)
		{
			ParentScope = parentScope;
			Variables = new Dictionary<string, VariableSymbol>();
		}

		public BoundScope(Dictionary<string, VariableSymbol> variables, BoundScope parentScope)
		{
			ParentScope = parentScope;
			Variables = variables;
		}

		/// <summary>
		/// Creates a parentless scope whose lookups fall back to readOnlyScope; names defined or
		/// assigned here are stored in this scope, never in readOnlyScope.
		/// </summary>
		public static BoundScope WithReadOnlyScope(BoundScope readOnlyScope)
		{
			return new BoundScope(null) { ReadOnlyScope = readOnlyScope };
		}

		public void Dispose()
		{
		}

		public void DefineLocalVariable(VariableSymbol variable)
		{
			// Dictionary.Add throws if the name is already defined in this same scope.
			Variables.Add(variable.Name, variable);
		}

		/// <summary>
		/// Does nothing if any scope up the chain already has the name. Otherwise the symbol is
		/// added to the root scope, making it global. The read-only scope is not consulted.
		/// </summary>
		public void AssignToNearest(VariableSymbol variable)
		{
			if (Variables.ContainsKey(variable.Name))
			{
				return;
			}
			else if (ParentScope != null)
			{
				ParentScope.AssignToNearest(variable);
			}
			else Variables.Add(variable.Name, variable);
		}

		/// <summary>
		/// With allowUpperScopes false only this scope is searched. The read-only scope is reached
		/// only from a scope without a parent, that is, the root.
		/// </summary>
		public bool TryGetVariable(string key, bool allowUpperScopes, out VariableSymbol result)
		{
			if (Variables.TryGetValue(key, out result))
			{
				return true;
			}
			else if (ParentScope != null && allowUpperScopes)
			{
				return ParentScope.TryGetVariable(key, true, out result);
			}
			else if (ReadOnlyScope != null && allowUpperScopes)
			{
				return ReadOnlyScope.TryGetVariable(key, true, out result);
			}
			return false;
		}
	}
}
