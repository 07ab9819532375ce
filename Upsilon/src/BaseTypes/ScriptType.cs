/*
 * Base of every script value, giving its script type and its C# counterpart.
 */
namespace Upsilon.BaseTypes
{
    public abstract class ScriptType
    {
        public abstract TypeContainer Type { get; }
        public abstract object ToCSharpObject();
        public abstract System.Type GetCSharpType();
    }
}
