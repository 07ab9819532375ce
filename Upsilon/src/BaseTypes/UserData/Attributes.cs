using System;

namespace Upsilon.BaseTypes.UserData
{
	/// <summary>
	/// If a class is tagged, it can be used from Upsilon.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class |
					AttributeTargets.Enum |
					AttributeTargets.Interface,
		Inherited = false)]
	public class UpsilonUserDataAttribute : Attribute
	{
		/// <summary>
		/// Name is the name under which scripts see the tagged type.
		/// </summary>
		public UpsilonUserDataAttribute(string name) => Name = name;
		public string Name { get; }
	}

	/// <summary>
	/// Hides whatever this attribute is applied on from Upsilon.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field |
					AttributeTargets.Method |
					AttributeTargets.Property)]
	public class UpsilonHiddenAttribute : Attribute
	{
	}

	/// <summary>
	/// Creates an Upsilon-accessible static class from a declared C# class.
	/// e.g. the class 'MyCSharpClass' can be created as a static class named 'MyClass' by applying this attribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Interface)]
	public class UpsilonCreateStaticAttribute : Attribute {
		/// <summary>
		/// Name is the name given to the static class exposed to scripts.
		/// </summary>
		public string Name { get; }
		public UpsilonCreateStaticAttribute(string name) {
			Name = name;
		}
	}

}
