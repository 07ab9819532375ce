using System;
using System.Collections.Concurrent;
using System.Reflection;
using Upsilon.BoundTypes;
using Upsilon.StandardLibraries;

namespace Upsilon.BaseTypes.UserData
{
    using Type = System.Type;

    public static class UserDataTypeHandler
    {
        private static readonly ConcurrentDictionary<Type, UserDataType> Types =
            new ConcurrentDictionary<Type, UserDataType>();
            
        /// <summary>
        /// Loads a given Type as a user-data type so that Upsilon has access to all the
        /// function and variables defined in that type.
        /// </summary>
        /// <param name="t">The type that should be loaded</param>
        /// <param name="name">The name that should be chosen to reference that type.</param>
        public static void LoadType(Type t, string name)
        {
            var boundTypeDefinition = t.IsEnum
                ? new UserDataBoundEnumDefinition(t, name)
                : (UserDataBoundTypeDefinition)UserDataBoundTypeDefinition.Create(t, name);
            
            BoundTypeHandler.LoadUserDataTypeDefinition(boundTypeDefinition);
            
            var typeData = new UserDataType(t);
            // A type that is already registered keeps its existing entry; the freshly built one is
            // discarded.
            Types.AddOrUpdate(t, typeData, (type, dataType) => dataType);
        }

        /// <summary>
        /// Loads all the types in the given assembly that are marked with
        /// the <see cref="UpsilonUserDataAttribute"/> attribute.
        /// </summary>
        /// <param name="assembly">The assembly that should be loaded.</param>
        public static void LoadAssembly(Assembly assembly)
        {
            // GetTypes throws if any type in the assembly cannot be loaded.
            var types = assembly.GetTypes();
            foreach (var type in types)
            {
                if (type.GetCustomAttribute(typeof(UpsilonUserDataAttribute)) is UpsilonUserDataAttribute attribute)
                {
                    // Script names taken from attributes are lower-cased here, but LoadType<T>
                    // passes them unchanged.
                    string name = attribute.Name.ToLowerInvariant();
                    LoadType(type, name);
                }
                
                // A type may carry both attributes and is then registered as a type and also as a
                // static instance.
                if(type.GetCustomAttribute(typeof(UpsilonCreateStaticAttribute)) is UpsilonCreateStaticAttribute staticAttribute)
                {
                    string name = staticAttribute.Name.ToLowerInvariant();
                    // A type with no UpsilonUserData attribute is loaded under the lower-cased static
                    // name, so that its instance can be a script value.
                    if (type.GetCustomAttribute(typeof(UpsilonUserDataAttribute)) == null)
                        LoadType(type, name);
                    // Needs a public parameterless constructor, and the static variable is
                    // registered under the attribute name in its original case.
                    StaticScope.RegisterStaticVariable(staticAttribute.Name, Activator.CreateInstance(type));
                }
            }
        }

        /// <summary>
        /// Loads the given type as a user-data type so that Upsilon has access to all the
        /// function and variables defined in that type.
        /// </summary>
        /// <typeparam name="T">Type that should be loaded.</typeparam>
        public static void LoadType<T>()
        {
            var attribute = (UpsilonUserDataAttribute) typeof(T).GetCustomAttribute(typeof(UpsilonUserDataAttribute));

            var name = typeof(T).Name;
            if (attribute != null)
                name = attribute.Name;

            LoadType(typeof(T), name);
        }

        internal static UserDataType GetTypeInfo(Type t)
        {
            if (t.IsGenericType)
                t = t.GetGenericTypeDefinition();

            // Types have to be registered before scripts use them; unknown types end in a plain
            // Exception.
            if (!Types.TryGetValue(t, out UserDataType type))
                throw new Exception("Can't use type '" + t.FullName + "' as script type, it's not registered for use.");

            return type;
        }
    }
}
