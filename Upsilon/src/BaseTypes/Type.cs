using System;

namespace Upsilon.BaseTypes
{
    /// <summary>
    /// The script types as flags, so a parameter can accept several of them. Unknown is no flag at all.
    /// </summary>
    [Flags]
    public enum Type : byte
    {
        Unknown = 0,
        Nil = 1,
        Boolean = 2,
        Number = 4,
        String = 8,
        Table = 16,
        UserData = 32,
        Function = 64,
        Coroutine = 128,
        Any = Nil | Boolean | Number | String | Table | UserData | Function | Coroutine,

        Null = Nil,
        FunctionDefinition = Function,
    }
}
