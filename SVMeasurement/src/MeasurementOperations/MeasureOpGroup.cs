/*
 * Holds a set of measurement operations keyed by their base operation's GUID, lets callers select
 * or deselect them all at once or by category, and builds wizard records for the selected ones.
 * Selection state lives on each MeasureOp, and the group only reads and writes it. When
 * serialized, the group writes only the IDs of selected operations and any non-blank custom names.
 * On deserialization it reloads the full operation list from MeasureOpManager and reapplies the
 * saved selections and names. The parent is set through UpdateParentProprogate, and
 * SelectedFeatures treats it as a wizard category.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ValbeVio.MainGUI;

using ValbeVio.SVMeasurement.WizardRecipes;

namespace ValbeVio.SVMeasurement.MeasurementOperations
{
    [Serializable]
    public class MeasureOpGroup : ICloneable
    {
        #region Parent and Serialization Variables
        /// <summary>
        /// Owner object; SelectedFeatures casts it to WizardMeasurementCategory, so it must be null
        /// or of that type whenever that property is read.
        /// </summary>
        protected object parent;
        public Object Parent
        {
            get { return parent; }
        }

        /// <summary>
        /// IDs of the operations selected at serialization time; OnSerializing fills this list, and
        /// OnDeserialized consumes it and then clears it.
        /// </summary>
        private List<Guid> serializedOpsIds;

        /// <summary>
        /// Parallel to serializedOpNames: index i in both lists pairs an operation ID with its
        /// custom name. OptionalField lets streams written without these fields still deserialize,
        /// leaving them null.
        /// </summary>
        [OptionalField]
        private List<Guid> serializedOpNameIds;

        [OptionalField]
        private List<string> serializedOpNames;
       #endregion
        #region Core Variables

        /// <summary>
        /// Not serialized; OnDeserialized rebuilds it. Each key is the operation's BaseOp.ID.
        /// </summary>
        [NonSerialized]
        private Dictionary<Guid, MeasureOp> measurements;

        /// <summary>
        /// Maps each MeasureOp instance to the WizardSingleMeasurement made for it, so
        /// SelectedFeatures hands back the same record objects on every call.
        /// </summary>
        Hashtable opToSingleWizardHash = new Hashtable();


        #endregion
        #region Constructors

        /// <summary>
        /// Leaves measurements null, so any member that enumerates it throws NullReferenceException
        /// until deserialization fills it.
        /// </summary>
        public MeasureOpGroup()
        {
        }

        public MeasureOpGroup(List<MeasureOp> measureOps)
        {
            measurements = new Dictionary<Guid, MeasureOp>(measureOps.Count);
            // When IDs repeat, the first op wins and later ones are dropped, e.g. A(id1), B(id1),
            // C(id2) gives {id1: A, id2: C}.
            foreach (var measureOp in measureOps)
            {
                if(!(measurements.Keys.Contains(measureOp.BaseOp.ID)))
                    measurements.Add(measureOp.BaseOp.ID, measureOp);
            }
        }

        /// <summary>
        /// Each op is cloned, the parent reference is shared, and the wizard cache starts empty, so
        /// new records are made for the cloned ops.
        /// </summary>
        public MeasureOpGroup(MeasureOpGroup original)
        {
            measurements = new Dictionary<Guid, MeasureOp>(original.measurements.Count);
            foreach (var pair in original.measurements.Values)
            {
                measurements.Add(pair.BaseOp.ID, pair.Clone() as MeasureOp);
            }
            parent = original.parent;
        }
        #endregion
        #region Measurement Manipulation Functions
          public void SelectAll()
          {
              SetSelection(true);
          }

          public void DeselectAll()
          {
              SetSelection(false);
          }

          public void SetSelection(bool isSelected)
          {
              foreach (MeasureOp measureOp in measurements.Values)
              {
                  measureOp.Selected = isSelected;
              }
          }
          /// <summary>
          /// Removes entries rather than deselecting them: an op whose name and group both match no
          /// kept record is dropped, which shrinks MeasurementCount and MeasurementList. An empty
          /// keep list empties the group.
          /// </summary>
          public void HideAllMeasurementsExcept(List<WizardSingleMeasurement> keep)
          {
              Dictionary<Guid, MeasureOp> newMeasurements = new Dictionary<Guid, MeasureOp>();
              foreach(KeyValuePair<Guid, MeasureOp> measureOpPair in measurements)
               {
                  foreach (WizardSingleMeasurement KeepMeasurement in keep)
                  {
                      if (measureOpPair.Value.BaseOp.Name ==  KeepMeasurement.Name && measureOpPair.Value.BaseOp.Group == KeepMeasurement.GroupName)
                      {
                          newMeasurements.Add(measureOpPair.Key, measureOpPair.Value);
                          // Stopping at the first match means an op is added only once even if
                          // keep holds duplicates, because a second Add with the same key would
                          // throw.
                          break;
                      }

                  }
               
               }
              measurements = newMeasurements;

          }

    public void SelectAllByCategory(string categoryName)
        {
            SetSelectionByCategory(categoryName, true);
        }

        public void DeselectAllByCategory(string categoryName)
        {
            SetSelectionByCategory(categoryName, false);
        }

        /// <summary>
        /// Exact, case-sensitive string comparison; an op whose Category is null throws here.
        /// </summary>
        public void SetSelectionByCategory(string categoryName, bool isSelected)
        {
            foreach (MeasureOp measureOp in measurements.Values)
            {
                if(measureOp.BaseOp.Category.Equals(categoryName))
                    measureOp.Selected = isSelected;
            }
        }
        /// <summary>
        /// Builds a new category → group → ops table on each call. For example, (Shape, Size,
        /// Area), (Shape, Size, Perimeter) and (Intensity, Mean, X) give two categories, and Shape
        /// holds one group with two ops.
        /// </summary>
        public Dictionary<string, Dictionary<string, List<MeasureOp>>> GetMeasurementTable()
        {
            var MeasurementTable = new Dictionary<string, Dictionary<string, List<MeasureOp>>>();

            foreach (MeasureOp measureOp in measurements.Values)
            {
                if (!MeasurementTable.ContainsKey(measureOp.BaseOp.Category))
                {
                    MeasurementTable.Add(measureOp.BaseOp.Category, 
                        new Dictionary<string, List<MeasureOp>>());
                }
                var groupTables = MeasurementTable[measureOp.BaseOp.Category];
                if(!groupTables.ContainsKey(measureOp.BaseOp.Group))
                {
                    groupTables.Add(measureOp.BaseOp.Group, new List<MeasureOp>());
                }
                var measureList = groupTables[measureOp.BaseOp.Group];
                measureList.Add(measureOp);
            }
            return MeasurementTable;
        }
        #endregion
        #region Feature Selection Information


        public int MeasurementCount 
        {
            get { return measurements.Count; }
        }

        /// <summary>
        /// Recounted by scanning every op on each read.
        /// </summary>
        public int SelectedMeasurementCount
        {
            get
            {
                int selectedCount = 0;
                foreach (MeasureOp measureOp in measurements.Values)
                {
                    if (measureOp.Selected)
                    {
                        selectedCount++;
                    }
                }
                return selectedCount;
            }
        }


    #endregion

        #region WizardList Records

        /// <summary>
        /// Creates a wizard record once per op and caches it, then on each call copies the op's
        /// Selected flag into the record and returns those selected. With a category parent,
        /// records created during this call get a fresh group and list chain up to it. Cached
        /// records keep the Parent from the call that created them.
        /// </summary>
        public List<WizardSingleMeasurement> SelectedFeatures
        {
            get
            {
                List<WizardSingleMeasurement> SelectedFeatureList = new List<WizardSingleMeasurement>();
                // Recreates the cache if it is null, so the lookups below never dereference null.
                if (opToSingleWizardHash == null)
                {
                    opToSingleWizardHash = new Hashtable();
                }

                WizardMeasurementCategory theParent = (WizardMeasurementCategory)parent;
                WizardMeasurementGroup parentGroup = null;
                WizardMeasurementList parentList = null;
                if (theParent != null)
                {
                    parentGroup = new WizardMeasurementGroup();
                    parentGroup.Parent = theParent;
                    parentList = new WizardMeasurementList(theParent.CategoryName);
                    parentList.Parent = parentGroup;
                }
                foreach (MeasureOp measureOp in measurements.Values)
                {
                    if (!opToSingleWizardHash.ContainsKey(measureOp))
                    {
                        WizardSingleMeasurement single =
                            new WizardSingleMeasurement(measureOp.BaseOp.Name);
                        single.Parent = parentList;
                        single.GroupName = measureOp.BaseOp.Group;
                        single.CategoryName = theParent != null ? theParent.CategoryName : measureOp.BaseOp.Category;
                        // The custom name is copied only when the record is created, so a later
                        // rename does not reach an already cached record.
                        single.GivenName = measureOp.CustomName;
                        opToSingleWizardHash.Add(measureOp, single);

                    }

                    WizardSingleMeasurement theSingle =
                        opToSingleWizardHash[measureOp] as WizardSingleMeasurement;
                    theSingle.IsSelected = measureOp.Selected;
                   
                    if (theSingle.IsSelected == true)
                    {
                        SelectedFeatureList.Add(theSingle);
                    }
                }
                return SelectedFeatureList;
            }
        }

    

        /// <summary>
        /// A new list on each call, wrapping the same cached record objects that SelectedFeatures
        /// returns.
        /// </summary>
        public WizardMeasurementList SelectedFeaturesList
        {
            get
            {
                WizardMeasurementList theList = new WizardMeasurementList();

                List<WizardSingleMeasurement> selected = SelectedFeatures;
                foreach (WizardSingleMeasurement single in selected)
                {
                  theList.Add(single);
                }
                return theList;
            }
        }


        #endregion
            /// <summary>
            /// A new array on each read, holding the same MeasureOp objects as the dictionary.
            /// </summary>
            public MeasureOp[] MeasurementList
        {
            get { 
                return measurements.Values.ToArray();
            }
        }

        #region Serialization
        /// <summary>
        /// Saves only the IDs of selected ops and their non-blank custom names; the op definitions
        /// themselves are not written.
        /// </summary>
        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            serializedOpsIds = new List<Guid>();
            serializedOpNameIds = new List<Guid>();
            serializedOpNames = new List<string>();
            foreach(var measureOp in measurements.Values) {
                if(measureOp.Selected)
                    serializedOpsIds.Add(measureOp.BaseOp.ID);
                if (!string.IsNullOrWhiteSpace(measureOp.CustomName))
                {
                    serializedOpNameIds.Add(measureOp.BaseOp.ID);
                    serializedOpNames.Add(measureOp.CustomName);
                }
            }
        }
              [OnDeserializing]
              void OnDeserializing(StreamingContext context) {

               }
        /// <summary>
        /// The dictionary is refilled from MeasureOpManager rather than from the stream, and saved
        /// state is then applied on top. Selected is only ever set to true here. Every saved ID
        /// must be in the rebuilt dictionary, otherwise the indexer throws KeyNotFoundException.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            List<MeasureOp> fullMeasList = MeasureOpManager.GetMeasurementList();
            measurements = new Dictionary<Guid, MeasureOp>(fullMeasList.Count);
            foreach (MeasureOp measureOp in fullMeasList)
            {
                if (!(measurements.Keys.Contains(measureOp.BaseOp.ID)))
                    measurements.Add(measureOp.BaseOp.ID, measureOp);
            }
            foreach(var guid in serializedOpsIds)
                measurements[guid].Selected = true;
            // The null check covers streams that lack the optional name fields.
            if(serializedOpNameIds!=null)
                for(int i=0;i<serializedOpNameIds.Count;i++)
                    measurements[serializedOpNameIds[i]].CustomName = serializedOpNames[i];
            // Drops the temporary lists once the live dictionary is restored.
            serializedOpsIds = null;
            serializedOpNameIds = null;
            serializedOpNames = null;
        }
        #endregion 

        #region ICloneable Members

        public Object Clone()
        {
            return new MeasureOpGroup(this);
        }

        #endregion

        /// <summary>
        /// Only replaces parent; records already cached by SelectedFeatures keep their earlier
        /// Parent.
        /// </summary>
        public void UpdateParentProprogate(Object theParent)
        {
            parent = theParent;
           
        }
    }
}
