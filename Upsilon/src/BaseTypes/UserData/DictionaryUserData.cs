/*
 * Exposes a host IDictionary to scripts. Script keys and values are converted to host objects with
 * ToCSharpObject on every read and write, and values read back are wrapped again with
 * ToScriptType. Length is the entry count, and iteration yields the keys, which the caller turns
 * back into values through GetValueFromIndex. The script type is fixed when the wrapper is built.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Upsilon.BaseTypes.Number;
using Upsilon.BaseTypes.ScriptTypeInterfaces;
using Upsilon.Evaluator;
using Upsilon.Text;

namespace Upsilon.BaseTypes.UserData
{
    internal class DictionaryUserData : ScriptType, IUserData, IIndexable, ILengthType, IIterable
    {
        public IDictionary Dictionary { get; }
        
        private string BoundTypeName { get; }

        /// <summary>
        /// With exactly two generic arguments, the type is a composite of the key and value bound
        /// type names, and an unregistered type falls back to an undefined container. BoundTypeName
        /// is set only in the other branch.
        /// </summary>
        public DictionaryUserData(IDictionary dictionary)
        {
            Dictionary = dictionary;

            var dictionaryType = dictionary.GetType();
            var genericTypes = dictionaryType.GetGenericArguments();

            if (genericTypes.Length == 2)
            {
                var keyType = genericTypes[0];
                var valueType = genericTypes[1];
                string keyTypeName = BoundTypes.BoundTypeHandler.GetTypeName(keyType);
                string valueTypeName = BoundTypes.BoundTypeHandler.GetTypeName(valueType);
                var keyContainer = keyTypeName is null ? new UndefinedUserDataTypeContainer(keyType) : new TypeContainer(keyTypeName);
                var valueContainer = valueTypeName is null ? new UndefinedUserDataTypeContainer(valueType) : new TypeContainer(valueTypeName);
                Type = new CompositeTypeContainer(new [] {keyContainer, valueContainer}.ToImmutableArray());
            }
            else
            {
                BoundTypeName = BoundTypes.BoundTypeHandler.GetTypeName(dictionaryType);
                Type = BoundTypeName is null ? new UndefinedUserDataTypeContainer(dictionaryType) : new TypeContainer(BoundTypeName);
            }
        }

        /// <summary>
        /// A missing key gives ScriptNull rather than going to the dictionary's indexer. A nested
        /// host collection read back is wrapped again, for example a List value becomes a
        /// ListUserData over that same list.
        /// </summary>
        public ScriptType Get(Diagnostics diagnostics, TextSpan span, ScriptType index, EvaluationScope scope)
        {
            object key = index.ToCSharpObject();
            if (Dictionary.Contains(key))
            {
                return Dictionary[key].ToScriptType();
            }

            return new ScriptNull();
        }
        /// <summary>
        /// An existing key is overwritten and a new key is added, so one script assignment works
        /// for both cases.
        /// </summary>
        public void Set(Diagnostics diagnostics, TextSpan span, ScriptType index, ScriptType value)
        {
            object key = index.ToCSharpObject();
            if (Dictionary.Contains(key))
            {
                Dictionary[key] = value.ToCSharpObject();
            }
            else
            {
                Dictionary.Add(key, value.ToCSharpObject());
            }
        }

        public override TypeContainer Type { get; }

        public override object ToCSharpObject()
        {
            return Dictionary;
        }

        public override System.Type GetCSharpType()
        {
            return Dictionary.GetType();
        }

        public ScriptNumberLong Length()
        {
            return new ScriptNumberLong(Dictionary.Count);
        }

        protected bool Equals(DictionaryUserData other)
        {
            return Dictionary.Equals(other.Dictionary);
        }

        /// <summary>
        /// A raw dictionary of the wrapped runtime type is compared with Dictionary.Equals, so a
        /// wrapper can equal its own host dictionary. Two wrappers compare their dictionaries the
        /// same way.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() == Dictionary.GetType())
            {
                return Dictionary.Equals(obj);
            }
            if (obj.GetType() != GetType()) return false;
            return Equals((DictionaryUserData) obj);
        }

        /// <summary>
        /// Unlike Get, there is no Contains check; an absent key behaves as the wrapped
        /// dictionary's indexer does.
        /// </summary>
        public ScriptType GetValueFromIndex(ScriptType index)
        {
            return Dictionary[index.ToCSharpObject()].ToScriptType();
        }

        public IEnumerator<ScriptType> GetScriptEnumerator()
        {
            return Dictionary.Keys.Cast<object>().Select(key => key.ToScriptType()).GetEnumerator();
        }
    }
}
