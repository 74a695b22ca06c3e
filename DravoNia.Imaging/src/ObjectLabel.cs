/*
 * Represents a named, colored label with a numeric value and a description that objects can carry,
 * and converts it to and from a comma-separated string and XML elements. The Name property trims
 * its input, and every constructor that takes a name goes through it, so stored names carry no
 * surrounding whitespace. Equality compares name, color, value and description, with a special
 * case that lets transparent match opaque white, while the hash uses only name and color. Neither
 * text format stores alpha, so restored colors are always opaque.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;
using System.Runtime.Serialization;
using System.Globalization;

namespace DravoNia.Imaging
{
    /// <summary>
    /// Describes a user-defined label for objects
    /// </summary>
    [Serializable]
    public class ObjectLabel : ICloneable
    {
        protected string name = String.Empty;
        protected Color color = Color.Empty;
        /// <summary>
        /// OptionalField lets binary deserialization accept data that lacks this field, which then
        /// stays at 0.
        /// </summary>
        [OptionalField]
        protected double labelValue;
        protected string description = String.Empty;

        public ObjectLabel()
        {
        }

        public ObjectLabel(string theName, Color theColor)
        {
            this.Name = theName;
            this.color = theColor;
        }

        public ObjectLabel(string theName, Color theColor, string theDescription)
        {
            this.Name = theName;
            this.color = theColor;
            this.description = theDescription;
        }

        public ObjectLabel(string theName, Color theColor, double theValue, string theDescription)
        {
            this.Name = theName;
            this.color = theColor;
            this.labelValue = theValue;
            this.description = theDescription;
        }

        /// <summary>
        /// Deep copies
        /// </summary>
        /// <returns></returns>
        public virtual Object Clone()
        {
            ObjectLabel clone = new ObjectLabel();
            clone.name = (string) this.name.Clone();
            // FromArgb with three components yields an opaque color, so the clone keeps the
            // source's RGB but not its alpha or any known-color name.
            clone.color = Color.FromArgb(this.color.R, this.color.G, this.color.B);
            clone.labelValue = this.labelValue;
            clone.description = (string) this.description.Clone();

            return clone;
        }

        public override bool Equals(object obj)
        {
            // Arguments that are not labels fall back to object's reference equality.
            if (!(obj is ObjectLabel))
                return base.Equals(obj);
            ObjectLabel c = (ObjectLabel) obj;
            // Colors match when they are equal, or when one is the named Transparent color and the
            // other's name is the hex form of opaque white. For example, Color.Transparent and
            // Color.FromArgb(255, 255, 255) compare equal here, because their names lower-case to
            // "transparent" and "ffffffff".
            return (this.Name == c.Name) &&
                   (this.Color == c.Color || (this.Color.Name.ToLower() == "transparent" && 
                                          c.Color.Name.ToLower() == "ffffffff") || 
                                          (c.Color.Name.ToLower() == "transparent" &&
                                         this.Color.Name.ToLower() == "ffffffff")) &&
                   (this.Value == c.Value) &&
                   (this.Description == c.Description);

        }

        public static ObjectLabel None
		{
			// Each call builds a new label named None with an empty color, which IsNone
			// recognises, as it does a null or empty name.
			get { return new ObjectLabel("None", Color.Empty); }
		}


		public bool IsNone
		{
			get { return string.IsNullOrEmpty(name) || name == "None"; }
		}

		public string Name
		{
			get { return name; }
			set
			{
				// The value is trimmed after assignment, so "  Nucleus " is stored as "Nucleus",
				// while null is kept as null.
				name = value;
				if (name != null)
					name = name.Trim();
			}
		}

        public Color Color
        {
            get { return color; }
            set { color = value; }
        }

        public double Value
        {
            get { return labelValue; }
            set { labelValue = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode() ^ Color.GetHashCode();
        }

        public override string ToString()
        {
            // Produces Name,R,G,B,Value,Description followed by a trailing comma. Value uses the
            // invariant culture so RestoreFromString parses it the same way under any culture: a
            // red label "A" with value 0.5 gives "A,255,0,0,0.5,desc,".
            string str = "";
            str += Name + ",";
            str += Color.R.ToString() + ",";
            str += Color.G.ToString() + ",";
            str += Color.B.ToString() + ",";
            str += Value.ToString(CultureInfo.InvariantCulture) + ",";
            str += Description + ",";
            return str;
        }

        public static ObjectLabel RestoreFromString(string str)
        {
            string[] line = str.Split(',');
            // ToString's trailing comma adds an empty seventh field, so its output splits into
            // seven parts and passes the six-part minimum.
            if (line == null || line.Length < 6)
                return null;

            // Any conversion failure, such as a non-numeric component or one outside 0 to 255 that
            // FromArgb rejects, is swallowed and the method returns null.
            try
            {
                string labName = line[0];
                int R = Convert.ToInt32(line[1]);
                int G = Convert.ToInt32(line[2]);
                int B = Convert.ToInt32(line[3]);
                Color labColor = Color.FromArgb(R, G, B);
                double labVal = double.Parse(line[4], CultureInfo.InvariantCulture);
                string labDesc = line[5];
                ObjectLabel ol = new ObjectLabel(labName, labColor, labVal, labDesc);
                return ol;
            }
            catch { }
            return null;
        }

        //Save to an XML writer
        public virtual bool SaveAsXML(XmlWriter writer)
        {
            writer.WriteStartElement("ObjectLabel");
            writer.WriteElementString("Name", Name);
            writer.WriteElementString("Description", Description);
            writer.WriteElementString("R", Color.R.ToString());
            writer.WriteElementString("G", Color.G.ToString());
            writer.WriteElementString("B", Color.B.ToString());
            writer.WriteElementString("Value", Value.ToString());
            writer.WriteEndElement();
            return true;
        }

        public virtual bool RestoreFromXML(XPathNavigator myXPathNavigator)
        {
            // The navigator must already be on the Name element. The method walks that element's
            // following siblings in the order SaveAsXML writes them and never checks element
            // names.
            Name = myXPathNavigator.Value;
            myXPathNavigator.MoveToNext();
            Description = myXPathNavigator.Value;
            myXPathNavigator.MoveToNext();
            // Convert.ToByte throws for text outside 0 to 255, and that exception reaches the
            // caller.
            byte R = Convert.ToByte(myXPathNavigator.Value);
            myXPathNavigator.MoveToNext();
            byte G = Convert.ToByte(myXPathNavigator.Value);
            myXPathNavigator.MoveToNext();
            byte B = Convert.ToByte(myXPathNavigator.Value);
            Color = Color.FromArgb(R, G, B);
            // Value is optional: when no sibling follows B, it becomes NaN.
            if (myXPathNavigator.MoveToNext())
                Value = Convert.ToDouble(myXPathNavigator.Value);
            else
                Value = Double.NaN;
            return true;
        }
    }
}
