/*
 * Provides the string functions exposed to scripts, each bound to a script name by its
 * ScriptFunction attribute. Each reads a ScriptString and returns a number or string built from
 * its .NET Value, with indexes and lengths counted in UTF-16 characters.
 */
using Upsilon.BaseTypes;
using Upsilon.BaseTypes.Number;

namespace Upsilon.StandardLibraries
{
	internal class StringLibrary
	{
		/// <summary>
		/// Returns the first character's code as a number; an empty string has no index 0, so the
		/// indexer throws.
		/// </summary>
		[ScriptFunction("byte", "Get the byte value of the first character of a string")]
		public ScriptNumber Byte(ScriptString str)
		{
			return new ScriptNumberLong(str.Value[0]);
		}

		[ScriptFunction("byte", "Get the byte value of the first character of a string")]
		public ScriptNumber Byte(ScriptString str, ScriptNumberLong index)
		{
			// The index is 1-based; an index out of range returns null instead of throwing.
			if (index < 1 || index > str.Value.Length)
				return null;

			char toReturn = str.Value[(int)index - 1];

			return new ScriptNumberLong(toReturn);
		}

		[ScriptFunction("len", "Return the length of the string passed.")]
		public ScriptNumber Length(ScriptString str)
		{
			return str.Length();
		}

		[ScriptFunction("lower", "Make uppercase characters lower case.")]
		public ScriptString Lower(ScriptString str)
		{
			return new ScriptString(str.Value.ToLowerInvariant());
		}

		[ScriptFunction("reverse", "Reverses a string.")]
		public ScriptString Reverse(ScriptString str)
		{
			char[] charArray = str.Value.ToCharArray();
			System.Array.Reverse(charArray);

			return new ScriptString(new string(charArray));
		}
		[ScriptFunction("sub", "Make all the lower case characters upper case.")]
		public ScriptString Substring(ScriptString str, ScriptNumberLong startIndex, ScriptNumberLong endIndex = null)
		{
			string s = str.Value;

			long start = startIndex.Value;
			// Negative positions count from the end: for "hello", -3 becomes 2.
			if (start < 0)
				start = s.Length + start;

			if (endIndex == null)
			{
				// If no endindex is given go all the way to the end!
				return new ScriptString(str.Value.Substring((int)start));
			}
			else
			{
				long end = endIndex.Value;
				if (end < 0)
					end = s.Length + end;

				// The end is exclusive: sub("hello", 1, 3) gives length 2, "el"; an end of -1
				// becomes 4, giving "ell".
				long length = end - start;

				return new ScriptString(str.Value.Substring((int)start, (int)length));
			}
		}

		[ScriptFunction("upper", "Make all the lower case characters upper case.")]
		public ScriptString Upper(ScriptString str)
		{
			return new ScriptString(str.Value.ToUpperInvariant());
		}
	}
}
