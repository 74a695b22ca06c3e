/*
 * Holds the per-mask feature selection for a measurement. Each mask gets one category, built from
 * two XML-defined measurement groups plus the internal and external operation lists, and the
 * config also keeps a list of derived measurements. The aggregate counts and selected features are
 * recomputed from the categories on every read. Clone and CopyFrom deep-copy categories and
 * derived measurements, while Reconfigure updates existing categories in place by position.
 * Children hold a back-reference to this config, so UpdateParentProprogate or
 * UpdateParentForDerived must run whenever those lists are replaced.
 */
using System;
using System.IO;
using System.Xml.XPath;
using System.Xml;
using System.Collections.Generic;
using ValbeVio.SVMeasurement.MeasurementOperations;
using System.Linq;

namespace ValbeVio.SVMeasurement.WizardRecipes
{
    [Serializable]
    public class WizardMeasurementConfig : ICloneable
    {
        // feature selection configuration for a measurement containing multiple masks
        #region Data members

        protected string configName = String.Empty;

        protected List<WizardMeasurementCategory> categories = new List<WizardMeasurementCategory>();
        protected List<WizardDerivedMeasurement> derivedMeasurements = new List<WizardDerivedMeasurement>();
        protected WizardMeasurementRecipe parent;

        protected string primaryMaskName = String.Empty;
        /// <summary>
        /// The three primary-mask index and name fields start at -1 or empty and change only
        /// through their setters, Clone, Reconfigure and CopyFrom.
        /// </summary>
        protected int primaryMaskIndex = -1;
        protected int primaryMaskChannelIndex = -1;
        protected string primaryMaskChannelName = String.Empty;
        protected int minObjDimension = 2;
        protected bool doNotPartitionedSeg = false;
        protected bool isReadOnly = false;
        protected bool isFieldMeasurement = false;
        #endregion

        #region Properties

        public WizardMeasurementRecipe Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        public string ConfigName
        {
            get { return configName; }
            set { configName = value; }
        }

        public List<WizardMeasurementCategory> Categories
        {
            get { return categories; }
            set { categories = value; }
        }

        public List<WizardDerivedMeasurement> DerivedMeasurements
        {
            get { return derivedMeasurements; }
            set { derivedMeasurements = value; }
        }

        public string PrimaryMaskName
        {
            get { return primaryMaskName; }
            set { primaryMaskName = value; }
        }

        public int PrimaryMaskIndex
        {
            get { return primaryMaskIndex; }
            set { primaryMaskIndex = value; }
        }

        public int PrimaryMaskChannelIndex
        {
            get { return primaryMaskChannelIndex; }
            set { primaryMaskChannelIndex = value; }
        }

        public string PrimaryMaskChannelName
        {
            get { return primaryMaskChannelName; }
            set { primaryMaskChannelName = value; }
        }

        /// <summary>
        /// Summed across all categories on each read, so an empty category list gives 0.
        /// </summary>
        public int FeatureCount
        {
            get
            {
                int count = 0;
                for (int i = 0; i < categories.Count; i++)
                {
                    count += categories[i].FeatureCount;
                }
                return count;
            }
        }

        public int SelectedFeatureCount
        {
            get
            {
                int count = 0;
                for (int i = 0; i < categories.Count; i++)
                {
                    count += categories[i].SelectedFeatureCount;
                }
                return count;
            }
        }

        public int SelectedSupportedFeatureCount
        {
            get
            {
                int count = 0;
                for (int i = 0; i < categories.Count; i++)
                {
                    count += categories[i].SelectedSupportedFeatureCount;
                }
                return count;
            }
        }

        /// <summary>
        /// Builds a new list on every call, in category order, so adding to or removing from the
        /// result does not change any category's selection.
        /// </summary>
        public List<WizardSingleMeasurement> SelectedFeatures
        {
            get
            {
                List<WizardSingleMeasurement> selectedFeatures = new List<WizardSingleMeasurement>();

                foreach (WizardMeasurementCategory category in categories)
                {
                    selectedFeatures.AddRange(category.SelectedFeatures);
                }

                return selectedFeatures;
            }
        }

        public int MinObjDimension
        {
            get { return minObjDimension; }
            set { minObjDimension = value; }
        }

        public bool DoNotPartitionedSeg
        {
            get { return doNotPartitionedSeg; }
            set { doNotPartitionedSeg = value; }
        }

