/*
 * Converts between host (.NET) values and types and the script's own type system. ToScriptType
 * wraps a runtime value: a script value passes through, primitives and strings become script
 * values, and ConvertUserData wraps everything else as a list, dictionary, delegate function or
 * generic user data. GetScriptType(object) classifies a runtime value. The System.Type overload
 * gives the type container for a declared host type, recursing into array, list and dictionary
 * element types to build composite containers. In both conversions the checks run in a fixed
 * order, and a type that fits several of them takes the first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
using Upsilon.BaseTypes.Number;
using Upsilon.BaseTypes.ScriptFunction;
using Upsilon.BaseTypes.ScriptTable;
using Upsilon.BaseTypes.UserData;

namespace Upsilon.BaseTypes
{
	internal static class TypeConversion
	{
		/// <summary>
		/// Integer primitives of up to 64 bits all become long-backed numbers and float or double
		/// become double-backed ones; an existing ScriptType is returned as is, so converting twice
		/// changes nothing.
		/// </summary>
		public static ScriptType ToScriptType(this object o)
		{
			if (o is ScriptType scriptType)
			{
				return scriptType;
			}

			switch (o)
			{
				case null:
					return new ScriptNull();
				case bool boolValue:
					return new ScriptBoolean(boolValue);
				case int intValue:
					return new ScriptNumberLong(intValue);
				case short shortValue:
					return new ScriptNumberLong(shortValue);
				case sbyte sbyteValue:
					return new ScriptNumberLong(sbyteValue);
				case byte byteValue:
					return new ScriptNumberLong(byteValue);
				case long longValue:
					return new ScriptNumberLong(longValue);
				case float floatValue:
					return new ScriptNumberDouble(floatValue);
				case double doubleValue:
					return new ScriptNumberDouble(doubleValue);
				case string strValue:
					return new ScriptString(strValue);
				default:
					return ConvertUserData(o);
			}
		}

		/// <summary>
		/// IList is tested before IEnumerable, so a List&lt;int&gt; is wrapped around the same list
		/// instance, while a HashSet&lt;string&gt; reaches the end and is copied into a new
		/// List&lt;object&gt;. Writes through that wrapper do not reach the set.
		/// </summary>
		private static ScriptType ConvertUserData(object o)
		{
			if (o is IList list)
			{
				return new ListUserData(list);
			}

			if (o is IDictionary dic)
			{
				return new DictionaryUserData(dic);
			}

			if (o.GetType().IsGenericType)
			{
				System.Type genericDefinition = o.GetType().GetGenericTypeDefinition();

				// The substring test matches the generic Func and Action definitions; both
				// branches wrap the delegate's Invoke method as a script function bound to this
				// delegate. A non-generic Action is not generic and falls through to
				// GenericUserData.
				if (genericDefinition.FullName != null && genericDefinition.FullName.Contains("System.Func"))
				{
					Delegate del = (Delegate)o;
					var methodInfo = new UserDataMethod(del.GetType().GetMethod("Invoke"));
					return new ScriptMethodInfoFunction(methodInfo, del, false, false, false, false);
				}

				if (genericDefinition.FullName != null && genericDefinition.FullName.Contains("System.Action"))
				{
					Delegate del = (Delegate)o;
					var methodInfo = new UserDataMethod(del.GetType().GetMethod("Invoke"));
					return new ScriptMethodInfoFunction(methodInfo, del, false, false, false, false);
				}
			}

			if (o is IEnumerable enumerable)
			{
				return new ListUserData(enumerable.Cast<object>().ToList());
			}

			return new GenericUserData(o);
		}

		public static Type GetScriptType(object o)
		{
			if (o is ScriptType type)
			{
				return type.Type;
			}

			switch (o)
			{
				case null:
					return Type.Nil;
				case bool _:
					return Type.Boolean;
				case int _:
				case long _:
				case float _:
				case double _:
					return Type.Number;
				case string _:
					return Type.String;
				default:
					return Type.UserData;
			}
		}

		/// <summary>
		/// Type.GetTypeCode returns Empty for a null type, so null maps to Nil here; char, decimal
		/// and the unsigned integer types are also covered by the type code switch.
		/// </summary>
		public static TypeContainer GetScriptType(this System.Type t)
		{
			switch (System.Type.GetTypeCode(t))
			{
				// Convert basic types
				case TypeCode.Boolean:
					return Type.Boolean;
				case TypeCode.Char:
				case TypeCode.String:
					return Type.String;
				case TypeCode.SByte:
				case TypeCode.Byte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Int64:
				case TypeCode.UInt64:
				case TypeCode.Single:
				case TypeCode.Double:
				case TypeCode.Decimal:
					return Type.Number;
				case TypeCode.Empty:
					return Type.Nil;
			}

			if (t == typeof(void))
			{
				return Type.Nil;
			}

			if (t == typeof(ScriptString))
			{
				return Type.String;
			}

			if (t == typeof(ScriptBoolean))
			{
				return Type.Boolean;
			}

			// IsAssignableFrom lets subclasses such as ScriptNumberLong count as Number, while
			// ScriptString and ScriptBoolean above match only exactly.
			if (typeof(ScriptNumber).IsAssignableFrom(t))
			{
				return Type.Number;
			}

			if (typeof(ScriptFunction.ScriptFunction).IsAssignableFrom(t))
			{
				return Type.Function;
			}
            
			if (typeof(ScriptTable.ScriptTable).IsAssignableFrom(t))
			{
				return Type.Table;
			}

			// IIterable is matched exactly before the collection checks: a script table and a host
			// collection both fit it.
			if (t == typeof(ScriptTypeInterfaces.IIterable))
			{
				return Type.Table | Type.UserData;
			}

			if (t == typeof(SimpleScriptTable))
			{
				return Type.Table;
			}

			// Arrays are tested before IList, which arrays also implement. Example: string[] gives
			// [Number, String], and int[][] recurses to [Number, [Number, Number]].
			if (t.IsArray)
			{
				System.Type elementType = t.GetElementType();
				var types = new TypeContainer[]
				{
					Type.Number,
					GetScriptType(elementType)
				};
				return new CompositeTypeContainer(types.ToImmutableArray());
			}

			// Example: List<bool> gives [Number, Boolean]. An ArrayList falls back to object,
			// which passes every check below and becomes an undefined user data container.
			if (typeof(IList).IsAssignableFrom(t))
			{
				// A list type without a generic argument of its own holds objects.
				System.Type innerType = t.GetGenericArguments().FirstOrDefault() ?? typeof(object);
				var types = new TypeContainer[]
				{
					Type.Number,
					GetScriptType(innerType)
				};
				return new CompositeTypeContainer(types.ToImmutableArray());
			}

			// A dictionary type without its own key and value arguments is typed as a table below.
			if (typeof(IDictionary).IsAssignableFrom(t) && t.GetGenericArguments().Length == 2)
			{
				// The two generic arguments are the key and the value, in that order.
				System.Type keyType = t.GetGenericArguments()[0];
				System.Type valueType = t.GetGenericArguments()[1];
				var types = new TypeContainer[]
				{
					GetScriptType(keyType),
					GetScriptType(valueType)
				};
				return new CompositeTypeContainer(types.ToImmutableArray());
			}

			// Strings never reach this check because the type code switch already mapped them.
			if (typeof(IEnumerable).IsAssignableFrom(t))
			{
				return Type.Table;
			}

			if (typeof(ScriptTypeInterfaces.IIndexable).IsAssignableFrom(t))
			{
				return Type.Table;
			}
            
			// Only the exact base type is Unknown; other ScriptType subclasses not matched above
			// reach the undefined container.
			if (t == typeof(ScriptType))
			{
				return Type.Unknown;
			}
            
			return new UndefinedUserDataTypeContainer(t);
		}
	}
}
