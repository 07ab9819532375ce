/*
 * Reads the libraries listed in a references JSON and scans their types with Mono.Cecil for the
 * UpsilonUserData and UpsilonCreateStatic attributes. It then registers bound type definitions and
 * static globals from them. ReloadReferences checks the paths and hands the accumulated list to
 * LoadAssemblies. LoadAssemblies gathers the marked types and fills _translatedType with CLR full
 * names mapped to script names, then calls ExtractData and LoadDefinition for each type and
 * CreateVariableSymbol for each static. The map must be complete before any ExtractData call,
 * because GetParsedTypeName uses it to name members that refer to other loaded types. Data,
 * Property, MethodData and their options form the intermediate shape that LoadDefinition turns
 * into bound definitions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Mono.Cecil;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Upsilon;
using Upsilon.BaseTypes.UserData;
using Upsilon.Binder.VariableSymbols;
using Upsilon.BoundTypes;
using static Upsilon.StandardLibraries.StaticScope;

namespace UpsilonLanguageServer.ReferenceHandler
{
    
    public static class LoadReferenceLibraries
    {
        /// <summary>
        /// Expects a JSON object whose "references" key, matched case-insensitively, holds an array
        /// of paths relative to workSpace. A missing key or a non-array value returns without
        /// loading anything. New paths join the static References list, and the whole list is then
        /// loaded again.
        /// </summary>
        public static void ReloadReferences(string workSpace, string jsonString)
        {
            var json = JObject.Parse(jsonString);
            if (json.TryGetValue("references", StringComparison.InvariantCultureIgnoreCase, out var jsonArray) == false)
                return;
            
            if(jsonArray is JArray array == false)
                return;

            var references =  array.Values<string>();
            
            foreach (var reference in references)
            {
                // Path.Combine returns the reference unchanged when it is already rooted, so
                // absolute paths also work.
                var file = Path.Combine(workSpace, reference);
                // The existence check runs before the extension filter, so a missing file of any
                // kind throws and stops the reload before anything is loaded.
                if (!File.Exists(file))
                {
                    throw new Exception($"Can't read file {file}. It doesn't exist.");
                }
                
                // only dlls are supported
                if(Path.GetExtension(file) != ".dll")
                    continue;
                
                // Only files whose extension is exactly lower-case ".dll" reach here, because the
                // comparison above is ordinal; "Lib.DLL" is skipped.
                References.Add(file);
            }
            
            
            // The list outlives each call, so a path named again by this or an earlier call would
            // repeat; Distinct keeps one copy so each library is read once per load.
            References = References.Distinct().ToList();
            
            LoadAssemblies(References);
        }

        /// <summary>
        /// Member table of one type, keyed by the member's declared name; LoadDefinition
        /// lower-cases the keys when binding.
        /// </summary>
        public class Data
        {
            public Dictionary<string, Property> Properties { get; set; }
        }

        /// <summary>
        /// Enum variant: Properties stays null and only Values, the member names, are used;
        /// SpecialType serializes under "__type" with the value "enum".
        /// </summary>
        public class EnumData : Data
        {
            [JsonProperty("__type")]
            public string SpecialType = "enum";
            
            public List<string> Values = new List<string>();
        }
        
        /// <summary>
        /// Type holds a script type string such as "number" or "table (number, string)", as
        /// produced by GetParsedTypeName; entries built from assemblies leave Comment null.
        /// </summary>
        public class Property
        {
            public string Type { get; set; }
            public string Comment { get; set; }
        }

        /// <summary>
        /// All overloads of one method share a single MethodData, with one option per overload.
        /// </summary>
        public class MethodData : Property
        {
            public List<MethodDataOption> Options { get; set; }
        }

        public class MethodDataOption
        {
            public string Returns { get; set; }
            public Dictionary<string, MethodParameter> Parameters { get; set; }

            public class MethodParameter
            {
                public string Type { get; set; }
                public string Comment { get; set; }
                public bool IsOptional { get; set; }
            }
        }
        
        /// <summary>
        /// Library paths gathered across every ReloadReferences call.
        /// </summary>
        static List<string> References { get; set; } = new List<string>();
        
        static void LoadAssemblies(IReadOnlyCollection<string> locations)
        {
            // Each library's folder becomes a search directory, so Cecil can resolve base types
            // and interfaces from neighbouring assemblies when ExtractData calls Resolve. The
            // resolver is disposed when the method returns.
            using var resolver = new DefaultAssemblyResolver();

            foreach (var location in locations)
            {
                var parent = Directory.GetParent(location);
                resolver.AddSearchDirectory(parent.FullName);
            }

            // Rebuilt on every load, so names from an earlier set of libraries are dropped.
            _translatedType = new Dictionary<string, string>();
            var modules = locations
                .Select(x => ModuleDefinition.ReadModule(x, new ReaderParameters {AssemblyResolver = resolver})).ToArray();
            // Only top-level types are listed here; GetDefinitions walks nested types itself.
            var definitions = modules.SelectMany(y =>  y.Types).ToArray();

            var requiredUserDataAttribute = typeof(UpsilonUserDataAttribute).FullName;
            
            var definitionResult = definitions.SelectMany(x => GetDefinitions(x, requiredUserDataAttribute));
            
            var newDefinitions = new Dictionary<string, TypeDefinition>();
            
            // add all first bottom level definitions. We choose the first one to be that one used for lookups. This allows us to overwrite definitions in other libraries
            // If we use upsilon as an base-library and utilize the same type names.
            foreach (var result in definitionResult)
            {
                // Example: if two libraries both mark a type "vector", the one from the path
                // earlier in the list is kept.
                if (newDefinitions.ContainsKey(result.name) == false)
                    newDefinitions.Add(result.name, result.def);
            }
            
            var requiredStaticAttribute = typeof(UpsilonCreateStaticAttribute).FullName;
            
            // ToDictionary throws if two types carry UpsilonCreateStatic with the same name, which
            // aborts the whole load.
            var staticDefinitions = definitions
                .SelectMany(x => GetDefinitions(x, requiredStaticAttribute))
                .ToDictionary(x => x.name, y => y.def);

            // A type marked only UpsilonCreateStatic is loaded under its lower-cased static name, as
            // UserDataTypeHandler.LoadAssembly does.
            foreach (var def in staticDefinitions)
            {
                // Types that also carry UpsilonUserData are already registered under their
                // user-data name. TryAdd leaves any existing entry with the same lower-cased name
                // in place.
                if (def.Value.CustomAttributes.All(x => x.AttributeType.FullName != requiredUserDataAttribute))
                    newDefinitions.TryAdd(def.Key.ToLowerInvariant(), def.Value);
            }

            foreach (var definition in newDefinitions)
            {
                // Maps a CLR full name to its script name, e.g. "Lib.Vector" to "vector". It is
                // filled before the next loop because ExtractData names member types through this
                // map.
                _translatedType.Add(definition.Value.FullName, definition.Key);
            }
            
            
            foreach (var definition in newDefinitions)
            {
                var loweredName = definition.Key;
                var type = definition.Value;


                var data = ExtractData(type);

                // Definitions load one at a time. A member whose type is loaded later still gets
                // the right name, because names come from _translatedType and not from
                // already-loaded definitions.
                LoadDefinition(loweredName, data);
            }

            foreach (var def in staticDefinitions)
            {
                var symbol = CreateVariableSymbol(def.Key, def.Value);
                // Statics are bound after every type definition is loaded, so CreateVariableSymbol
                // can fetch the definition of its type.
                BoundScope.AssignToNearest(symbol);
            }

            // The modules are read in full by now; disposing them releases the library files.
            foreach (var module in modules)
                module.Dispose();
        }
        
        /// <summary>
        /// Loads the bound definition of one type, as read from an assembly or from types.json.
        /// </summary>
        internal static void LoadDefinition(string loweredName, Data data)
        {
            // Enums become an enum definition built from their value names. Every other Data
            // becomes a type definition whose members are keyed by lower-cased name.
            if (data is EnumData enumData)
            {
                BoundTypeHandler.LoadUserDataTypeDefinition(new UserDataBoundEnumDefinition(enumData.Values, loweredName));
            }
            else
            {
                var loadedProperties = new Dictionary<string, UserDataBoundProperty>();
            
                
                foreach (var pair in data.Properties)
                {
                    var name = pair.Key;
                    var property = pair.Value;
                    
                    // Parsed for every entry but used only for plain properties; method entries
                    // get Type Function instead.
                    var parsedType = BoundTypeParser.ParseType(property.Type);
                    if (property is MethodData methodData)
                    {
                        // Keys are lower-cased for lookup while Name keeps the declared spelling:
                        // "GetName" is stored under "getname". Members that differ only by case
                        // overwrite each other, and the later one wins.
                        loadedProperties[name.ToLowerInvariant()] = new UserDataBoundMethod(name, methodData.Options.Select(x =>
                        {
                            var parsedReturnType = BoundTypeParser.ParseType(x.Returns);
                            // One bound option per overload, built from its return type and its
                            // parameters in declared order; each parameter keeps its raw type
                            // string as ActualType next to the parsed type.
                            return new UserDataBoundMethodOption(parsedReturnType, x.Parameters.Select(y =>
                                new UserDataBoundFunctionParameter
                                {
                                    Name = y.Key,
                                    Type = BoundTypeParser.ParseType(y.Value.Type),
                                    Comment = y.Value.Comment,
                                    ActualType = y.Value.Type,
                                    IsOptional = y.Value.IsOptional,
                                }).ToArray(), false);
                        }).ToList())
                        {
                            Type = Upsilon.BaseTypes.Type.Function
                        };
                    }
                    else
                    {
                        loadedProperties[name.ToLowerInvariant()] = new UserDataBoundProperty
                        {
                            Name = name,
                            ActualType = property.Type,
                            Comment = property.Comment,
                            Type = parsedType
                        };
                    }
                    
                    
                }    
            
                BoundTypeHandler.LoadUserDataTypeDefinition(new UserDataBoundTypeDefinition(loweredName, loadedProperties));
            }

            // Globals of this type take the definition just loaded, so a reloaded type applies to them too.
            foreach (var symbol in BoundScope.Variables.Values.OfType<UserDataVariableSymbol>())
            {
                // Only symbols whose current definition carries this exact lower-cased name are
                // pointed at the new one.
                if (symbol.BoundTypeDefinition is UserDataBoundTypeDefinition old && old.Name == loweredName)
                    symbol.BoundTypeDefinition = BoundTypeHandler.GetTypeDefinition(loweredName);
            }
        }

        static VariableSymbol CreateVariableSymbol(string name, TypeDefinition def)
        {
            // The static's name is parsed as a type name. When that gives UserData, the symbol is
            // tied to the definition loaded for its CLR type through _translatedType. Otherwise a
            // plain symbol of the parsed type is made.
            var type = BoundTypeParser.ParseType(name);
            if(type == Upsilon.BaseTypes.Type.UserData)
            {
                // Get the loaded type
                var loadedTypeName = _translatedType[def.FullName];
                var loadedTypeDef = BoundTypeHandler.GetTypeDefinition(loadedTypeName);
                
                return new UserDataVariableSymbol(name,loadedTypeDef,true);
            }
            
            return new VariableSymbol(name, type, true);
                    
        }

        /// <summary>
        /// Recursively returns the class definitions that carry the given attribute (UpsilonUserData or UpsilonCreateStatic)
        /// </summary>
        static List<(string name,TypeDefinition def)> GetDefinitions(TypeDefinition typeDefinition, string requiredAttribute)
        {
            // Nested types are searched first and independently of their parent, so a marked
            // nested class is found even when the enclosing class has no attributes.
            List<(string name, TypeDefinition def)> list = new List<(string name, TypeDefinition def)>();
            foreach (var nested in typeDefinition.NestedTypes)
            {
                var nestedResult = GetDefinitions(nested, requiredAttribute);
                if (nestedResult.Count > 0)
                {
                    list.AddRange(nestedResult);
                }
            }

            // nothing found, resume to upper level
            if (typeDefinition.HasCustomAttributes == false)
                return list;
                

            foreach (var attribute in typeDefinition.CustomAttributes)
            {
                if (string.Equals(attribute.AttributeType.FullName, requiredAttribute) == false)
                    continue;
                
                // The first constructor argument is the script name. A type with the attribute
                // applied twice gives one entry per application.
                var name = attribute.ConstructorArguments[0].Value.ToString();
                list.Add((name, typeDefinition));                
            }

            return list;
        }
        
        /// <summary>
        /// Builds the member table in layers: inherited base-class members first, then interface
        /// members not already present, then the type's own public fields and readable properties,
        /// which override earlier entries, then method groups for names still free.
        /// </summary>
        static Data ExtractData(TypeDefinition type)
        {
            if (type.IsEnum)
            {
                // Public fields without the special-name flag are exactly the enum members; the
                // value__ storage field has that flag and drops out.
                return new EnumData
                {
                    Values = type.Fields
                        .Where(x => x.IsPublic && x.IsSpecialName == false)
                        .Select(x => x.Name).ToList()
                };
            }
            
            var output = new Data
            {
                Properties = new Dictionary<string, Property>()
            };

            if (type.BaseType != null)
            {
                try
                {
                    var baseType = type.BaseType.Resolve();
                    // Recursion stops at System.Object. If resolving or reading the base fails,
                    // the catch leaves the type with only its own and interface members.
                    if (baseType.FullName != "System.Object")
                    {
                        var baseData = ExtractData(baseType);
                        foreach (var kvp in baseData.Properties)
                        {
                            output.Properties.Add(kvp.Key, kvp.Value);
                        }
                    }
                }
                catch
                {
                    // ignored
                }
            }

            // Interfaces
            if (type.HasInterfaces)
            {
                var interfaces = type.Interfaces;

                foreach (var i in interfaces)
                {
                    try
                    {
                        var resultInterface = ExtractData(i.InterfaceType.Resolve());

                        foreach (var kvp in resultInterface.Properties)
                        {
                            // Base-class entries win over interface entries of the same name.
                            if(output.Properties.ContainsKey(kvp.Key) == false)
                                output.Properties.Add(kvp.Key, kvp.Value);
                        }

                    }
                    catch
                    {
                        // ignored
                    }

                }
            }


            // Fields
            foreach (var field in type.Fields)
            {
                if(field.IsPublic == false)
                    continue;

                string parsedType = GetParsedTypeName(field.FieldType);

                // A field replaces an inherited entry of the same name, so a base method with that
                // name disappears from the table.
                if (output.Properties.ContainsKey(field.Name))
                {
                    output.Properties[field.Name] = new Property{Type = parsedType};
                }
                else
                {
                    output.Properties.Add(field.Name, new Property{Type = parsedType});
                }
            }


            // PROPERTIES
            foreach (PropertyDefinition property in type.Properties)
            {
                // Needs a public getter; write-only properties and properties without a public
                // getter are skipped.
                if (property.GetMethod == null || !property.GetMethod.IsPublic)
                    continue;

                string parsedType = GetParsedTypeName(property.PropertyType);

                if (output.Properties.ContainsKey(property.Name))
                {
                    output.Properties[property.Name] = new Property {Type = parsedType};
                }
                else
                {
                    output.Properties.Add(property.Name, new Property{Type = parsedType});
                }
            }


            // Methods
            Dictionary<string, MethodData> methods = new Dictionary<string, MethodData>();
            foreach (var method in type.Methods)
            {
                if(method.IsPublic == false)
                    continue;
                
                if(method.IsConstructor)
                    continue;
                
                // Names already taken by fields, properties or inherited entries keep those
                // entries, so an override or a new overload of an inherited method is not added.
                if(output.Properties.ContainsKey(method.Name))
                    continue;
                
                // Accessor methods are left out because their properties were handled above.
                if(method.IsGetter || method.IsSetter)
                    continue;

                var returnType = GetParsedTypeName(method.ReturnType);

                var parameters = new Dictionary<string, MethodDataOption.MethodParameter>();

                foreach (var parameter in method.Parameters)
                {
                    var parsedType = GetParsedTypeName(parameter.ParameterType);
                    
                    parameters.Add(parameter.Name, new MethodDataOption.MethodParameter
                    {
                        Type = parsedType,
                        IsOptional = parameter.IsOptional
                    });
                }

                var methodOption = new MethodDataOption
                {
                    Returns = returnType,
                    Parameters = parameters
                };
                
                
                // Overloads collapse: Add(int) and Add(int, int) become one "Add" entry with two
                // options.
                if (methods.TryGetValue(method.Name, out var methodDataOption))
                {
                    methodDataOption.Options.Add(methodOption);
                }
                else
                {
                    methods.Add(method.Name, new MethodData
                    {
                        Type = "function",
                        Options = new List<MethodDataOption>
                        {
                            methodOption
                        }
                    });
                }
            }

            foreach (var method in methods)
            {
                output.Properties.Add(method.Key, method.Value);
            }
            
            return output;
        }

        /// <summary>
        /// Maps a CLR type to a script type string: void to "nil", string and bool to themselves,
        /// other primitives to "number", arrays and generic List and Dictionary to "table" forms,
        /// and marked library types to their script name. Anything else becomes "unknown".
        /// </summary>
        private static string GetParsedTypeName(TypeReference type)
        {
            if (string.Equals(type.FullName, typeof(void).FullName))
                return "nil";

            if (string.Equals(type.FullName, typeof(string).FullName))
                return "string";

            if (string.Equals(type.FullName, typeof(bool).FullName))
                return "bool";

            // Tested after bool, so the remaining primitives such as int, double or char all map
            // to "number".
            if (type.IsPrimitive)
                return "number";


            if (type.IsArray && type is ArrayType arrayType)
            {
                var elementType = arrayType.ElementType;

                
                // Arrays are keyed by number: int[] gives "table (number, number)", and string[][]
                // gives "table (number, table (number, string))".
                return "table (number, " + GetParsedTypeName(elementType) + ")";
            }

            if (type is GenericInstanceType genericType)
            {
                // Dictionary<string, bool> gives "table (string, bool)"; other generic types fall
                // through to the map lookup below.
                if (type.FullName.StartsWith("System.Collections.Generic.Dictionary"))
                {

                    var generics = genericType.GenericArguments;
                    if (generics.Count != 2)
                        return "table";

                    var keyType = GetParsedTypeName(generics[0]);
                    var valueType = GetParsedTypeName(generics[1]);

                    return "table (" + keyType + ", " + valueType + ")";
                }
                else if (type.FullName.StartsWith("System.Collections.Generic.List"))
                {
                    var generics = genericType.GenericArguments;
                    if (generics.Count != 1)
                        return "table";

                    // List<string> gives "table (number, string)", the same form as an array.
                    var elementType = GetParsedTypeName(generics[0]);

                    return "table (number, " + elementType + ")";
                }
            }

            // Only works for types registered in the current load; a public member of an unmarked
            // class type reads as "unknown".
            if (_translatedType.TryGetValue(type.FullName, out var value))
            {
                return value;
            }

            return "unknown";
        }

        private static Dictionary<string,string> _translatedType;
    }
}
