/*
 * Script iterators that walk another iterable and yield each entry as a two-element table holding
 * the key, then the value. Both take keys from the wrapped iterable's enumerator and look up each
 * value through its GetValueFromIndex. One variant stops at the first nil key or nil value. The
 * other skips nil values and runs to the end.
 */
using System;
using System.Collections.Generic;
using Upsilon.BaseTypes.ScriptTypeInterfaces;

namespace Upsilon.BaseTypes
{
    abstract class ScriptIterator : ScriptType, IIterable
    {
        public IIterable BaseIterator { get; }
        public override TypeContainer Type => BaseTypes.Type.Table;

        public ScriptIterator(IIterable baseIterator)
        {
            BaseIterator = baseIterator;
        }

        public abstract IEnumerator<ScriptType> GetScriptEnumerator();

        public override object ToCSharpObject()
        {
            return GetScriptEnumerator();
        }

        public override System.Type GetCSharpType()
        {
            return typeof(IEnumerator<ScriptType>);
        }

        /// <summary>
        /// An iterator cannot be indexed, so asking it for a value always throws.
        /// </summary>
        public ScriptType GetValueFromIndex(ScriptType index)
        {
            throw new InvalidOperationException();
        }
    }

    class UpTillNullPairsScriptIterator : ScriptIterator
    {
        public UpTillNullPairsScriptIterator(IIterable baseIterator) : base(baseIterator)
        {
        }

        public override IEnumerator<ScriptType> GetScriptEnumerator()
        {
            using (IEnumerator<ScriptType> baseEnumerator = BaseIterator.GetScriptEnumerator())
            {
                while (baseEnumerator.MoveNext())
                {
                    ScriptType key = baseEnumerator.Current;
                    // A nil key or a nil value ends the whole walk, so no entry after the first
                    // gap is produced. If the wrapped iterable yields keys 1, 2, 3 and 4 and key 3
                    // maps to nil, only the pairs for 1 and 2 are returned.
                    if (key == null || key.Type == BaseTypes.Type.Nil) break;
                    ScriptType value = BaseIterator.GetValueFromIndex(key);
                    if (value.Type == BaseTypes.Type.Nil) break;
                    yield return new SimpleScriptTable(new List<ScriptType>
                    {
                        key,
                        value
                    });
                }
            }
        }
    }

    class PairsScriptIterator : ScriptIterator
    {
        public PairsScriptIterator(IIterable baseIterator) : base(baseIterator)
        {
        }

        public override IEnumerator<ScriptType> GetScriptEnumerator()
        {
            using (IEnumerator<ScriptType> baseEnumerator = BaseIterator.GetScriptEnumerator())
            {
                while (baseEnumerator.MoveNext())
                {
                    ScriptType key = baseEnumerator.Current;
                    ScriptType value = BaseIterator.GetValueFromIndex(key);
                    // Nil values are skipped instead of ending the loop, so a gap does not hide
                    // the entries that come after it.
                    if (value.Type != BaseTypes.Type.Nil)
                        yield return new SimpleScriptTable(new List<ScriptType>
                        {
                            key,
                            value
                        });
                }
            }
        }
    }
}
