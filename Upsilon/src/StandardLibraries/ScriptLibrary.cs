namespace Upsilon.StandardLibraries
{
    /// <summary>
    /// A set of global functions: StaticScope makes each method with a ScriptFunction attribute a global.
    /// </summary>
    public abstract class ScriptLibrary
    {
    }
}
