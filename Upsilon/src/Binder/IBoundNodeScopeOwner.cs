namespace Upsilon.Binder
{
    /// <summary>
    /// A bound node that opens its own scope, such as a function or a table constructor.
    /// </summary>
    public interface IBoundNodeScopeOwner
    {
        BoundScope Scope { get; }
    }
}
