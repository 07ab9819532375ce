using System;

namespace Upsilon.StandardLibraries
{
    /// <summary>
    /// Marks a host method as a script function, under the given name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ScriptFunctionAttribute : Attribute
    {
        /// <param name="name">The name scripts call it by.</param>
        /// <param name="comment">What it does, as editors show it.</param>
        /// <param name="directScriptManipulation">The method takes and returns script values as they are.</param>
        /// <param name="passScriptReference">The running Script is passed as the first parameter.</param>
        /// <param name="passScopeReference">The evaluation scope is passed, after the Script if that is passed.</param>
        /// <param name="resultTypeHelperType">The type that holds the bind-time result type helper.</param>
        /// <param name="resultTypeHelperMethod">A static method that gives the result type from the bound arguments.</param>
        public ScriptFunctionAttribute(string name, string comment = null, bool directScriptManipulation = false,
            bool passScriptReference = false, bool passScopeReference = false, Type resultTypeHelperType = null,
            string resultTypeHelperMethod = null)
        {
            Name = name;
            Comment = comment;
            DirectScriptManipulation = directScriptManipulation;
            PassScriptReference = passScriptReference;
            PassScopeReference = passScopeReference;
            ResultTypeHelperType = resultTypeHelperType;
            ResultTypeHelperMethod = resultTypeHelperMethod;
        }

        public string Name { get; }
        public string Comment { get; }
        public bool DirectScriptManipulation { get; }
        public bool PassScriptReference { get; }
        public bool PassScopeReference { get; }
        public Type ResultTypeHelperType { get; }
        public string ResultTypeHelperMethod { get; }
    }
}
