/*
 * A TypeContainer subclass whose parameterless form reports UserData instead of the base's Nil.
 */
using System;

namespace Upsilon.BaseTypes
{
    class IgnoredUserDataTypeContainer: TypeContainer
    {
        public IgnoredUserDataTypeContainer():base(Type.Nil)
        {
            // Overwrites the Nil type that the base constructor set.
            this.Type = Type.UserData;
        }
        public IgnoredUserDataTypeContainer(string userData) : base(userData)
        {
        }
      
    }
}
