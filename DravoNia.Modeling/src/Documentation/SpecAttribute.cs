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
		/// A requirement named by its place in a requirements document: module, page, document
		/// version and section (e.g. "3.4.4.6").
		/// </summary>
		public SpecAttribute(string module, string page, string version, string section)
		{
			Module = module;
			Page = page;
			Version = version;
			Section = section;
		}

		public string Module { get; private set; }
		public string Page { get; private set; }
		public string Version { get; private set; }
		public string Section { get; private set; }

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
