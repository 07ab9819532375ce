/*
 * Builds the binder's view of host types by reflection. Create walks a type's public fields,
 * properties and methods into a dictionary keyed by lower-case name. Methods that share a name
 * become one UserDataBoundMethod with an option per overload, and Validate later picks the first
 * option that accepts a call's argument types. Enum definitions turn each enum name into a member
 * typed as the enum itself. TypeName supplies the ActualType text of members and parameters.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
using Upsilon.BaseTypes;
using Upsilon.BaseTypes.UserData;
using Upsilon.Binder;
using Upsilon.Evaluator;
using Upsilon.StandardLibraries;
using Type = Upsilon.BaseTypes.Type;

namespace Upsilon.BoundTypes
{
    /// <summary>
    /// A host type as the binder sees it: its members by lower-case name.
    /// </summary>
    public class UserDataBoundTypeDefinition : BoundTypeDefinition
    {
        /// <summary>
        /// No host types are listed, so GetTypeName never maps a host type to a definition built
        /// this way.
        /// </summary>
        public UserDataBoundTypeDefinition(string name, Dictionary<string, UserDataBoundProperty> properties)
            : this(name, properties, new System.Type[0])
        {
        }

        /// <summary>
        /// The script type is a TypeContainer named after the definition.
        /// </summary>
        protected UserDataBoundTypeDefinition(string name, Dictionary<string, UserDataBoundProperty> properties,
            System.Type[] validInternalTypes) : base(new TypeContainer(name), validInternalTypes)
        {
            Name = name;
            Properties = properties;
        }

        public string Name { get; }
        public Dictionary<string, UserDataBoundProperty> Properties { get; }

        /// <summary>
        /// Reads the fields, properties and methods of a host type; methods of one name are one member with
        /// an option for each overload.
        /// </summary>
        public static UserDataBoundTypeDefinition Create(System.Type type, string name)
        {
            // Members of a closed generic are read from its open definition, so List<int> is read
            // as List<>.
            if (type.IsGenericType)
                type = type.GetGenericTypeDefinition();

            var properties = new Dictionary<string, UserDataBoundProperty>();
            // Keys are lower-cased and later writes overwrite earlier ones. A property named Count
            // therefore replaces a field named count.
            foreach (var field in type.GetFields())
                properties[field.Name.ToLowerInvariant()] = CreateProperty(field.Name, field.FieldType);
            foreach (var property in type.GetProperties())
                properties[property.Name.ToLowerInvariant()] = CreateProperty(property.Name, property.PropertyType);

            foreach (var method in type.GetMethods())
            {
                // IsSpecialName filters out property accessors and operator methods such as get_X
                // and op_Addition.
                if (method.IsSpecialName || method.GetCustomAttribute<UpsilonHiddenAttribute>() != null)
                    continue;
                // A ScriptFunctionAttribute name overrides the C# method name both as the key and
                // as the shown name.
                var methodName = method.GetCustomAttribute<ScriptFunctionAttribute>()?.Name ?? method.Name;
                var key = methodName.ToLowerInvariant();
                // When the key already holds a method, this overload is added to it as an option.
                // When the key holds a field or property, or nothing, a new method takes the key.
                if (!(properties.TryGetValue(key, out var existing) && existing is UserDataBoundMethod boundMethod))
                {
                    boundMethod = new UserDataBoundMethod(methodName, new List<UserDataBoundMethodOption>());
                    properties[key] = boundMethod;
                }

                // Script and EvaluationScope parameters are dropped, so they do not count toward
                // the script argument list in Validate.
                var parameters = method.GetParameters()
                    .Where(x => x.ParameterType != typeof(Script) && x.ParameterType != typeof(EvaluationScope))
                    .Select(x => new UserDataBoundFunctionParameter
                    {
                        Name = x.Name,
                        Type = x.ParameterType.GetScriptType(),
                        ActualType = TypeName(x.ParameterType.GetScriptType()),
                        IsOptional = x.IsOptional
                    }).ToArray();
                // IsCoroutine is true when the return type is IEnumerator or assignable to it, for
                // example IEnumerator<T>.
                boundMethod.Options.Add(new UserDataBoundMethodOption(method.ReturnType.GetScriptType(), parameters,
                    typeof(IEnumerator).IsAssignableFrom(method.ReturnType)));
            }

            // The open type is stored as the valid internal type, which lets GetTypeName find this
            // definition.
            return new UserDataBoundTypeDefinition(name, properties, new[] {type});
        }

        private static UserDataBoundProperty CreateProperty(string name, System.Type type)
        {
            var scriptType = type.GetScriptType();
            return new UserDataBoundProperty {Name = name, Type = scriptType, ActualType = TypeName(scriptType)};
        }

        /// <summary>
        /// The built-in type name for a script type; null for a host type, which is found by its own name.
        /// </summary>
        private static string TypeName(TypeContainer type)
        {
            // Only single exact flags map to a name. A combined value such as Number|String, as
            // well as Unknown and Coroutine, falls to "unknown".
            switch (type.Type)
            {
                case Type.Nil: return "nil";
                case Type.Boolean: return "bool";
                case Type.Number: return "number";
                case Type.String: return "string";
                case Type.Table: return "table";
                case Type.Function: return "function";
                case Type.UserData: return null;
                default: return "unknown";
            }
        }
    }

    /// <summary>
    /// A host enum: its values are its members.
    /// </summary>
    public class UserDataBoundEnumDefinition : UserDataBoundTypeDefinition
    {
        /// <summary>
        /// Each enum name becomes a member whose type is the enum's own named type, so Red is
        /// stored under the key "red".
        /// </summary>
        public UserDataBoundEnumDefinition(System.Type enumType, string name)
            : base(name, CreateValues(System.Enum.GetNames(enumType), name), new[] {enumType})
        {
        }

        /// <summary>
        /// Builds an enum from bare names, with no host type behind it.
        /// </summary>
        public UserDataBoundEnumDefinition(IEnumerable<string> values, string name)
            : base(name, CreateValues(values, name), new System.Type[0])
        {
        }

        private static Dictionary<string, UserDataBoundProperty> CreateValues(IEnumerable<string> values, string name)
        {
            // ToDictionary throws when two names differ only by case, such as "A" and "a", because
            // their keys collide.
            return values.ToDictionary(x => x.ToLowerInvariant(),
                x => new UserDataBoundProperty {Name = x, Type = new TypeContainer(name)});
        }
    }

    /// <summary>
    /// A member of a host type. ActualType is null when the member's type is itself user data.
    /// </summary>
    public class UserDataBoundProperty
    {
        public string Name { get; set; }
        public TypeContainer Type { get; set; }
        public string ActualType { get; set; }
        public string Comment { get; set; }
    }

    /// <summary>
    /// A method member; its overloads are kept as options.
    /// </summary>
    public class UserDataBoundMethod : UserDataBoundProperty
    {
        public UserDataBoundMethod(string name, List<UserDataBoundMethodOption> options)
        {
            Name = name;
            Options = options;
            Type = BaseTypes.Type.Function;
            ActualType = "function";
        }

        public List<UserDataBoundMethodOption> Options { get; }

        /// <summary>
        /// The first option whose parameters take the arguments, or null. Arguments of unknown or nil type
        /// fit any parameter.
        /// </summary>
        public UserDataBoundMethodOption Validate(ImmutableArray<BoundExpression> arguments)
        {
            // The argument count must lie between the number of required parameters and the total.
            // With parameters (a, optional b), one or two arguments pass, and zero or three fail.
            // An argument typed Unknown or Nil, or a parameter typed Unknown, skips the type
            // check, so a nil argument fits even a required number parameter.
            return Options.FirstOrDefault(option =>
            {
                if (arguments.Length > option.Parameters.Length ||
                    arguments.Length < option.Parameters.Count(x => !x.IsOptional))
                    return false;
                for (var i = 0; i < arguments.Length; i++)
                {
                    var argumentType = arguments[i].ValueType.Type;
                    var parameterType = option.Parameters[i].Type.Type;
                    if (argumentType == BaseTypes.Type.Unknown || argumentType == BaseTypes.Type.Nil ||
                        parameterType == BaseTypes.Type.Unknown)
                        continue;
                    // A Number parameter (4) given a String argument (8) fails HasFlag, which
                    // rejects the option.
                    if (!parameterType.HasFlag(argumentType))
                        return false;
                }

                return true;
            });
        }
    }

    /// <summary>
    /// One overload of a host method, with its script result type and its script-visible
    /// parameters.
    /// </summary>
    public class UserDataBoundMethodOption
    {
        public UserDataBoundMethodOption(TypeContainer resultType, UserDataBoundFunctionParameter[] parameters,
            bool isCoroutine)
        {
            ResultType = resultType;
            Parameters = parameters;
            IsCoroutine = isCoroutine;
        }

        public TypeContainer ResultType { get; }
        public UserDataBoundFunctionParameter[] Parameters { get; }
        public bool IsCoroutine { get; }
    }

    public class UserDataBoundFunctionParameter
    {
        public string Name { get; set; }
        public TypeContainer Type { get; set; }
        public string Comment { get; set; }
        public string ActualType { get; set; }
        public bool IsOptional { get; set; }
    }
}
