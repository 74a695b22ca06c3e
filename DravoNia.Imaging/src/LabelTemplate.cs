/*
 * Keeps a named, ordered list of ObjectLabel entries and converts it to and from XML and a
 * comma-separated string. Every addition goes through AddLabel, which checks the label and removes
 * the "None" entry before appending the new label, then appends a fresh "None" after it, so "None"
 * stays last. The XML loaders walk the whole document with a shared navigator and feed each
 * ObjectLabel element back through AddLabel. The comma format written by ToString is the one
 * ConvertStringToLabelTemplate reads back.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Collections;
using DravoNia.Modeling;
using System.Drawing;

namespace DravoNia.Imaging
{
    [Serializable]
    [ModelAttribute(Name = "Label Template")]
    public class LabelTemplate : ModelBase, ICloneable
    {
        #region Special Default Colors
        /// <summary>
        /// A shared palette of 37 entries, some of which repeat (Aqua, Purple and Orange each
        /// appear twice). readonly only fixes the array reference, so callers can still overwrite
        /// its elements.
        /// </summary>
        public static readonly Color[] DefaultColors = { 
                                                           Color.Violet, 
                                                           Color.Yellow, 
                                                           Color.Green, 
                                                           Color.Red, 
                                                           Color.Blue, 
                                                           Color.Orange, 
                                                           Color.BlueViolet, 
                                                           Color.DeepPink, 
                                                           Color.LawnGreen, 
                                                           Color.Magenta, 
                                                           Color.CadetBlue, 
                                                           Color.OrangeRed,
                                                           Color.MediumSpringGreen,
                                                           Color.Purple, 
                                                           Color.Aqua, 
                                                           Color.DarkOrchid,
                                                           Color.DarkSlateGray,
                                                           Color.DarkViolet,           
                                                           Color.Gold,
                                                           Color.Aqua,
                                                           Color.Plum, 
                                                           Color.LightCoral,
                                                           Color.Tan,
                                                           Color.LightGreen,
                                                           Color.LightPink,
                                                           Color.LimeGreen,
                                                           Color.Purple,
                                                           Color.SteelBlue,
                                                           Color.Orange,
                                                           Color.Gray,
                                                           Color.Pink,
                                                           Color.LightGoldenrodYellow,
                                                           Color.Salmon,
                                                           Color.Peru,
                                                           Color.Navy,
                                                           Color.SeaGreen,
                                                           Color.DarkRed };
        #endregion //Special Default Colors

        #region Properties
        /// <summary>
        /// The setter swaps in the list as given, without AddLabel's checks and without adding a
        /// "None" entry.
        /// </summary>
        [XmlIgnore]
        public ArrayList Labels
        {
            get { return labels; }
            set { labels = value; }
        }

        public int Count
        {
            get { return labels.Count; }
        }

        /// <summary>
        /// Starts true. The file loader sets it to false and it becomes true again only if a
        /// LabelTemplate or ObjectLabel element is found.
        /// </summary>
        [XmlIgnore]
        public virtual bool IsValidLabelTemplate
        {
            get { return isLabelTemplate; }
        }
        #endregion //Properties

        #region Private Fields
        /// <summary>
        /// Starts with room for three entries. Constructors run after this initializer, so the list
        /// exists in both of them.
        /// </summary>
        protected ArrayList labels = new ArrayList(3);
        [NonSerialized]
        protected bool isLabelTemplate = true;
        #endregion //Private Fields

        #region Constructors
        public LabelTemplate() 
        {
            if (labels == null)
            {
                labels = new ArrayList();
            }
        }

        public LabelTemplate(string theName)
        {
            name = theName;
        }
        #endregion //Constructors

        #region Methods
        /// <summary>
        /// Returns false and changes nothing if the label is null, has a null or empty name, has
        /// Color.Empty, or has a name already in the list. Names are compared case-sensitively. On
        /// success the list ends with the new label followed by a new transparent "None" entry; for
        /// example, [A, None] plus B becomes [A, B, None].
        /// </summary>
        public virtual bool AddLabel(ObjectLabel label)
        {
            // Make sure label is valid.
            if (label == null || label.Name == null || label.Name == string.Empty || label.Name.Length == 0 || label.Color == Color.Empty)
            {
                return false;
            }
            
            // If it already exists, don't add.
            if (ContainLabel(label.Name))
            {
                return false;
            }

            // Taking "None" out first and adding a fresh one afterwards keeps it as the last
            // entry. Because it is always present after the first add, a later label named "None"
            // is rejected as a duplicate.
            RemoveLabel("None");

            labels.Add(label);

            ObjectLabel unlabeled = new ObjectLabel("None", Color.Transparent, "");
            labels.Add(unlabeled);

            return true;
        }

        /// <summary>
        /// Matches by name only, so any entry with the same name is removed, even if it is a
        /// different object.
        /// </summary>
        public bool RemoveLabel(ObjectLabel label)
        {
            return RemoveLabel(label.Name);
        }

        /// <summary>
        /// Removes only the first entry whose name equals labelName exactly, and returns false if
        /// there is none.
        /// </summary>
        public bool RemoveLabel(string labelName)
        {
            foreach (ObjectLabel label in Labels)
            {
                if (label.Name.Equals(labelName))
                {
                    Labels.Remove(label);
                    // Returning right after Remove keeps the foreach from advancing over the
                    // changed ArrayList, which would throw.
                    return true;
                }                    
            }

            return false;
        }

        private bool ContainLabel(string labelName)
        {
            foreach (ObjectLabel label in Labels)
            {
                if (label.Name.Equals(labelName))
                {
                    return true;
                }            
            }

            return false;
        }

        /// <summary>
        /// The labels are cloned one by one and appended directly instead of through AddLabel, so
        /// the order and the existing "None" entry are copied exactly as they are.
        /// </summary>
        public virtual Object Clone()
        {
            LabelTemplate template = new LabelTemplate();
            template.Name = name.Clone() as string;

            if (labels != null && labels.Count > 0)
            {
                foreach (ObjectLabel label in labels)
                {
                    template.Labels.Add(label.Clone() as ObjectLabel);
                }
            }

            return template;
        }

        /// <summary>
        /// A LabelTemplate argument is compared by content and anything else goes to the base
        /// comparison. The name is not compared. The two lists must have the same count, and each
        /// label here must have an Equals match somewhere in the other list, so order does not
        /// matter.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is LabelTemplate))
            {
                return base.Equals(obj);
            }

            LabelTemplate o = (LabelTemplate)obj;

            if (Labels == null && o.Labels == null)
            {
                return true;
            }
            else if (Labels == null || o.Labels == null)
            {
                return false;
            }

            if (Labels.Count != o.Labels.Count)
            {
                return false;
            }

            foreach (ObjectLabel thislabel in Labels)
            {
                bool findit = false;
                foreach (ObjectLabel thatlabel in o.Labels)
                {
                    if (thatlabel.Equals(thislabel))
                    {
                        findit = true;
                        break;
                    }
                }

                if (!findit)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Starts from the count and folds each label in order. For two labels with hashes a and b
        /// the result is (2*17 + a)*17 + b.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = Labels.Count;

            foreach (object label in Labels)
            {
                hash = hash * 17 + label.GetHashCode();
            }
            return hash;
        }

        /// <summary>
        /// If the other template's list is null, the current labels are left alone. Otherwise the
        /// list is replaced and each clone goes through AddLabel, so validation and duplicate
        /// checks apply. The other template's "None" clone is rejected because AddLabel has already
        /// added one. If the other list is empty, this template ends up empty, with no "None".
        /// </summary>
        public virtual void SetLabelsFrom(LabelTemplate other)
        {
            if (other.labels == null)
            {
                return;
            }
            labels = new ArrayList();
            foreach (ObjectLabel other_label in other.Labels)
            {
                AddLabel(other_label.Clone() as ObjectLabel);
            }
        }

        /// <summary>
        /// Writes with three-space indentation. Disposing the writer at the end of the using block
        /// flushes the output to the file.
        /// </summary>
        public virtual void SaveTemplateAsXML(string xmlPath)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "   ";
            using (XmlWriter writer = XmlWriter.Create(xmlPath, settings))
            {
                SaveTemplateAsXML(writer);
            }
        }

        /// <summary>
        /// The Name element must come before the labels, because GetDataFromChildNodes reads the
        /// first child of LabelTemplate as the name. The "None" entry is written too, since it is
        /// part of the list.
        /// </summary>
        public virtual void SaveTemplateAsXML(XmlWriter writer)
        {
            writer.WriteStartDocument();

            writer.WriteStartElement("LabelTemplate");
            writer.WriteElementString("Name", name);

            foreach (ObjectLabel label in labels)
            {
                label.SaveAsXML(writer);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Loaded labels are added to the existing ones; nothing is cleared first. Any exception,
        /// including a missing file or bad XML, returns false, and labels already added before the
        /// failure stay in the list.
        /// </summary>
        public virtual bool LoadTemplateFromXMLFile(string xmlPath)
        {
            if (xmlPath == null)
            {
                return false;
            }

            try
            {   
                // Load the XmlDocument.
                XmlDocument doc = new XmlDocument();

                // Load the file.
                using (XmlTextReader reader = new XmlTextReader(xmlPath))
                {
                    // With no resolver on either the document or the reader, external resources
                    // referenced by the XML are not fetched while loading.
                    doc.XmlResolver = null;
                    reader.XmlResolver = null;
                    doc.Load(reader);
                }

                // Create a navigator to query within.
                XPathNavigator myXPathNavigator = doc.CreateNavigator();

                // Labels in the file without a value are numbered in document order starting at
                // 1.0.
                double labelValue = 1.0;
                isLabelTemplate = false;
                GetTemplateFromXML(myXPathNavigator, ref labelValue);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Works like the file loader, but leaves isLabelTemplate as it was instead of resetting it
        /// to false before parsing.
        /// </summary>
        public virtual bool LoadTemplateFromXMLString(string xmlString)
        {
            if (xmlString == null)
            {
                return false;
            }

            try
            {
                // Load the XmlDocument.
                XmlDocument doc = new XmlDocument();

                // Load the string.
                StringReader reader = new StringReader(xmlString);
                // Turns off resolution of external resources referenced by the XML string.
                doc.XmlResolver = null;
                doc.Load(reader);

                // Create a navigator to query within.
                XPathNavigator myXPathNavigator = doc.CreateNavigator();

                double labelValue = 1.0;
                GetTemplateFromXML(myXPathNavigator, ref labelValue);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Walks the tree depth-first with one shared navigator. Each level first handles its first
        /// child and everything beneath it, then each later sibling, so every node reaches
        /// GetDataFromChildNodes once. The index is passed by ref, so the numbering runs across the
        /// whole document.
        /// </summary>
        protected virtual void GetTemplateFromXML(XPathNavigator myXPathNavigator, ref double index)
        {
            // Move to the first child node.
            if (myXPathNavigator.HasChildren)
            {
                myXPathNavigator.MoveToFirstChild();
                GetDataFromChildNodes(myXPathNavigator, ref index);
                GetTemplateFromXML(myXPathNavigator, ref index);

                // Really move to parent cause we've used MoveToFirstChild() above.
                // If do not move to parent nodes, you might lose other children nodes.                            
                myXPathNavigator.MoveToParent();
            }

            while (myXPathNavigator.MoveToNext())
            {
                GetDataFromChildNodes(myXPathNavigator, ref index);
                GetTemplateFromXML(myXPathNavigator, ref index);
            }
        }

        /// <summary>
        /// Only nodes with children are considered, and only the LabelTemplate and ObjectLabel
        /// element names are acted on. Each branch moves down one level and then back up, so the
        /// navigator ends where it started and the traversal can continue.
        /// </summary>
        protected virtual void GetDataFromChildNodes(XPathNavigator myXPathNavigator, ref double index)
        {
            if (myXPathNavigator.HasChildren)
            {
                if (myXPathNavigator.Name.Equals("LabelTemplate"))
                {
                    isLabelTemplate = true;
                    myXPathNavigator.MoveToFirstChild();			// Move to the NAME element
                    // Takes the text of the first child, which is the Name element as written by
                    // SaveTemplateAsXML.
                    Name = myXPathNavigator.Value;
                    myXPathNavigator.MoveToParent();				// Pop it back out
                }
                else if (myXPathNavigator.Name.Equals("ObjectLabel"))
                {
                    isLabelTemplate = true;
                    myXPathNavigator.MoveToFirstChild();			// Move to the NAME element

                    ObjectLabel label = new ObjectLabel();
                    label.RestoreFromXML(myXPathNavigator);
                    // The index is advanced before AddLabel runs, so a rejected label still uses
                    // up a number. For example, three unvalued labels where the second has a
                    // duplicate name end up as the values 1 and 3.
                    if (Double.IsNaN(label.Value))
                    {
                        label.Value = index;
                        index++;
                    }
                    AddLabel(label);
                    myXPathNavigator.MoveToParent();				// Move back out
                }
            }
        }

        /// <summary>
        /// The comparison is exact and case-sensitive. A null name or a null list returns null
        /// rather than throwing.
        /// </summary>
        public ObjectLabel GetLabelByName(string labelName)
        {
            if (labelName == null || labels == null)
            {
                return null;
            }
            foreach (ObjectLabel l in labels)
            {
                if (labelName.Equals(l.Name)) return l;
            }
            return null;
        }

        /// <summary>
        /// Index positions include the trailing "None" entry. Any position outside 0 to Count-1
        /// returns null.
        /// </summary>
        public string GetLabelName(int labelIndex)
        {
            if (labelIndex < 0 || labelIndex >= labels.Count)
            {
                return null;
            }

            return (labels[labelIndex] as ObjectLabel).Name;
        }

        /// <summary>
        /// The "None" entry is included in list order, so index i matches GetLabelColors()[i] and
        /// GetLabelIndex.
        /// </summary>
        public string[] GetLabelNames()
        {
            string[] labelNames = new string[labels.Count];

            int index = 0;
            foreach (ObjectLabel label in labels)
            {
                labelNames[index] = label.Name;
                index++;
            }

            return labelNames;
        }

        /// <summary>
        /// The array is one slot shorter when "None" is present, which assumes a single "None"
        /// entry, as AddLabel keeps it.
        /// </summary>
        public string[] GetLabelNamesWithoutNone()
        {
            int offset = 0;
            if (ContainLabel("None"))
            {
                offset = 1;
            }

            string[] labelNames = new string[labels.Count - offset];

            int index = 0;
            foreach (ObjectLabel label in labels)
            {
                if (!"None".Equals(label.Name))
                {
                    labelNames[index] = label.Name;
                    index++;
                }
            }

            return labelNames;
        }

        /// <summary>
        /// Lines up with GetLabelNames by position, including the transparent "None" color.
        /// </summary>
        public Color[] GetLabelColors()
        {
            Color[] labelColors = new Color[labels.Count];

            int index = 0;
            foreach (ObjectLabel label in labels)
            {
                labelColors[index] = label.Color;
                index++;
            }

            return labelColors;
        }

        /// <summary>
        /// Returns the position in the list, counting "None", or -1 when no name matches exactly.
        /// </summary>
        public int GetLabelIndex(string labelName)
        {
            int index = 0;
            foreach (ObjectLabel label in labels)
            {
                if (label.Name.Equals(labelName))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }

        /// <summary>
        /// Produces "count,name," and then six fields per label: name, R, G, B, value, description,
        /// each followed by a comma. Alpha is not written. Splitting one label's output on commas
        /// gives 1*6 + 3 = 9 parts, counting the empty part after the trailing comma. Names and
        /// descriptions must not contain commas, because the reader splits on every comma.
        /// </summary>
        public override string ToString()
        {
            string labelString = String.Empty;

            labelString = labelString + Count.ToString() + ",";
            labelString = labelString + Name + ",";

            foreach (ObjectLabel label in Labels)
            {
                if (label != null)
                {
                    labelString = labelString + label.Name + ",";
                    labelString = labelString + label.Color.R.ToString() + ",";
                    labelString = labelString + label.Color.G.ToString() + ",";
                    labelString = labelString + label.Color.B.ToString() + ",";
                    labelString = labelString + label.Value.ToString() + ",";
                    labelString = labelString + label.Description + ",";
                }
            }

            return labelString;
        }

        /// <summary>
        /// Reads either six fields per label (with value) or five (without), chosen by total
        /// length: count*6+3 or count*5+3 parts. For example, count 2 gives 15 or 13 parts, and any
        /// other length returns null. In the five-field form the value is the label's position plus
        /// one. Bad numbers or color components outside 0 to 255 throw inside the try and return
        /// null. Every label goes through AddLabel, so a "None" entry in the string is dropped as a
        /// duplicate.
        /// </summary>
        public static LabelTemplate ConvertStringToLabelTemplate(string str)
        {
            if (str == null || str == String.Empty || str.Length == 0)
            {
                return null;
            }

            string[] strs = str.Split(new char[] { ',' });
            // Fewer than seven parts cannot hold even one five-field label plus the count, the
            // name and the trailing empty part.
            if ( strs == null || strs.Length < 7)
            {
                return null;
            }

            LabelTemplate template = new LabelTemplate();
            try
            {
                template.name = strs[1];

                int count = Convert.ToInt32(strs[0]);
                if (strs.Length != count * 5 + 3 && strs.Length != count * 6 + 3)
                {
                    return null;
                }

                int gap = strs.Length == count * 5 + 3 ? 5 : 6;

                for (int ll = 0; ll < count; ll++)
                {
                    int index = ll * gap + 2;

                    string labelName = strs[index];
                    int labelRed = Convert.ToInt32(strs[index+1]);
                    int labelGreen = Convert.ToInt32(strs[index+2]);
                    int labelBlue = Convert.ToInt32(strs[index+3]);
                    Color labelColor = Color.FromArgb(labelRed, labelGreen, labelBlue);
                    string labelDescription = string.Empty;
                    double labelValue = ll + 1;

                    if (gap == 5)
                    {
                        labelDescription = strs[index+4];
                    }
                    else
                    {
                        labelValue = Convert.ToDouble(strs[index+4]);
                        labelDescription = strs[index+5];
                    }

                    ObjectLabel label = new ObjectLabel(labelName, labelColor, labelValue, labelDescription);
                    template.AddLabel(label);
                }
            }
            catch
            {
                return null;
            }

            return template;
        }

        #endregion //Methods
    }
}
