/*
 * Turns type strings into TypeContainer values and loads JSON descriptions of host types and
 * globals for binding. ParseType is recursive: the inside of 'table (...)' is split at top-level
 * commas and each part is parsed again. LoadBoundTypes builds a description for each named type
 * and passes it to LoadReferenceLibraries.LoadDefinition. LoadStaticVariables registers each
 * global only with the binder, through StaticScope.RegisterStaticSymbol, and attaches its comment.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Newtonsoft.Json.Linq;
using Upsilon.BaseTypes;
using Upsilon.StandardLibraries;
using UpsilonLanguageServer.ReferenceHandler;
using Type = Upsilon.BaseTypes.Type;

namespace UpsilonLanguageServer
{
    /// <summary>
    /// Reads the type strings and the .upsilon/types.json and static.json files of a workspace, in the shapes of
    /// LoadReferenceLibraries' Data, EnumData, MethodData and Property classes.
    /// </summary>
    public static class BoundTypeParser
    {
        /// <summary>
        /// number, string, bool, nil, function, unknown, table, 'table (key, value)', or a host type's name.
        /// </summary>
        public static TypeContainer ParseType(string text)
        {
            // The keyword match ignores case. Any other text is kept with its original case as a
            // host type name.
            text = text.Trim();
            switch (text.ToLowerInvariant())
            {
                case "number": return Type.Number;
                case "string": return Type.String;
                case "bool": return Type.Boolean;
                case "nil": return Type.Nil;
                case "function": return Type.Function;
                case "unknown": return Type.Unknown;
                case "table": return Type.Table;
            }

            // The prefix match ignores case but needs exactly one space before '('.
            if (text.StartsWith("table (", StringComparison.OrdinalIgnoreCase) && text.EndsWith(")"))
            {
                // 'table (' is 7 characters, so Substring(7, Length - 8) removes it and the final
                // ')'. For 'table (string, number)', 22 characters long, this gives Substring(7,
                // 14) = 'string, number'.
                var inner = text.Substring(7, text.Length - 8);
                // The parts ' number' and the like keep their leading space; the Trim at the start
                // of each recursive call removes it.
                return new CompositeTypeContainer(SplitTopLevel(inner).Select(ParseType).ToImmutableArray());
            }

            return new TypeContainer(text);
        }

        private static IEnumerable<string> SplitTopLevel(string text)
        {
            var depth = 0;
            var start = 0;
            for (var i = 0; i < text.Length; i++)
            {
                // Commas inside nested parentheses are skipped. 'string, table (number, bool)'
                // splits into 'string' and ' table (number, bool)'.
                if (text[i] == '(') depth++;
                else if (text[i] == ')') depth--;
                else if (text[i] == ',' && depth == 0)
                {
                    yield return text.Substring(start, i - start);
                    start = i + 1;
                }
            }
            // The text after the last top-level comma is always yielded, so input without a comma
            // gives one part.
            yield return text.Substring(start);
        }

        /// <summary>
        /// types.json: { "name": { "properties": { "member": Property or MethodData } } or
        /// { "__type": "enum", "values": [...] } }.
        /// </summary>
        public static void LoadBoundTypes(string json)
        {
            // Each top-level property name is a type name.
            foreach (var type in JObject.Parse(json).Properties())
            {
                LoadReferenceLibraries.Data data;
                // An entry whose '__type' is 'enum' is read whole as EnumData; any other entry is
                // treated as a type with members.
                if ((string) type.Value["__type"] == "enum")
                    data = type.Value.ToObject<LoadReferenceLibraries.EnumData>();
                else
                    data = new LoadReferenceLibraries.Data
                    {
                        Properties = (type.Value["properties"] as JObject ?? new JObject()).Properties().ToDictionary(
                            x => x.Name,
                            x => (string) x.Value["type"] == "function"
                                ? x.Value.ToObject<LoadReferenceLibraries.MethodData>()
                                : x.Value.ToObject<LoadReferenceLibraries.Property>())
                    };
                LoadReferenceLibraries.LoadDefinition(type.Name, data);
            }
        }

        /// <summary>
        /// static.json: { "name": Property }, the globals a host registers.
        /// </summary>
        public static void LoadStaticVariables(string json)
        {
            // Each top-level property name is the name of a global.
            foreach (var variable in JObject.Parse(json).Properties())
            {
                var property = variable.Value.ToObject<LoadReferenceLibraries.Property>();
                // The Property's type string goes through ParseType, so host type names and 'table
                // (...)' forms work here as well.
                var symbol = StaticScope.RegisterStaticSymbol(variable.Name, ParseType(property.Type));
                // A comment is set only when the JSON gives one.
                if (property.Comment != null)
                    symbol.CommentValue = new[] {property.Comment};
            }
        }
    }
}
