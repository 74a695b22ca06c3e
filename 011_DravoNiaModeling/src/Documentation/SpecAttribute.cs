using System;

namespace DravoNia.Modeling.Documentation
{
	/// <summary>
	/// Links code elements to numbered requirements; one element can carry several.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class
		| AttributeTargets.Enum
		| AttributeTargets.Method
		| AttributeTargets.Property
		| AttributeTargets.Field, Inherited=false, AllowMultiple=true)]
	public sealed class SpecAttribute : Attribute
	{
		public int ID
		{
			get; private set;
		}

		public SpecAttribute(int specID)
		{
			ID = specID;
		}

		/// <summary>
		/// Kinds of value a marked setter accepts.
		/// </summary>
		public enum SpecType
		{
			IntegerOrMore,
		}

		public SpecType? Type
		{
			get; private set;
		}

		public SpecAttribute(SpecType type)
		{
			Type = type;
		}

		/// <summary>
		/// Links the element to the requirements of a type (003's ViewManager marks its display method so).
		/// </summary>
		public SpecAttribute(System.Type type)
		{
		}
	}
}
