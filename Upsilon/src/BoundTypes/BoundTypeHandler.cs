/*
 * Keeps the binder's registry of type names, matched case-insensitively and shared process-wide
 * through a static ConcurrentDictionary. It starts with seven built-in names. GetTypeDefinition
 * resolves a name, GetTypeName maps a host type back to the name it was loaded under, and
 * LoadUserDataTypeDefinition adds or replaces entries.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Upsilon.BaseTypes;
using Type = Upsilon.BaseTypes.Type;

namespace Upsilon.BoundTypes
{
    /// <summary>
    /// The type names known to the binder: the built-in ones, and every host type that was loaded.
    /// </summary>
    public static class BoundTypeHandler
    {
        /// <summary>
        /// Because the comparer ignores case, "Number" and "number" find the same entry. Of the
        /// built-ins, only number, string and bool list host types.
        /// </summary>
        private static readonly ConcurrentDictionary<string, BoundTypeDefinition> TypeDefinitions =
            new ConcurrentDictionary<string, BoundTypeDefinition>(StringComparer.InvariantCultureIgnoreCase)
            {
                ["number"] = new BoundTypeDefinition(Type.Number,
                    new[] {typeof(long), typeof(int), typeof(short), typeof(byte), typeof(double), typeof(float)}),
                ["string"] = new BoundTypeDefinition(Type.String, new[] {typeof(string)}),
                ["bool"] = new BoundTypeDefinition(Type.Boolean, new[] {typeof(bool)}),
                ["nil"] = new BoundTypeDefinition(Type.Nil, new System.Type[0]),
                ["table"] = new BoundTypeDefinition(Type.Table, new System.Type[0]),
                ["function"] = new BoundTypeDefinition(Type.Function, new System.Type[0]),
                ["unknown"] = new BoundTypeDefinition(Type.Unknown, new System.Type[0]),
            };

        public static BoundTypeDefinition GetTypeDefinition(string name)
        {
            // A null name returns null, because ConcurrentDictionary throws on a null key.
            if (name == null)
                return null;
            return TypeDefinitions.TryGetValue(name, out var definition) ? definition : null;
        }

        /// <summary>
        /// The script name a host type was loaded under, or null.
        /// </summary>
        public static string GetTypeName(System.Type type)
        {
            // A closed generic such as List<int> is reduced to List<> to match how Create stores
            // generic types.
            if (type.IsGenericType)
                type = type.GetGenericTypeDefinition();
            // Only loaded user-data definitions carry a Name, so a built-in host type such as
            // typeof(long) gives null here.
            return TypeDefinitions.Values.OfType<UserDataBoundTypeDefinition>()
                .FirstOrDefault(x => x.ValidInternalTypes.Contains(type))?.Name;
        }

        public static void LoadUserDataTypeDefinition(UserDataBoundTypeDefinition definition)
        {
            // The indexer replaces any entry under the same name, compared case-insensitively.
            TypeDefinitions[definition.Name] = definition;
        }
    }
}
