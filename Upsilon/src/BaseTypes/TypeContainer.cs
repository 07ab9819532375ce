/*
 * Pairs a script Type with an optional userdata name and converts implicitly to and from the bare
 * Type. Equality and hashing look only at the Type, so two userdata containers with different
 * names compare equal, and a container equals the matching Type value. The subclass at the end
 * resolves its userdata name lazily from a C# type through the bound type handler.
 */
using Upsilon.BoundTypes;

namespace Upsilon.BaseTypes
{
    using System;

    // Container class to hold type and userdata definitions
    public class TypeContainer
    {
        public Type Type { get; protected set; }

        public virtual string UserData { get; }

        /// <summary>
        /// This constructor is protected so that a userdata container cannot be made without a
        /// name. The implicit conversion from Type goes through it, so converting Type.UserData
        /// throws.
        /// </summary>
        protected TypeContainer(Type t)
        {
            if (t == Type.UserData)
            {
                throw new Exception("Instantiating a userdata type without specifying type. Use constructor with string instead.");
            }
            Type = t;
        }

        public TypeContainer(string userData)
        {
            if (string.IsNullOrEmpty(userData))
            {
                throw new Exception("Userdata name was null or empty. Not setting this properly will lead to issues later on.");
            }
            Type = Type.UserData;
            UserData = userData;
        }

        public TypeContainer(Type type, string userData)
        {
            if (string.IsNullOrEmpty(userData))
            {
                throw new Exception("Userdata name was null or empty. Not setting this properly will lead to issues later on.");
            }

            Type = type;
            UserData = userData;
        }

        /// <summary>
        /// Each access builds a new container through the implicit conversion.
        /// </summary>
        public static TypeContainer Nil => Type.Nil;
        public static TypeContainer Table => Type.Table;
        public static TypeContainer Function => Type.Function;

        public static implicit operator TypeContainer(Type type)
        {
            return new TypeContainer(type);
        }

        public static implicit operator Type(TypeContainer t)
        {
            return t.Type;
        }

        protected bool Equals(TypeContainer other)
        {
            return (Type== other.Type);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj is Type type)
            {
                return type == Type;
            }
            // Containers of different classes never compare equal, even when their Type is the
            // same.
            if (obj.GetType() != GetType()) return false;
            return Equals((TypeContainer)obj);
        }

        public override int GetHashCode()
        {
            return (byte)Type;
        }

        /// <summary>
        /// The operand is typed as object so a container can be compared with a Type value
        /// directly. It defers to object.Equals, which treats two nulls as equal and a single null
        /// as unequal before it calls Equals.
        /// </summary>
        public static bool operator ==(TypeContainer a, object b)
        {
            return Equals(a, b);
        }

        public static bool operator !=(TypeContainer a, object b)
        {
            return !Equals(a, b);
        }

        public override string ToString()
        {
            return Type == Type.UserData ? UserData : Type.ToString();
        }
    }

    public class UndefinedUserDataTypeContainer : TypeContainer
    {
        private string _userData;

        private System.Type RealType { get; set; }

        public UndefinedUserDataTypeContainer(System.Type realType) : base(realType.Name)
        {
            if (realType == null)
                throw new Exception("Type can't be null");

            RealType = realType;
        }

        public UndefinedUserDataTypeContainer(BaseTypes.Type t, System.Type realType) : base(t, realType.Name)
        {
            if (realType == null) 
                throw new Exception("Type can't be null");

            RealType = realType;
        }
        /// <summary>
        /// The name is looked up on first read and cached. The C# type is dropped only once a name
        /// is found, so a null result keeps it and the next read tries again. The name passed to
        /// the base constructor is never returned here.
        /// </summary>
        public override string UserData
        {
            get
            {
                if (_userData != null) return _userData;
                _userData = BoundTypeHandler.GetTypeName(RealType);
                if (_userData != null)
                {
                    RealType = null; // Drop to allow for garbage collection.
                }
                return _userData;
            }
        }
    }
}
