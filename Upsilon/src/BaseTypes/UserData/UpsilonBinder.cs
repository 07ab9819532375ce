/*
 * A reflection Binder that chooses host method overloads for script arguments and converts script
 * values into parameter types. BindToMethod and SelectMethod both return the first candidate
 * accepted by IsValidMatch, so the order of candidates decides between overloads. ChangeType
 * unwraps script primitives into CLR values, copies script tables and mismatched list wrappers
 * into new lists, arrays or dictionaries, and otherwise converts between script and host
 * representations. The field, property and argument reordering members throw
 * NotImplementedException, so this binder serves method selection and value conversion only.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Upsilon.BaseTypes.Number;
using Upsilon.BaseTypes.ScriptTable;

namespace Upsilon.BaseTypes.UserData
{
	using Type = System.Type;

	public class UpsilonBinder : System.Reflection.Binder
	{
		/// <summary>
		/// Shared instance; the binder keeps no fields of its own.
		/// </summary>
		public static readonly UpsilonBinder Default = new UpsilonBinder();

		public override FieldInfo BindToField(BindingFlags bindingAttr, FieldInfo[] match, object value, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Argument types are the runtime types of the values in args.
		/// </summary>
		public override MethodBase BindToMethod(BindingFlags bindingAttr, MethodBase[] matches, ref object[] args, ParameterModifier[] modifiers, CultureInfo culture, string[] names, out object state)
		{
			state = null;

			foreach (MethodBase method in matches)
			{
				if (IsValidMatch(method, args.Select(x => x.GetType()).ToArray()))
					return method;
			}

			return null;
		}

		/// <summary>
		/// Parameters are checked in order. When the arguments run out, the first unmatched
		/// parameter decides: if it is optional the method matches without the later ones being
		/// checked. Example: f(int a, int b = 0) called with one ScriptNumber matches at a, and
		/// then b is missing but optional.
		/// </summary>
		public bool IsValidMatch(MethodBase match, Type[] argumentTypes)
		{
			ParameterInfo[] parameters = match.GetParameters();
			for (int i = 0; i < parameters.Length; i++)
			{
				ParameterInfo parameter = parameters[i];
				if (argumentTypes.Length <= i)
				{
					if (parameter.IsOptional)
						return true;

					return false;
				}

				Type argType = argumentTypes[i];

				// For primitive parameters, the matching script wrapper passes at once. Any other
				// argument breaks out to the null and assignability checks below, so a raw int for
				// an int parameter still matches there.
				switch (Type.GetTypeCode(parameter.ParameterType))
				{
					case TypeCode.Boolean:
						if (argType == typeof(ScriptBoolean))
						{
							continue;
						}

						break;
					case TypeCode.Char:
					case TypeCode.String:
						if (argType == typeof(ScriptString))
						{
							continue;
						}

						break;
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
						if (typeof(ScriptNumber).IsAssignableFrom(argType))
						{
							continue;
						}

						break;
					// Any Object-typed parameter, including collections and user types, is treated
					// as a match without checking the argument, but for a script value given for
					// a parameter of another script type, such as a table for a host list.
					case TypeCode.Object:
						if (typeof(ScriptType).IsAssignableFrom(parameter.ParameterType) &&
						    typeof(ScriptType).IsAssignableFrom(argType) && !parameter.ParameterType.IsAssignableFrom(argType))
							return false;
						continue;
				}

				// A script null is accepted for any non-Object parameter, including value types
				// such as int.
				if (argType == typeof(ScriptNull))
				{
					continue;
				}

				if (!parameter.ParameterType.IsAssignableFrom(argType))
				{
					return false;
				}
			}

			// More arguments than parameters never match.
			return argumentTypes.Length <= parameters.Length;
		}

		/// <summary>
		/// Steps in order: a value already of the target type is returned as is, null stays null,
		/// script primitives become CLR primitives, ScriptNull becomes null, then collection
		/// targets are handled, and finally values are converted between script and host form.
		/// </summary>
		public override object ChangeType(object value, Type type, CultureInfo culture)
		{
			object result;
			if (type.IsInstanceOfType(value))
			{
				result = value;
			}
			else if (value == null)
			{
				result = null;
			}
			else
			{
				TypeCode convType = Type.GetTypeCode(type);
				switch (convType)
				{
					case TypeCode.Boolean:
						if (value is ScriptBoolean boolValue)
						{
							return boolValue.Value;
						}

						break;
					case TypeCode.Char:
					case TypeCode.String:
						if (value is ScriptString stringValue)
						{
							return Convert.ChangeType(stringValue.Value, convType);
						}

						break;
					case TypeCode.Single:
					case TypeCode.Double:
					case TypeCode.Decimal:
						if (value is ScriptNumber floatNumber)
						{
							return Convert.ChangeType(floatNumber.ToCSharpObject(), convType);
						}

						break;
					case TypeCode.SByte:
					case TypeCode.Byte:
					case TypeCode.Int16:
					case TypeCode.UInt16:
					case TypeCode.Int32:
					case TypeCode.UInt32:
					case TypeCode.Int64:
					case TypeCode.UInt64:
						if (value is ScriptNumber scriptNumber)
						{
							if (scriptNumber.IsFloat)
							{
								// Floats are floored before the conversion. Example: 2.7 becomes 2
								// and -2.5 becomes -3, where Convert.ChangeType alone would round
								// 2.7 to 3.
								return Convert.ChangeType(Math.Floor((double) scriptNumber.ToCSharpObject()), convType);
							}

							return Convert.ChangeType(scriptNumber.ToCSharpObject(), convType);
						}

						break;
				}

				// A primitive target whose case found no matching script wrapper also reaches
				// here, so ScriptNull given for an int target yields null.
				if (value is ScriptNull)
				{
					return null;
				}

				var valType = value.GetType();

				// For an IIterable target, a raw host dictionary or list is wrapped. Any other
				// value continues to the checks below.
				if (type == typeof(ScriptTypeInterfaces.IIterable))
				{
					if (typeof(IDictionary).IsAssignableFrom(valType))
					{
						return new DictionaryUserData((IDictionary)value);
					}

					if (typeof(IList).IsAssignableFrom(valType))
					{
						return new ListUserData((IList)value);
					}
				}
				
				if (typeof(IDictionary).IsAssignableFrom(type))
				{
					if (value is DictionaryUserData dictionaryUserData)
					{
						return dictionaryUserData.Dictionary;
					}

					if (value is ScriptTable.ScriptTable scriptTable)
					{
						// The target must have two generic arguments. Each key goes through
						// Convert.ChangeType with the caller's culture, and each value is
						// converted recursively through this method.
						Type[] genericTypes = type.GetGenericArguments();

						Type dictGenDef = typeof(Dictionary<,>);
						// Script tables are copied into a dictionary of the target's key and value
						// types; the table's keys are converted from their text.
						Type dictType = dictGenDef.MakeGenericType(genericTypes[0], genericTypes[1]);

						var dictionary = (IDictionary)Activator.CreateInstance(dictType);

						foreach (var kvp in scriptTable.EvaluationScope.Variables)
						{
							dictionary.Add(Convert.ChangeType(kvp.Key, genericTypes[0], culture), ChangeType(kvp.Value, genericTypes[1], culture));
						}

						return dictionary;
					}
				}

				if (typeof(IList).IsAssignableFrom(type))
				{
					if (value is ListUserData listUserData)
					{
						// The wrapped list is passed through only when its type matches exactly.
						// Otherwise its elements are converted one by one into a new List<T>, or
						// an array for an array target.
						if (listUserData.List.GetType() == type)
						{
							return listUserData.List;
						}

						// Example: a wrapper around an int[] passed for a List<int> parameter has
						// a different type, so its ints, already of the element type, are copied
						// unchanged into a new List<int>.
						Type[] genericTypes = type.IsArray ? new[] {type.GetElementType()} : type.GetGenericArguments();

						Type listGenType = typeof(List<>);
						Type listType = listGenType.MakeGenericType(genericTypes[0]);

						var list = (IList)Activator.CreateInstance(listType);

						foreach (object o in listUserData.List)
						{
							list.Add(ChangeType(o, genericTypes[0], culture));
						}

						if (type.IsArray)
						{
							var array = Array.CreateInstance(genericTypes[0], list.Count);
							list.CopyTo(array, 0);
							list = array;
						}

						return list;
					}

					if (value is ScriptTable.ScriptTable scriptTable)
					{
						Type[] genericTypes = type.GetGenericArguments();

						// A generic list target gets a List of its first argument; otherwise, as
						// for an array, the element type is used. Only the table's values are
						// copied, in the iteration order of its variables, and the keys are
						// dropped.
						if (genericTypes.Length > 0)
						{

						    Type listGenType = typeof(List<>);
						    Type listType = listGenType.MakeGenericType(genericTypes[0]);

						    var list = (IList) Activator.CreateInstance(listType);

						    foreach (var o in scriptTable.EvaluationScope.Variables)
						    {
							    list.Add(ChangeType(o.Value, genericTypes[0], culture));
						    }

						    return list;
                        }
						else
						{
							var elementType = type.GetElementType();
							var values = scriptTable.EvaluationScope.Variables.Select(x => ChangeType(x.Value, elementType, culture)).ToArray();
							var array = Array.CreateInstance(elementType, values.Length);
							values.CopyTo(array, 0);
							return array;
						}
					}
				}

				// For other enumerable targets, a list wrapper's list is returned without checking
				// its type, and a table is copied into a List of the target's first generic
				// argument.
				if (typeof(IEnumerable).IsAssignableFrom(type))
				{
					if (value is ListUserData listUserData)
					{
						return listUserData.List;
					}

					if (value is ScriptTable.ScriptTable scriptTable)
					{
						Type[] genericTypes = type.GetGenericArguments();

						Type listGenType = typeof(List<>);
						Type listType = listGenType.MakeGenericType(genericTypes[0]);

						var list = (IList)Activator.CreateInstance(listType);

						foreach (var o in scriptTable.EvaluationScope.Variables)
						{
							list.Add(ChangeType(o.Value, genericTypes[0], culture));
						}

						return list;
					}
				}

				// Script values headed for host types are unwrapped and host values headed for
				// script types are wrapped; when both sides are host or both are script, the value
				// is returned unchanged.
				var targetIsScriptType = typeof(ScriptType).IsAssignableFrom(type);
				var valueIsScriptType = value is ScriptType;

				if (!targetIsScriptType && valueIsScriptType)
				{
					result = ((ScriptType) value).ToCSharpObject();
				}
				else if (targetIsScriptType && !valueIsScriptType)
				{
					result = value.ToScriptType();
				}
				else
					result = value;
			}
			return result;
		}

		public override void ReorderArgumentArray(ref object[] args, object state)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Same first-match rule as BindToMethod, but with the argument types given directly.
		/// </summary>
		public override MethodBase SelectMethod(BindingFlags bindingAttr, MethodBase[] matches, Type[] types, ParameterModifier[] modifiers)
		{
			foreach (MethodBase method in matches)
			{
				if (IsValidMatch(method, types))
				{
					return method;
				}
			}

			return null;
		}

		public override PropertyInfo SelectProperty(BindingFlags bindingAttr, PropertyInfo[] match, Type returnType, Type[] indexes, ParameterModifier[] modifiers)
		{
			throw new NotImplementedException();
		}
	}
}