        public bool IsReadOnly
        {
            get { return isReadOnly; }
            set { isReadOnly = value; }
        }

        public bool IsFieldMeasurement
        {
            get { return isFieldMeasurement; }
            set { isFieldMeasurement = value; }
        }

        #endregion

        #region Constructors

        public WizardMeasurementConfig() { }
        /// <summary>
        /// Takes the recipe that will own this config, the masks (one category each) and the
        /// channels handed to every category.
        /// </summary>
        public WizardMeasurementConfig(WizardMeasurementRecipe theParent, MaskInfo[] maskInfo, ChannelInfo[] channelInfo)
        {
            // These two groups are parsed once here, and the same instances are passed to every
            // category. Either one is null if its resource fails to parse.
            WizardMeasurementGroup morphologyMeasurementGroup = LoadMeasurementGroupFromXMLString(Properties.Resources.WizarMorphologyMeasurementGroup);
            WizardMeasurementGroup intensityMeasurementGroup = LoadMeasurementGroupFromXMLString(Properties.Resources.WizarIntensityMeasurementGroup);

            MeasureOpGroup internalMeasurementGroup = new MeasureOpGroup(MeasureOpManager.GetMeasurementList());
            MeasureOpGroup externalMeasurementGroup = new MeasureOpGroup(MeasureOpManager.GetExternalMeasurementList());

            // One category per mask, in mask order: three masks give categories[0] to
            // categories[2].
            for (int i = 0; i < maskInfo.Length; i++)
            {
                WizardMeasurementCategory category = new WizardMeasurementCategory(maskInfo[i], channelInfo, morphologyMeasurementGroup, intensityMeasurementGroup,
                    internalMeasurementGroup, externalMeasurementGroup);
                categories.Add(category);
            }

            // Runs last so the categories just created get this config as their parent. The
            // derived list is still empty at this point.
            this.UpdateParentProprogate(theParent);
        }

        #endregion

        #region Public interfaces

        /// <summary>
        /// Always returns true once every category has been told to select all.
        /// </summary>
        public bool SelectAllFeatures()
        {
            for (int i = 0; i < categories.Count; i++)
            {
                categories[i].SelectAllFeatures();
            }

            return true;
        }

