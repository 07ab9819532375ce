using System.Linq;
using Upsilon.Binder;
using Upsilon.Binder.VariableSymbols;
using Upsilon.Text;

namespace Upsilon.Utilities
{
    public static class SearchHelper
    {
        /// <summary>
        /// Gets the lowest point of entry for a cursor at a given line and position, meaning the lowest bounded scope for that cursor to be at
        /// </summary>
        /// <param name="script"></param>
        /// <param name="linePosition"></param>
        /// <param name="characterPosition"></param>
        /// <returns></returns>
        public static BoundScope GetScopeAt(this BoundScript script, int linePosition, int characterPosition)
        {
            // The first node that owns a scope wins, so this assumes GetNodeAtPosition yields the
            // deepest nodes first.
            foreach (BoundNode node in script.GetNodeAtPosition(linePosition, characterPosition))
            {
                if (node is IBoundNodeScopeOwner ownerNode && ownerNode.Scope != null)
                {
                    return ownerNode.Scope;
                }
            }

            // With no scope owner under the cursor, the script's top scope is used.
            return script.Scope;
        }

        /// <summary>
        /// Returns a BoundNode closest to the given cursor position in the text
        /// </summary>
        /// <param name="node"></param>
        /// <param name="linePosition"></param>
        /// <param name="characterPosition"></param>
        /// <returns></returns>
        public static BoundNode GetBottomNodeAtPosition(this BoundNode node, int linePosition, int characterPosition)
        {
            // Throws if no node covers the position, because First has nothing to return.
            return node.GetNodeAtPosition(linePosition, characterPosition).First();
        }

        /// <summary>
        /// Returns a BoundStatement closest to the given cursor position in the text
        /// </summary>
        /// <param name="node"></param>
        /// <param name="linePosition"></param>
        /// <param name="characterPosition"></param>
        /// <returns></returns>
        public static BoundStatement GetBottomStatementAtPosition(this BoundNode node, int linePosition, int characterPosition)
        {
            // Throws if none of the nodes at the position is a statement.
            return (BoundStatement) node.GetNodeAtPosition(linePosition, characterPosition).First(x => x is BoundStatement);
        }

        /// <summary>
        /// Gets all variables visible from this bound scope.
        /// </summary>
        /// <param name="scope"></param>
        /// <returns></returns>
        public static System.Collections.Generic.Dictionary<string, VariableSymbol> GetBoundScopeVisibleVariables(this BoundScope scope)
        {
            // Own variables come first, so an inner variable hides an outer one of the same name.
            var returned = scope.Variables.AsEnumerable();

            if (scope.ParentScope != null)
            {
                returned = returned.Concat(scope.ParentScope.GetBoundScopeVisibleVariables());
            }

            if (scope.ReadOnlyScope != null)
            {
                returned = returned.Concat(scope.ReadOnlyScope.GetBoundScopeVisibleVariables());
            }

            return returned.GroupBy(x => x.Key).ToDictionary(k => k.Key, v => v.First().Value);
        }
    }
}
