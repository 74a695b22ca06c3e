// Stands in for SvgNet's SvgElement, SvgPathElement and path types, written for the members the
// program calls: an element reads its attributes from an XmlElement, and a path element parses its
// "d" attribute into segments (SVG path syntax: M L H V C S Q T A Z, absolute and relative).
using System;
using System.Collections.Generic;
using System.Xml;

namespace SvgNet
{
	/// <summary>An SVG element: its tag name and attributes.</summary>
	public class SvgElement
	{
		public string Name { get; protected set; }
		public Dictionary<string, string> Attributes { get; private set; }

		public SvgElement()
		{
			Attributes = new Dictionary<string, string>();
		}

		/// <summary>Takes the tag name and every attribute of el.</summary>
		public virtual void ReadXmlElement(XmlDocument doc, XmlElement el)
		{
			if (el == null) throw new ArgumentNullException("el");
			Name = el.LocalName;
			Attributes.Clear();
			foreach (XmlAttribute a in el.Attributes)
				Attributes[a.LocalName] = a.Value;
		}
	}
}

namespace SvgNet.SvgElements
{
	using SvgNet.SvgTypes;

	/// <summary>A &lt;path&gt; element; D holds its parsed "d" attribute.</summary>
	public class SvgPathElement : SvgElement
	{
		public SvgPathElement()
		{
			Name = "path";
			D = new SvgPath("");
		}

		public SvgPath D { get; set; }

		public override void ReadXmlElement(XmlDocument doc, XmlElement el)
		{
			base.ReadXmlElement(doc, el);
			string d;
			D = new SvgPath(Attributes.TryGetValue("d", out d) ? d : "");
		}
	}
}
