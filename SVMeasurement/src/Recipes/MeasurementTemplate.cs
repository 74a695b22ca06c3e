/*
 * Holds a measurement configuration and converts it to and from XML. Saving walks from the config
 * to its categories, then to each category's three groups, their lists and their single
 * measurements, and writes one nested element per level with a fixed child order. Loading parses
 * the text into an XmlDocument. GetTemplateFromXML then visits every node in document order and
 * passes each one to GetDataFromChildNodes, which reads child values by position and builds
 * objects. The current category, group and list are passed by ref from node to node, so each
 * element is attached to the most recent parent read before it. Most properties forward to config
 * and fall back to fixed values when it is null.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.IO;
using DravoNia.Modeling;
using DravoNia.Imaging;
using SVCell.Analytics;

namespace ValbeVio.SVMeasurement.Recipes
{
    /// <summary>
    /// All template content lives in config. Only the Cell constructor path fills it, so after the
    /// parameterless constructor, and for the other types, it stays null until a load or the Config
    /// setter supplies one.
    /// </summary>
    [Serializable, Model(Name="Measurement Template")]
    public class MeasurementTemplate : ModelBase, ICloneable
    {
        #region Properties
        /// <summary>
        /// Configuration of the template, also the definition of the template.
        /// </summary>
        private MeasurementConfig config;
        public MeasurementConfig Config
        {
            get { return config; }
            set { config = value; }
        }

        /// <summary>
        /// Without a config this reports Unknown, which is the value a template built for Neuron,
        /// Spine or Tissue gets.
        /// </summary>
        public MeasurementConfigType ConfigType
        {
            get
            {
                if (config != null)
                    return config.ConfigType;
                else
                    return MeasurementConfigType.Unknown;
            }
        }

        /// <summary>
        /// With no config the template reads as read-only, and assignments are dropped rather than
        /// stored, so setting this before a config exists has no lasting effect.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                if (config != null)
                    return config.IsReadOnly;
                else
                    return true;
            }
            set
            {
                if (config != null)
                    config.IsReadOnly = value;

            }
        }

        /// <summary>
        /// Follows the same pattern as IsReadOnly: it reads true when there is no config, and the
        /// setter is ignored until a config exists.
        /// </summary>
        public bool IsFieldMeasurement
        {
            get
            {
                if (config != null)
                    return config.IsFieldMeasurement;
                else
                    return true;
            }
            set
            {
                if (config != null)
                    config.IsFieldMeasurement = value;
            }
        }
        #endregion

        #region Constructors
        public MeasurementTemplate()
        {

        }

        public MeasurementTemplate(MeasurementConfigType type)
            : this("Measurement Template", type)
        {

        }

        /// <summary>
        /// Only Cell gets a config object. The other three listed types, and any type the switch
        /// does not list, leave config at its default of null.
        /// </summary>
        public MeasurementTemplate(string name, MeasurementConfigType type)
        {
            this.name = name;

            switch (type)
            {
                case MeasurementConfigType.Cell:
                    {
                        config = new CellMeasurementConfig();
                        break;
                    }
                case MeasurementConfigType.Neuron:
                    {
                        config = null;
                        break;
                    }
                case MeasurementConfigType.Spine:
                    {
                        config = null;
                        break;
                    }
                case MeasurementConfigType.Tissue:
                    {
                        config = null;
                        break;
                    }
            }
        }
        #endregion

        #region Method
        
        /// <summary>
        /// Returns an enumerator to the Measurements contained in the
        /// measurement template.
        /// </summary>
        public System.Collections.Generic.IEnumerable<SingleMeasurement> GetMeasures()
        {
            // Iteration is lazy: config is read only when enumeration starts and must be non-null
            // then. For each category the features come out in Default, Robust, Additional order,
            // which differs from the Default, Additional, Robust order used when saving.
            foreach (var c in this.config.Categories)
            {
                foreach (var l in c.DefaultGroup.MeasurementLists)
                    foreach (var m in l.Features)
                        yield return m;

                foreach (var l in c.RobustGroup.MeasurementLists)
                    foreach (var m in l.Features)
                        yield return m;

                foreach (var l in c.AdditionalGroup.MeasurementLists)
                    foreach (var m in l.Features)
                        yield return m;
            }
        }

        /// <summary>
        /// use the parameters defined in the xml file pointed by the given path to setup the template.
        /// </summary>
        /// <param name="xmlPath">the full path of the xml file.</param>
        /// <returns>Return false if fail.</returns>
        public bool LoadTemplateFromXMLFile(string xmlPath)
        {
            // A null path fails at once. Any exception from opening, parsing or walking the file
            // is caught and turned into false, and objects already attached to config before the
            // failure stay there.
            if (null == xmlPath) return false;

            XmlDocument myXMLDoc;
            XmlTextReader myXMLReader = null;
            XPathNavigator myXPathNavigator;
            // These three locals start null and are passed by ref, so the tree walk can carry the
            // current category, group and list from one node to the next.
            MeasurementCategory myCategory = null;
            MeasurementGroup myGroup = null;
            MeasurementList myList = null;

            try
            {
                myXMLDoc = new XmlDocument();
                myXMLReader = new XmlTextReader(xmlPath);
                // Clearing both resolvers stops external DTDs and entities from being fetched
                // while the file is read.
                myXMLDoc.XmlResolver = null;
                myXMLReader.XmlResolver = null;
                myXMLDoc.Load(myXMLReader);
                myXPathNavigator = myXMLDoc.CreateNavigator();
                GetTemplateFromXML(myXPathNavigator, ref myCategory, ref myGroup, ref myList);
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                // The finally block closes the file reader whether parsing succeeded or threw.
                if (myXMLReader != null)
                    myXMLReader.Close();
            }
        }

        /// <summary>
        /// use the parameters defined in the xml file pointed by the given string to setup the template.
        /// </summary>
        /// <param name="xmlString">The xml string to be analysed.</param>
        public bool LoadTemplateFromXMLString(string xmlString)
        {
            // Works like the file loader but reads from an in-memory string, so there is no file
            // reader to close afterwards.
            if (null == xmlString) return false;

            XmlDocument myXMLDoc;
            XPathNavigator myXPathNavigator;
            MeasurementCategory myCategory = null;
            MeasurementGroup myGroup = null;
            MeasurementList myList = null;

            try
            {
                myXMLDoc = new XmlDocument();
                StringReader myXMLReader = new StringReader(xmlString);
                myXMLDoc.XmlResolver = null;
                myXMLDoc.Load(myXMLReader);
                myXPathNavigator = myXMLDoc.CreateNavigator();
                GetTemplateFromXML(myXPathNavigator, ref myCategory, ref myGroup, ref myList);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Save the measurements template as an XML file.
        /// </summary>
        /// <param name="xmlPath">The full path of the file.</param>
        /// <returns>return false if failed.</returns>
        public bool SaveTemplateAsXML(string xmlPath)
        {
            // The output shape is the one GetDataFromChildNodes reads back by position, so the
            // order of the three leading elements, and of each level's children, must not change.
            // Unlike the loaders, this method does not catch exceptions from creating or writing
            // the file, and config must be non-null.
            XmlWriterSettings myWriterSettings = new XmlWriterSettings();
            myWriterSettings.Indent = true;
            myWriterSettings.IndentChars = "   ";

            using (XmlWriter writer = XmlWriter.Create(xmlPath, myWriterSettings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("Configurations");

                // The element is always named CellMeasurementConfig, since that is the only
                // element name the loader turns into a config.
                writer.WriteStartElement("CellMeasurementConfig");
                writer.WriteElementString("PrimaryMask", config.PrimaryMask);
                writer.WriteElementString("IsReadOnly", config.IsReadOnly ? "true" : "false");
                writer.WriteElementString("IsFieldMeasurement", config.IsFieldMeasurement ? "true" : "false");

                foreach (MeasurementCategory tmpCategory in config.Categories)
                {
                    SaveMeasurementCategoryAsXML(writer, tmpCategory);
                }

                writer.WriteEndElement();

                writer.WriteEndElement();
            }

            return true;
        }

        /// <summary>
        /// save a measurement category as xml.
        /// </summary>
        private bool SaveMeasurementCategoryAsXML(XmlWriter writer, MeasurementCategory category)
        {
            writer.WriteStartElement("MeasurementCategory");

            // Type, Mask1 and Mask2 must stay first and in this order, because the loader reads
            // them as the element's first three children.
            writer.WriteElementString("Type", category.CategoryName);
            writer.WriteElementString("Mask1", category.Mask1Name);
            writer.WriteElementString("Mask2", category.Mask2Name);

            // The loader picks the target group by the Type text rather than by position, so the
            // order of these three calls does not matter when reading back.
            SaveMeasurementGroupAsXML(writer, category.DefaultGroup);
            SaveMeasurementGroupAsXML(writer, category.AdditionalGroup);
            SaveMeasurementGroupAsXML(writer, category.RobustGroup);

            writer.WriteEndElement();

            return true;
        }

        /// <summary>
        /// Save a measurement group as xml
        /// </summary>
        private bool SaveMeasurementGroupAsXML(XmlWriter writer, MeasurementGroup group)
        {
            writer.WriteStartElement("MeasurementGroup");

            // On loading, this text is compared exactly against Default, Additional and Robust.
            writer.WriteElementString("Type", group.GroupType.ToString());

            foreach (MeasurementList tmpList in group.MeasurementLists)
            {
                SaveMeasurementListAsXML(writer, tmpList);
            }

            writer.WriteEndElement();

            return true;
        }

        /// <summary>
        /// Save a MeasurementList as XML.
        /// </summary>
        private bool SaveMeasurementListAsXML(XmlWriter writer, MeasurementList list)
        {
            writer.WriteStartElement("MeasurementList");

            // Type must be the list's first child, because the loader reads the list type from the
            // first child.
            writer.WriteElementString("Type", list.ListType);

            foreach (SingleMeasurement tmpMeasurement in list.Features)
            {
                SaveSingleMeasurementAsXML(writer, tmpMeasurement);
            }

            writer.WriteEndElement();

            return true;
        }

        /// <summary>
        /// Save a single measurement as xml.
        /// </summary>
        private bool SaveSingleMeasurementAsXML(XmlWriter writer, SingleMeasurement measurement)
        {
            writer.WriteStartElement("SingleMeasurement");

            // Feature1, Feature2, Operation, Name, IsSelected is the positional order the loader
            // expects.
            writer.WriteElementString("Feature1", measurement.Feature1.ToString());
            writer.WriteElementString("Feature2", measurement.Feature2.ToString());
            // Operation is written as "operation:unit", followed by "*degree" when the unit degree
            // is above one.
            writer.WriteElementString("Operation", measurement.OperationType.ToString() + ":" + measurement.UnitType.ToString() + (measurement.UnitDegree > 1 ? "*" + measurement.UnitDegree.ToString() : ""));
            writer.WriteElementString("Name", measurement.Name);
            // IsSelected is written in lowercase, which matches the loader's exact-case comparison
            // for this field.
            if (measurement.IsSelected)
            {
                writer.WriteElementString("IsSelected", "true");
            }
            else
            {
                writer.WriteElementString("IsSelected", "false");
            }

            writer.WriteEndElement();

            return true;
        }

        /// <summary>
        /// get template from an xml file.
        /// </summary>
        public void GetTemplateFromXML(XPathNavigator myXPathNavigator, 
            ref MeasurementCategory inputCategory, 
            ref MeasurementGroup inputGroup,
            ref MeasurementList inputList)
        {
            // Performs a pre-order walk: it moves to the first child, handles it, recurses into
            // it, and then returns to the parent. Because every call shares one navigator, a
            // nested call's sibling loop leaves the position on the last sibling, so the caller's
            // own MoveToNext then fails and no node is handled twice.
            if (myXPathNavigator.HasChildren)
            {
                myXPathNavigator.MoveToFirstChild();
                GetDataFromChildNodes(myXPathNavigator, ref inputCategory, ref inputGroup, ref inputList);
                this.GetTemplateFromXML(myXPathNavigator, ref inputCategory, ref inputGroup, ref inputList);
                myXPathNavigator.MoveToParent();
            }

            // Each following sibling is handled and recursed into the same way. For example, under
            // Configurations the CellMeasurementConfig element creates the config first, and the
            // MeasurementCategory elements after it are then added to that config.
            while (myXPathNavigator.MoveToNext())
            {
                GetDataFromChildNodes(myXPathNavigator, ref inputCategory, ref inputGroup, ref inputList);
                this.GetTemplateFromXML(myXPathNavigator, ref inputCategory, ref inputGroup, ref inputList);
            }
        }

        /// <summary>
        /// get the data contained in the current node.
        /// </summary>
        private void GetDataFromChildNodes(XPathNavigator myXPathNavigator, 
            ref MeasurementCategory inputCategory,
            ref MeasurementGroup inputGroup,
            ref MeasurementList inputList)
        {
            // Only elements with children are considered, so an element written with no content is
            // ignored.
            if (myXPathNavigator.HasChildren)
            {
                // Child values are read by position with MoveToNext, not by element name, so a
                // missing or reordered child shifts every later value. A new CellMeasurementConfig
                // replaces any existing config, and categories read afterwards attach to the new
                // one.
                if (myXPathNavigator.Name.Equals("CellMeasurementConfig"))
                {
                    //Parsing "CellMeasurementConfig" node.
                    config = new CellMeasurementConfig();
                    myXPathNavigator.MoveToFirstChild();
                    config.PrimaryMask = myXPathNavigator.Value;
                    myXPathNavigator.MoveToNext();
                    // The comparison ignores case: any spelling of true sets the flag, and
                    // everything else, including an empty value, clears it.
                    config.IsReadOnly = ("true".Equals(myXPathNavigator.Value, StringComparison.CurrentCultureIgnoreCase) ? true : false);
                    myXPathNavigator.MoveToNext();
                    config.IsFieldMeasurement = ("true".Equals(myXPathNavigator.Value, StringComparison.CurrentCultureIgnoreCase) ? true : false);
                    // Each branch ends with MoveToParent so the shared navigator is back on this
                    // element, and GetTemplateFromXML continues its walk from there.
                    myXPathNavigator.MoveToParent();
                }
                else if (myXPathNavigator.Name.Equals("MeasurementCategory"))
                {
                    //Parsing "MeasurementCategory" node.
                    myXPathNavigator.MoveToFirstChild();
                    MeasurementCategory tmpCategory = new MeasurementCategory();
                    tmpCategory.CategoryName = myXPathNavigator.Value;
                    myXPathNavigator.MoveToNext();
                    tmpCategory.Mask1Name = myXPathNavigator.Value;
                    myXPathNavigator.MoveToNext();
                    tmpCategory.Mask2Name = myXPathNavigator.Value;
                    // Without a config there is nowhere to attach the category. inputCategory then
                    // becomes null, so the groups, lists and measurements below it are discarded
                    // as well.
                    if (config != null)
                    {
                        config.Add(tmpCategory);
                        inputCategory = tmpCategory;
                    }
                    else
                    {
                        inputCategory = null;
                    }
                    myXPathNavigator.MoveToParent();
                }
                else if (myXPathNavigator.Name.Equals("MeasurementGroup"))
                {
                    //Parsing "MeasurementGroup" node.
                    myXPathNavigator.MoveToFirstChild();
                    //Assign the proper group as the input group.
                    string group = myXPathNavigator.Value;
                    // No group is created here; the matching existing group of the current
                    // category becomes the target. A Type other than the three names leaves
                    // inputGroup as it was.
                    if (inputCategory != null)
                    {
                        if (group.Equals("Default"))
                        {
                            inputGroup = inputCategory.DefaultGroup;
                        }
                        else if (group.Equals("Additional"))
                        {
                            inputGroup = inputCategory.AdditionalGroup;
                        }
                        else if (group.Equals("Robust"))
                        {
                            inputGroup = inputCategory.RobustGroup;
                        }
                    }
                    else
                    {
                        inputGroup = null;
                    }
                    myXPathNavigator.MoveToParent();
                }
                else if (myXPathNavigator.Name.Equals("MeasurementList"))
                {
                    //Parsint "MeasurementList" node.
                    myXPathNavigator.MoveToFirstChild();
                    // The new list is added to the current group and becomes the target for the
                    // single measurements that follow it.
                    MeasurementList tmpList = new MeasurementList();
                    tmpList.ListType = myXPathNavigator.Value;
                    if (inputGroup != null)
                    {
                        inputGroup.Add(tmpList);
                        inputList = tmpList;
                    }
                    else
                    {
                        inputList = null;
                    }
                    myXPathNavigator.MoveToParent();
                }
                else if (myXPathNavigator.Name.Equals("SingleMeasurement"))
                {
                    //Parsing "SingleMeasurement" node.
                    myXPathNavigator.MoveToFirstChild();
                    SingleMeasurement tmpMeasurement = new SingleMeasurement();
                    tmpMeasurement.Feature1 = myXPathNavigator.Value;
                    myXPathNavigator.MoveToNext();
                    tmpMeasurement.Feature2 = myXPathNavigator.Value;
                    // Operation and unit default to None, so a missing or partial Operation value
                    // still leaves defined values.
                    tmpMeasurement.OperationType = MeasurementOperationType.None;
                    tmpMeasurement.UnitType = MeasurementUnitType.None;
                    myXPathNavigator.MoveToNext();
                    // For example, "op:unit*3" passes op to ParseOperationType, then splits
                    // "unit*3" into unit for ParseUnitType and a degree of 3. "op:unit" leaves
                    // UnitDegree untouched, and "op:unit*0" or an unparsable degree gives 1.
                    string[] tmpStrings = myXPathNavigator.Value.Split(':');
                    if (tmpStrings.Length > 0)
                    {
                        tmpMeasurement.OperationType = SingleMeasurement.ParseOperationType(tmpStrings[0]);
                    }
                    if (tmpStrings.Length > 1)
                    {
                        // Load the value and the degree
                        string[] s = tmpStrings[1].Split('*');
                        tmpMeasurement.UnitType = SingleMeasurement.ParseUnitType(s[0]);

                        if (s.Length > 1)
                        {
                            int d = 0;
                            int.TryParse(s[1], out d);
                            tmpMeasurement.UnitDegree = (d == 0 ? 1 : d);
                        }
                    }
                    myXPathNavigator.MoveToNext();
                    tmpMeasurement.Name = myXPathNavigator.Value;
                    myXPathNavigator.MoveToNext();
                    string selected = myXPathNavigator.Value;
                    // This is an exact, case-sensitive match, unlike the config flags: only
                    // lowercase true selects the measurement.
                    tmpMeasurement.IsSelected = (selected.Equals("true") ? true : false);
                    // When there is no current list, the parsed measurement is dropped.
                    if (inputList != null)
                    {
                        inputList.Add(tmpMeasurement);
                    }
                    myXPathNavigator.MoveToParent();
                }
            }
        }
        #endregion

        #region IClone Implementation
        public object Clone()
        {
            // Only Config is set on the copy, through MeasurementConfig.Clone. config must be
            // non-null, and how deep the copy goes depends on that method.
            MeasurementTemplate clone = new MeasurementTemplate() {
                Config = this.config.Clone() as MeasurementConfig,
            };

            return clone;
        }
        #endregion
    }
}