        public bool DeselectAllFeatures()
        {
            for (int i = 0; i < categories.Count; i++)
            {
                categories[i].DeselectAllFeatures();
            }

            return true;
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// The parent is not copied and nothing is relinked here, so the clone's parent stays null
        /// until UpdateParentProprogate is called on it.
        /// </summary>
        public Object Clone()
        {
            WizardMeasurementConfig theClone = new WizardMeasurementConfig();
            theClone.configName = configName;
            theClone.primaryMaskName = primaryMaskName;
            theClone.primaryMaskIndex = primaryMaskIndex;
            theClone.primaryMaskChannelIndex = primaryMaskChannelIndex;
            theClone.primaryMaskChannelName = primaryMaskChannelName;
            theClone.minObjDimension = minObjDimension;
            theClone.doNotPartitionedSeg = doNotPartitionedSeg;
            theClone.isReadOnly = isReadOnly;
            theClone.isFieldMeasurement = isFieldMeasurement;
            theClone.categories = new List<WizardMeasurementCategory>();
            for (int i = 0; i < categories.Count; i++)
            {
                theClone.categories.Add(categories[i].Clone() as WizardMeasurementCategory);
            }
            theClone.derivedMeasurements = new List<WizardDerivedMeasurement>();
            for (int i = 0; i < derivedMeasurements.Count; i++)
            {
                theClone.derivedMeasurements.Add(derivedMeasurements[i].Clone() as WizardDerivedMeasurement);
            }
            return theClone;
        }

        #endregion

        #region Reconfigure

        /// <summary>
        /// Update current configuration to be same as the other configuration.
        /// </summary>
        /// <param name="otherConfig"></param>
        public void Reconfigure(WizardMeasurementConfig otherConfig)
        {
            // Categories are paired by index and the loop stops at the shorter list. If this
            // config has 2 categories and the other has 3, only the first two are reconfigured,
            // and the category count never changes.
            for (int i = 0; i < otherConfig.Categories.Count; i++)
            {
                if (i >= categories.Count)
                {
                    break;
                }
                categories[i].Reconfigure(otherConfig.Categories[i]);
            }
            // Derived measurements are replaced with deep clones, and the re-parenting call after
            // the loop must follow this rebuild so the clones point to this config.
            derivedMeasurements = new List<WizardDerivedMeasurement>();
            for (int i = 0; i < otherConfig.derivedMeasurements.Count; i++)
            {
                derivedMeasurements.Add(otherConfig.DerivedMeasurements[i].Clone() as WizardDerivedMeasurement);
            }
            UpdateParentForDerived();
            configName = otherConfig.configName;
            primaryMaskIndex = otherConfig.primaryMaskIndex;
            primaryMaskChannelIndex = otherConfig.primaryMaskChannelIndex;
            // Names are cleared here while the indices are copied, unlike CopyFrom, which copies
            // both.
            primaryMaskName = "";
            primaryMaskChannelName = "";
            minObjDimension = otherConfig.MinObjDimension;
            doNotPartitionedSeg = otherConfig.DoNotPartitionedSeg;
            isReadOnly = otherConfig.IsReadOnly;
            isFieldMeasurement = otherConfig.IsFieldMeasurement;
        }

        public void UpdateParentProprogate(WizardMeasurementRecipe theParent)
        {
            parent = theParent;
            for (int i = 0; i < categories.Count; i++)
            {
                categories[i].UpdateParentProprogate(this);
            }
            UpdateParentForDerived();
        }

        public void UpdateParentForDerived()
        {
            for (int i = 0; i < derivedMeasurements.Count; i++)
            {
                derivedMeasurements[i].Parent = this;
            }
        }

        /// <summary>
        /// Removes the first entry equal to meas, and does nothing if it is absent or the list is
        /// empty.
        /// </summary>
        public void RemoveDerivedMeasurement(WizardDerivedMeasurement meas)
        {
            if (derivedMeasurements.Count <= 0)
            {
                return;
            }
            derivedMeasurements.Remove(meas);
        }

        /// <summary>
        /// Unlike Reconfigure, this replaces the category list wholesale with clones, so the
        /// category count follows the source config. This config keeps its own parent.
        /// </summary>
        public void CopyFrom(WizardMeasurementConfig config)
        {
            configName = config.configName;
            primaryMaskName = config.primaryMaskName;
            primaryMaskIndex = config.primaryMaskIndex;
            primaryMaskChannelIndex = config.primaryMaskChannelIndex;
            primaryMaskChannelName = config.primaryMaskChannelName;
            minObjDimension = config.minObjDimension;
            doNotPartitionedSeg = config.doNotPartitionedSeg;
            isReadOnly = config.isReadOnly;
            isFieldMeasurement = config.isFieldMeasurement;
            minObjDimension = config.minObjDimension;

            categories = new List<WizardMeasurementCategory>();
            for (int i = 0; i < config.Categories.Count; i++)
            {
                categories.Add(config.Categories[i].Clone() as WizardMeasurementCategory);
            }
            derivedMeasurements = new List<WizardDerivedMeasurement>();
            for (int i = 0; i < config.DerivedMeasurements.Count; i++)
            {
                derivedMeasurements.Add(config.DerivedMeasurements[i].Clone() as WizardDerivedMeasurement);
            }
            // Passes this config's existing parent so the newly cloned categories and derived
            // measurements all point back to this instance.
            UpdateParentProprogate(parent);
        }

        #endregion

        #region XML creation and parsing

        /// <summary>
        /// Returns null for null input or for any exception while parsing. Otherwise it returns the
        /// last WizardMeasurementGroup element found, or null if there is none.
        /// </summary>
        public static WizardMeasurementGroup LoadMeasurementGroupFromXMLString(string xmlString)
        {
            if (xmlString == null)
            {
                return null;
            }
            WizardMeasurementGroup inputGroup = null;

            try
            {
                XmlDocument doc = new XmlDocument();
                StringReader strReader = new StringReader(xmlString);
                // With no resolver, the document loads without fetching external resources such as
                // DTDs or entities.
                doc.XmlResolver = null;

                doc.Load(strReader);
                XPathNavigator nvg = doc.CreateNavigator();

                WizardMeasurementList inputList = null;

                GetMeasurementGroupFromXML(nvg, ref inputGroup, ref inputList);

            }
            catch
            {
                return null;
            }
            return inputGroup;
        }

        /// <summary>
        /// Walks the tree depth first, processing the children and following siblings of the node
        /// the navigator is on, but not that node itself. A nested call on a sibling already visits
        /// every sibling after it and leaves the navigator on the last one, so the outer loop then
        /// stops and each node is processed once.
        /// </summary>
        public static void GetMeasurementGroupFromXML(XPathNavigator myXPathNavigator, ref WizardMeasurementGroup inputGroup, ref WizardMeasurementList inputList)
        {

            //iterates through the child
            if (myXPathNavigator.HasChildren == true)
            {
                // The first child is processed and descended into here, and MoveToParent
                // afterwards returns the navigator to the entry node before siblings are scanned.
                myXPathNavigator.MoveToFirstChild();
                GetDataFromChildNodes(myXPathNavigator, ref inputGroup, ref inputList);
                GetMeasurementGroupFromXML(myXPathNavigator, ref inputGroup, ref inputList);
                myXPathNavigator.MoveToParent();
            }
            //iterates through the siblings
            while (myXPathNavigator.MoveToNext() == true)
            {
                GetDataFromChildNodes(myXPathNavigator, ref inputGroup, ref inputList);
                GetMeasurementGroupFromXML(myXPathNavigator, ref inputGroup, ref inputList);
            }
        }

        /// <summary>
        /// Dispatches on the element name. Each branch steps into the element's children and moves
        /// back to the parent, so the navigator ends on the element it started on and the caller's
        /// walk is not disturbed.
        /// </summary>
        private static void GetDataFromChildNodes(XPathNavigator myXPathNavigator, ref WizardMeasurementGroup inputGroup, ref WizardMeasurementList inputList)
        {
            if (myXPathNavigator.Name.Equals("WizardMeasurementGroup"))
            {
                myXPathNavigator.MoveToFirstChild();
                // Each group element replaces any previously read group, so only the last one
                // reaches the caller.
                inputGroup = new WizardMeasurementGroup();
                
                inputGroup.GroupType = myXPathNavigator.Value;
                myXPathNavigator.MoveToParent();
            }
            else if (myXPathNavigator.Name.Equals("WizardMeasurementList"))
            {
                myXPathNavigator.MoveToFirstChild();
                WizardMeasurementList newList = new WizardMeasurementList();
                newList.ListType = myXPathNavigator.Value;
                // A list is attached only when a group has already been read. Otherwise inputList
                // becomes null and the measurements that follow are dropped.
                if (inputGroup != null)
                {
                    inputGroup.Add(newList);
                    inputList = newList;
                }
                else
                {
                    inputList = null;
                }

                myXPathNavigator.MoveToParent();
            }
            else if (myXPathNavigator.Name.Equals("WizardSingleMeasurement"))
            {
                // Child values are read in a fixed order: feature, name, given name, unit type,
                // unit degree, unit name and selected flag. If an element has fewer children,
                // MoveToNext fails and leaves the navigator in place, so the last value read is
                // reused for the remaining fields.
                myXPathNavigator.MoveToFirstChild();
                WizardSingleMeasurement newMeas = new WizardSingleMeasurement();
                newMeas.Feature = myXPathNavigator.Value;
                myXPathNavigator.MoveToNext();
                string theName = myXPathNavigator.Value;
                // A trailing "#" marks a support-only measurement, and the text before the first
                // "#" is kept: "Area#" becomes "Area".
                if (theName.EndsWith("#"))
                {
                    newMeas.IsSupportOnly = true;
                    theName = theName.Split('#')[0];
                }

                newMeas.Name = theName;
                myXPathNavigator.MoveToNext();
                newMeas.GivenName = myXPathNavigator.Value;
                myXPathNavigator.MoveToNext();
                newMeas.UnitType = WizardSingleMeasurement.ParseUnitType(myXPathNavigator.Value);
                myXPathNavigator.MoveToNext();
                newMeas.UnitDegree = WizardSingleMeasurement.ParseUnitDegree(myXPathNavigator.Value);
                myXPathNavigator.MoveToNext();
                newMeas.UnitName = myXPathNavigator.Value;
                myXPathNavigator.MoveToNext();
                string isSelectedStr = myXPathNavigator.Value;
                // Only the exact lowercase text "true" selects the measurement, so "True" or "1"
                // both give false.
                newMeas.IsSelected = isSelectedStr.Equals("true") ? true : false;
                // Measurements seen while no list is current are discarded.
                if (inputList != null)
                {
                    inputList.Add(newMeas);
                }

                myXPathNavigator.MoveToParent();
            }
        }

        #endregion
    }
}
