/*
 * Holds a tracking measurement template as a three-level tree: an ArrayList of MeasurementGroup
 * items, each with MeasurementLists whose Features are SingleMeasurement items. The query methods
 * walk that tree to yield measurements or to collect selected names, either across all groups or
 * only for groups whose GroupType matches a name. Loading parses XML into a navigator and walks it
 * recursively, creating groups, lists and measurements in document order while ref parameters
 * carry the current group and list. Saving writes the same element layout, and the loader's
 * positional reads depend on that element order. Cloning copies each group through its own Clone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Wintellect.PowerCollections;
using System.Xml.XPath;
using System.Xml;
using System.IO;
using DravoNia.Modeling;

namespace ValbeVio.SVMeasurement.Recipes
{
    /// <summary>
    /// Summary description for TrackingMeasurementsTemplate.
    /// </summary>
    [Serializable]
    [Model(Name = "Tracking Measurement Template")]
    public class TrackingMeasurementTemplate : ModelBase, ICloneable
    {
        #region Data Members

        /// <summary>
        /// Top-level MeasurementGroup items. Loading appends to this list without clearing it, so a
        /// second load adds to the groups already present.
        /// </summary>
        protected ArrayList groups = new ArrayList(5);

        /// <summary>
        /// Starts as true and is overwritten only when a loaded document has a TrackingMeasurements
        /// element; saving writes it back.
        /// </summary>
        protected bool isReadOnly = true;

        #endregion

        #region Properties

        /// <summary>
        /// Setting this replaces the whole tree; Clone uses it to hand the copied groups to the new
        /// template.
        /// </summary>
        public ArrayList Groups
        {
            get
            {
                return groups;
            }
            set
            {
                groups = value;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return isReadOnly;
            }
            set
            {
                isReadOnly = value;
            }
        }

        #endregion
        #region Constructors

        public TrackingMeasurementTemplate()
        {

        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Lazily yields measurements in group, then list, then feature order. Because groups is an
        /// ArrayList, changing it while the sequence is still being enumerated makes its enumerator
        /// throw.
        /// </summary>
        public IEnumerable<SingleMeasurement> GetMeasures()
        {
            foreach (MeasurementGroup group in groups)
            {
                foreach (MeasurementList list in group.MeasurementLists)
                {
                    foreach (SingleMeasurement measurement in list.Features)
                    {
                        yield return measurement;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true as soon as any group reports the name selected; with no groups it returns
        /// false.
        /// </summary>
        public bool IsSelected(string name)
        {
            foreach (MeasurementGroup group in groups)
            {
                if (group.IsSelected(name)) return true;
            }
            return false;
        }

        /// <summary>
        /// Unions the selected names of all groups, so a name selected in several groups appears
        /// once; with no groups the set is empty.
        /// </summary>
        public ISet<string> GetSelectedNames()
        {
            HashSet<string> temp = new HashSet<string>();

            foreach (MeasurementGroup group in groups)
            {
                temp.UnionWith(group.GetSelectedNames());
            }

            return temp;
        }

        /// <summary>
        /// Returns the selected names of only the first group whose GroupType equals groupName and
        /// stops at that match; if no group matches, the empty set is returned.
        /// </summary>
        public Set<string> GetSelectedNames(string groupName)
        {
            Set<string> temp = new Set<string>();

            foreach (MeasurementGroup group in this.groups)
            {
                if (group.GroupType.Equals(groupName))
                {
                    temp = group.GetSelectedNames();
                    break;
                }
            }

            return temp;
        }

        /// <summary>
        /// Uses the same first-match lookup as GetSelectedNames(groupName), but asks the group for
        /// full names.
        /// </summary>
        public Set<string> GetSelectedFullNames(string groupName)
        {
            Set<string> temp = new Set<string>();

            foreach (MeasurementGroup group in this.groups)
            {
                if (group.GroupType.Equals(groupName))
                {
                    temp = group.GetSelectedFullNames();
                    break;
                }
            }

            return temp;
        }

        /// <summary>
        /// Unlike the one-argument overload, this checks every group whose GroupType matches and,
        /// within it, every list whose ListType appears in lists, unioning their selected names. A
        /// list type repeated in lists only adds the same names again, which the set absorbs, and
        /// an empty lists array gives an empty set.
        /// </summary>
        public Set<string> GetSelectedNames(string groupName, string[] lists)
        {
            Set<string> temp = new Set<string>();

            foreach (MeasurementGroup group in this.groups)
            {
                if (group.GroupType.Equals(groupName))
                {
                    foreach (MeasurementList ml in group.MeasurementLists)
                    {
                        for (int i = 0; i < lists.Length; ++i)
                        {
                            if (ml.ListType.Equals(lists[i]))
                                temp.UnionWith(ml.GetSelectedNames());
                        }
                    }
                }
            }

            return temp;
        }

        /// <summary>
        /// Full-name version of the filtered lookup above. Because lists is params, callers may
        /// pass list types inline, and passing none yields an empty set.
        /// </summary>
        public Set<string> GetSelectedFullNames(string groupName, params string[] lists)
        {
            Set<string> temp = new Set<string>();

            foreach (MeasurementGroup group in this.groups)
            {
                if (group.GroupType.Equals(groupName))
                {
                    foreach (MeasurementList ml in group.MeasurementLists)
                    {
                        for (int i = 0; i < lists.Length; ++i)
                        {
                            if (ml.ListType.Equals(lists[i]))
                                temp.UnionWith(ml.GetSelectedFullNames());
                        }
                    }
                }
            }

            return temp;
        }

        /// <summary>
        /// Scatters data into a new array of length count, where mapping[i] is the target index for
        /// data[i] and -1 drops that element. Example: data {10, 20, 30}, count 3 and mapping {2,
        /// -1, 0} give {30, 0, 10}. Targets that no element maps to stay 0, and a later duplicate
        /// target overwrites an earlier one. mapping must be no longer than data and its targets
        /// must be below count, or indexing throws.
        /// </summary>
        public static double[] GetSubset(double[] data, int count, int[] mapping)
        {
            // A null mapping means no reordering, and the input array itself is returned rather
            // than a new one.
            if (mapping == null)
                return data;

            double[] sub = new double[count];
            for (int i=0;i<mapping.Length;++i)
            {
                if (mapping[i]!=-1)
                    sub[mapping[i]] = data[i];
            }
            return sub;
        }

        /// <summary>
        /// Returns false for a null path or if reading or walking throws; groups added before a
        /// failure in the walk stay in groups. On success the parsed groups are appended to the
        /// existing ones.
        /// </summary>
        public bool LoadTemplateFromXMLFile(string xmlPath)
        {
            if (xmlPath == null)
                return false;

            XmlDocument xmlDoc;
            XmlTextReader xmlTextReader;

            try
            {
                xmlDoc = new XmlDocument();
                using (xmlTextReader = new XmlTextReader(xmlPath))
                {
                    // With both resolvers set to null, DTDs and other external references named in
                    // the file are not fetched during the load.
                    xmlDoc.XmlResolver = null;
                    xmlTextReader.XmlResolver = null;

                    xmlDoc.Load(xmlTextReader);
                }
                XPathNavigator myXPathNavigator = xmlDoc.CreateNavigator();
                // The walk starts with no current group or list; MeasurementGroup and
                // MeasurementList elements set them as they are met.
                MeasurementGroup group = null;
                MeasurementList list = null;

                this.GetTemplateFromXML(myXPathNavigator, ref group, ref list);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// String counterpart of LoadTemplateFromXMLFile, with the same null, failure and append
        /// behaviour.
        /// </summary>
        public bool LoadTemplateFromXMLString(string xmlString)
        {
            if (xmlString == null)
                return false;

            XmlDocument xmlDoc;
            StringReader sr;

            try
            {
                xmlDoc = new XmlDocument();
                sr = new StringReader(xmlString);

                xmlDoc.XmlResolver = null;

                xmlDoc.Load(sr);
                XPathNavigator myXPathNavigator = xmlDoc.CreateNavigator();
                MeasurementGroup group = null;
                MeasurementList list = null;

                this.GetTemplateFromXML(myXPathNavigator, ref group, ref list);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes NewDataSet/TrackingMeasurements with the IsReadOnly flag first, then one
        /// MeasurementGroup element per group. Write errors propagate instead of producing false,
        /// so whenever this returns, it returns true.
        /// </summary>
        public bool SaveTemplateAsXML(string xmlPath)
        {
            XmlWriterSettings writerSettings = new XmlWriterSettings();
            writerSettings.Indent = true;
            writerSettings.IndentChars = "   ";

            using (XmlWriter writer = XmlWriter.Create(xmlPath, writerSettings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("NewDataSet");

                writer.WriteStartElement("TrackingMeasurements");
                // IsReadOnly must stay the first child of TrackingMeasurements, because the loader
                // reads the first child's value as the flag.
                writer.WriteElementString("IsReadOnly", isReadOnly ? "true" : "false");

                foreach (MeasurementGroup mg in groups)
                {
                    this.SaveMeasurementGroupAsXML(writer, mg);
                }

                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            return true;
        }

        private bool SaveMeasurementGroupAsXML(XmlWriter writer, MeasurementGroup group)
        {
            writer.WriteStartElement("MeasurementGroup");

            // Type is written before the lists because the loader takes the group type from the
            // first child of MeasurementGroup.
            writer.WriteElementString("Type", group.GroupType.ToString());

            foreach (MeasurementList ml in group.MeasurementLists)
            {
                this.SaveMeasurementListAsXML(writer, ml);
            }

            writer.WriteEndElement();

            return true;
        }

        private bool SaveMeasurementListAsXML(XmlWriter writer, MeasurementList list)
        {
            writer.WriteStartElement("MeasurementList");

            // As with groups, the loader reads the list type from the first child, so Type must
            // come before the measurements.
            writer.WriteElementString("Type", list.ListType);

            foreach (SingleMeasurement sm in list.Features)
            {
                SaveSingleMeasurementAsXML(writer, sm);
            }

            writer.WriteEndElement();

            return true;
        }

        /// <summary>
        /// Writes five children in a fixed order (Feature1, Feature2, Operation, Name, IsSelected)
        /// that the loader reads by position, so reordering or inserting elements here breaks
        /// loading. Operation holds the operation and the unit joined by a colon.
        /// </summary>
        private bool SaveSingleMeasurementAsXML(XmlWriter writer, SingleMeasurement measurement)
        {
            writer.WriteStartElement("SingleMeasurement");

            writer.WriteElementString("Feature1", measurement.Feature1.ToString());
            writer.WriteElementString("Feature2", measurement.Feature2.ToString());
            writer.WriteElementString("Operation", measurement.OperationType.ToString()+":"+measurement.UnitType.ToString());
            writer.WriteElementString("Name", measurement.Name);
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
        /// Depth-first walk that shares one navigator. For a node with children, it handles the
        /// first child, recurses into it and then returns to the parent; it then steps through the
        /// node's following siblings, handling and recursing into each. A recursive call leaves the
        /// navigator on the last sibling of its level, so the caller's MoveToNext loop ends there
        /// and each node is handled once.
        /// </summary>
        public void GetTemplateFromXML(XPathNavigator myXPathNavigator, ref MeasurementGroup inputGroup, ref MeasurementList inputList)
        {
            if (myXPathNavigator.HasChildren)
            {
                myXPathNavigator.MoveToFirstChild();
                GetDataFromChildNodes(myXPathNavigator, ref inputGroup, ref inputList);
                this.GetTemplateFromXML(myXPathNavigator, ref inputGroup, ref inputList);
                myXPathNavigator.MoveToParent();
            }
            while (myXPathNavigator.MoveToNext())
            {
                GetDataFromChildNodes(myXPathNavigator, ref inputGroup, ref inputList);
                this.GetTemplateFromXML(myXPathNavigator, ref inputGroup, ref inputList);
            }
        }

        /// <summary>
        /// Acts only on nodes with children that carry one of the four known names; others, such as
        /// Type and text nodes, pass through. Each branch steps into the children to read values
        /// and moves back to the element before returning, so the outer walk keeps its position.
        /// </summary>
        private void GetDataFromChildNodes(XPathNavigator myXPathNavigator, ref MeasurementGroup inputGroup, ref MeasurementList inputList)
        {
            MeasurementGroup group;
            MeasurementList list;

            if (myXPathNavigator.HasChildren)
            {
                if (myXPathNavigator.Name.Equals("TrackingMeasurements"))
                {
                    myXPathNavigator.MoveToFirstChild();
                    // Check for '"true"', because case folding does not work right for Turkish 'I'
                    this.isReadOnly = string.Equals("true", myXPathNavigator.Value, StringComparison.CurrentCultureIgnoreCase);
                    myXPathNavigator.MoveToParent();
                }
                else if (myXPathNavigator.Name.Equals("MeasurementGroup"))
                {
                    // The group type is the value of the first child, which the saver writes as
                    // Type.
                    myXPathNavigator.MoveToFirstChild();
                    string temp = myXPathNavigator.Value;
                    group = new MeasurementGroup(temp);
                    // From here on, inputGroup names the new group, so following MeasurementList
                    // elements attach to it until the next group.
                    inputGroup = null;
                    if (groups != null && group != null)
                    {
                        groups.Add(group);
                        inputGroup = group;
                    }
                    myXPathNavigator.MoveToParent();
                }
                else if (myXPathNavigator.Name.Equals("MeasurementList"))
                {
                    myXPathNavigator.MoveToFirstChild();
                    list = new MeasurementList();
                    list.ListType = myXPathNavigator.Value;
                    // A list met before any group is not kept, and inputList becomes null, so that
                    // list's measurements are dropped too.
                    inputList = null;
                    if (inputGroup != null && list != null)
                    {
                        inputGroup.Add(list);
                        inputList = list;
                    }
                    myXPathNavigator.MoveToParent();
                }
                else if (myXPathNavigator.Name.Equals("SingleMeasurement"))
                {
                    myXPathNavigator.MoveToFirstChild();
                    SingleMeasurement sm = new SingleMeasurement();
                    // Children are read by position, in the order SaveSingleMeasurementAsXML
                    // writes them.
                    sm.Feature1 = myXPathNavigator.Value;
                    myXPathNavigator.MoveToNext();
                    sm.Feature2 = myXPathNavigator.Value;
                    myXPathNavigator.MoveToNext();
                    // The navigator now sits on Operation, whose text is not read; both types are
                    // set to None, and the next step moves on to Name.
                    sm.OperationType = MeasurementOperationType.None;
                    sm.UnitType = MeasurementUnitType.None;
                    myXPathNavigator.MoveToNext();
                    sm.Name = myXPathNavigator.Value;
                    myXPathNavigator.MoveToNext();
                    string myValue = myXPathNavigator.Value;
                    // Only the exact lower-case text true selects the measurement; any other
                    // value, including True, leaves it unselected.
                    sm.IsSelected = myValue.Equals("true") ? true : false;
                    if (inputList != null)
                        inputList.Add(sm);
                    myXPathNavigator.MoveToParent();
                }
            }
        }
        #region ICloneable Members

        object ICloneable.Clone()
        {
            return this.Clone();
        }

        /// <summary>
        /// Builds a new template whose groups list holds a Clone of each non-null group, so null
        /// entries in the source are dropped.
        /// </summary>
        public TrackingMeasurementTemplate Clone()
        {
            TrackingMeasurementTemplate template = new TrackingMeasurementTemplate();

            ArrayList groups = new ArrayList(this.groups.Count);
            foreach (MeasurementGroup group in this.groups)
            {
                if (group != null)
                {
                    groups.Add(group.Clone());
                }
            }

            template.Groups = groups;

            return template;
        }

        #endregion

        #endregion
    }
}
