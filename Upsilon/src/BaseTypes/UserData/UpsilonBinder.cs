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

	/// <summary>
	/// A reflection binder that picks overloads and converts arguments between script values and
	/// host types.
	/// </summary>
	public class UpsilonBinder : System.Reflection.Binder
	{
		public static readonly UpsilonBinder Default = new UpsilonBinder();

		public override FieldInfo BindToField(BindingFlags bindingAttr, FieldInfo[] match, object value, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		public override MethodBase BindToMethod(BindingFlags bindingAttr, MethodBase[] matches, ref object[] args, ParameterModifier[] modifiers, CultureInfo culture, string[] names, out object state)
		{
			state = null;

			// The first matching overload wins, so the order of the candidates decides between
			// overloads that are equally valid.
			foreach (MethodBase method in matches)
			{
				// Calling GetType on a null argument here would throw.
				if (IsValidMatch(method, args.Select(x => x.GetType()).ToArray()))
					return method;
			}

			return null;
		}

		public bool IsValidMatch(MethodBase match, Type[] argumentTypes)
		{
			ParameterInfo[] parameters = match.GetParameters();
			for (int i = 0; i < parameters.Length; i++)
			{
				ParameterInfo method = parameters[i];
				// If arguments run out, the match depends only on whether the current parameter is
				// optional. Later parameters are not checked.
				if (argumentTypes.Length <= i)
				{
					if (method.IsOptional)
						return true;

					return false;
				}

				Type argType = argumentTypes[i];

				switch (Type.GetTypeCode(method.ParameterType))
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
						if (typeof(ScriptType).IsAssignableFrom(method.ParameterType) &&
						    typeof(ScriptType).IsAssignableFrom(argType) && !method.ParameterType.IsAssignableFrom(argType))
							return false;
						continue;
				}

				// Nil matches any parameter type, including value types.
				if (argType == typeof(ScriptNull))
				{
					continue;
				}

				if (!method.ParameterType.IsAssignableFrom(argType))
				{
					return false;
				}
			}

			// More arguments than parameters never match.
			return argumentTypes.Length <= parameters.Length;
		}

		public override object ChangeType(object value, Type type, CultureInfo culture)
		{
			object result;
			// Values already of the target type are returned unchanged, including script values
			// when the target is a script type.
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
							result = boolValue.Value;
							return result;
						}

						break;
					case TypeCode.Char:
					case TypeCode.String:
						if (value is ScriptString stringValue)
						{
							result = Convert.ChangeType(stringValue.Value, convType);
							return result;
						}

						break;
					case TypeCode.Single:
					case TypeCode.Double:
					case TypeCode.Decimal:
						if (value is ScriptNumber floatNumber)
						{
							result = Convert.ChangeType(floatNumber.ToCSharpObject(), convType);
							return result;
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
								// Floats are floored before the integer conversion, so 2.7 becomes
								// 2 and -2.7 becomes -3. Values out of range throw from
								// Convert.ChangeType.
								result = Convert.ChangeType(Math.Floor((double) scriptNumber.ToCSharpObject()), convType);
								return result;
							}

							result = Convert.ChangeType(scriptNumber.ToCSharpObject(), convType);
							return result;
						}

						break;
				}

				if (value is ScriptNull)
				{
					return null;
				}

				var valType = value.GetType();

				if (type == typeof(ScriptTypeInterfaces.IIterable))
				{
					if (typeof(IDictionary).IsAssignableFrom(valType))
					{
						result = new DictionaryUserData((IDictionary)value);
						return result;
					}

					if (typeof(IList).IsAssignableFrom(valType))
					{
						result = new ListUserData((IList)value);
						return result;
					}
				}
				
				if (typeof(IDictionary).IsAssignableFrom(type))
				{
					if (value is DictionaryUserData dud)
					{
						result = dud.Dictionary;
						return result;
					}

					if (value is ScriptTable.ScriptTable scriptTable)
					{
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

						result = dictionary;
						return result;
					}
				}

				if (typeof(IList).IsAssignableFrom(type))
				{
					if (value is ListUserData lud)
					{
						// The wrapped list is passed through only when its type matches exactly.
						// Otherwise its elements are converted one by one into a new List<T>, or
						// an array for an array target.
						if (lud.List.GetType() == type)
						{
							result = lud.List;
							return result;
						}

						Type[] genericTypes = type.IsArray ? new[] {type.GetElementType()} : type.GetGenericArguments();

						Type listGenType = typeof(List<>);
						Type listType = listGenType.MakeGenericType(genericTypes[0]);

						var list = (IList)Activator.CreateInstance(listType);

						foreach (object o in lud.List)
						{
							list.Add(ChangeType(o, genericTypes[0], culture));
						}

						if (type.IsArray)
						{
							var csarr = Array.CreateInstance(genericTypes[0], list.Count);
							list.CopyTo(csarr, 0);
							list = csarr;
						}

						result = list;
						return result;
					}

					if (value is ScriptTable.ScriptTable scriptTable)
					{
						Type[] genericTypes = type.GetGenericArguments();

						// A target with no generic arguments is treated as an array and filled in
						// the order the table's variables are enumerated.
						if (genericTypes.Length > 0)
						{

						    Type listGenType = typeof(List<>);
						    Type listType = listGenType.MakeGenericType(genericTypes[0]);

						    var list = (IList) Activator.CreateInstance(listType);

						    foreach (var o in scriptTable.EvaluationScope.Variables)
						    {
							    list.Add(ChangeType(o.Value, genericTypes[0], culture));
						    }

						    result = list;
						    return result;
                        }
						else
						{
							var ltype = type.GetElementType();
							var arr = scriptTable.EvaluationScope.Variables.Select(x => ChangeType(x.Value, ltype, culture)).ToArray();
							var csarr = Array.CreateInstance(ltype, arr.Length);
							arr.CopyTo(csarr, 0);
							result = csarr;
							return result;
						}
					}
				}

				if (typeof(IEnumerable).IsAssignableFrom(type))
				{
					if (value is ListUserData lud)
					{
						result = lud.List;
						return result;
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

						result = list;
						return result;
					}
				}

				// This is the fallback: unwrap a script value for a host target, or wrap a host
				// value for a script-typed target. Otherwise the value passes through as it is.
				var typeIsSTValue = typeof(ScriptType).IsAssignableFrom(type);
				var valueIsST = value is ScriptType;

				if (!typeIsSTValue && valueIsST)
				{
					result = ((ScriptType) value).ToCSharpObject();
				}
				else if (typeIsSTValue && !valueIsST)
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
