/*
 * Holds a serializable, cloneable list of SingleMeasurement entries tagged with a list type
 * string, backed by an untyped ArrayList that may be null. The Features property copies into and
 * out of plain arrays, so the internal ArrayList is never handed out, though the entries
 * themselves are shared. Add and both AddRange overloads create the list if it is null. Selection
 * state lives on each entry: SelectAFeature and CheckAFeature change only the first entry whose
 * Name matches, while the counters and getters read those flags, some also dropping entries whose
 * Feature1 SVCellFeatureMgr reports as NotSupported. Clone copies every entry through its own
 * Clone.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using DravoNia.Measurement.FeatureCalculation ;
using DravoNia.Utility ;

using Wintellect.PowerCollections ;

namespace ValbeVio.SVMeasurement.Recipes
{
    [Serializable]
    public class MeasurementList:System.ICloneable
    {
        // - The type of the features, e.g. nucleus feature, cell feature
        // - This is for TagsSelection object to determine which feature group to display
        private string listType=String.Empty;

        public String ListType
        {
            get 
            {
                return listType; 
            }
            set 
            {
                listType = value; 
            }
        }
        /// <summary>
        /// Holds the SingleMeasurement entries in insertion order; it becomes null when Features is
        /// set to null, which Count and the selection counters treat as an empty list.
        /// </summary>
        private ArrayList features = new ArrayList() ;

        /// <summary>
        /// The getter builds a fresh typed array with ToArray on each call, so changing the array
        /// does not change the list, but changing an entry does; assigning null leaves the list
        /// null rather than empty, so the getter then returns null too.
        /// </summary>
        public SingleMeasurement[] Features
        {
            get
            {
                if ( features == null )
                    return null ;
                else
                    return features.ToArray( typeof( SingleMeasurement ) ) as SingleMeasurement[] ;
            }

            set
            {
                if ( value == null )
                {
                    features = null ;
                }
                else
                {
                    SingleMeasurement[] ar = (SingleMeasurement[])value ;
                    // create a new one, don't use the reference from ar
                    features = new ArrayList( ar ) ;
                }
            }
        }
        // # of features in the list
        public Int32 Count
        {
            get
            {
                if ( features == null )
                {
                    return 0 ;
                }
                return features.Count ;
            }
        }

        /// <summary>
        /// Counts entries whose IsSelected flag is true; for example, four entries with two
        /// selected give 2.
        /// </summary>
        public Int32 SelectedFeatureCount
        {
            get
            {
                if ( features == null )
                {
                    return 0 ;
                }
                
                Int32 count = 0 ;
                foreach ( SingleMeasurement feat in features )
                {
                    if ( feat.IsSelected )
                        ++count ;
                }

                return count ;
            }
        }
        // # of features with one of the supported types...
        public Int32 SelectedSupportedFeatureCount
        {
            // Applies the same filter as GetSelectedFeatures: an entry counts only if it is
            // selected and SVCellFeatureMgr.GetFeatureType of its Feature1 is not NotSupported, so
            // this can be lower than SelectedFeatureCount.
            get
            {
                if ( features == null )
                {
                    return 0 ;
                }
                
                Int32 count = 0 ;
                foreach ( SingleMeasurement feat in features )
                {
                    if ( feat.IsSelected && SVCellFeatureMgr.GetFeatureType( feat.Feature1 ) != OfcMeasure.NotSupported )
                        ++count ;
                }

                return count ;
            }
        }

        public MeasurementList()
        {

        }
        public MeasurementList( string type )
        {
            // - constructor with specifiec type
            this.listType = type;
        }

        public bool IsSelected( string name )
        {
            // The first entry with a matching Name gives its IsSelected flag.
            foreach ( SingleMeasurement feat in features )
            {
                if ( feat.Name == name )
                {
                    return feat.IsSelected;
                }
            }

            // No entry with that Name gives false, the same result as a found but deselected
            // entry, so callers cannot tell the two cases apart from this result.
            return false;
        }
        /// <summary>
        /// A null entry is refused with false; names are not checked for duplicates, so a second
        /// entry with an existing Name is stored but name lookups only ever reach the first one.
        /// </summary>
        public bool Add(SingleMeasurement feat)
        {
            if ( feat == null )
            {
                return false ;
            }

            if ( features == null )
                features = new ArrayList();

            features.Add( feat );

            return true ;	
        }

        /// <summary>
        /// Appends the items in enumeration order after the existing entries; unlike Add, each item
        /// is not checked for null before it is stored.
        /// </summary>
        public void AddRange(IEnumerable<SingleMeasurement> measures)
        {
            if (measures == null)
            {
                return;
            }
            if (features == null)
                features = new ArrayList();

            foreach(SingleMeasurement meas in measures)
            {
                features.Add(meas);
            }
        }

        /// <summary>
        /// Wraps each string in a new SingleMeasurement built from it, so every added entry starts
        /// with whatever defaults that constructor gives.
        /// </summary>
        public void AddRange(IEnumerable<String> measures)
        {
            if (measures == null)
            {
                return;
            }
            if (features == null)
                features = new ArrayList();

            foreach (String measure in measures)
            {
                features.Add(new SingleMeasurement(measure));
            }
        }

        // Change the selection status for a feature
        public bool SelectAFeature(string featName, bool selection)
        {
            if ( featName == null )
            {
                return false ;
            }

            // ok stays false when no Name equals featName, letting the caller tell a missing
            // feature from an updated one.
            bool ok = false ;

            int count = features.Count ;
            for ( int i = 0 ; i < count ; ++i )
            {
                SingleMeasurement feat = features[i] as SingleMeasurement ;
                if ( feat.Name.Equals( featName ) )
                {
                    feat.IsSelected = selection ;
                    ok = true ;
                    break ; // no need to go forward
                }
            }

            return ok ;	
        }

        // Change the selection status for a feature by channel.
        /// <summary>
        /// Check each single measure in the measList.
        /// </summary>
        public bool CheckAFeature(string featName, string channelImageName, bool selection)
        {
            if ( featName == null )
            {
                return false ;
            }

            bool ok = false ;

            int count = features.Count ;
            for ( int i = 0 ; i < count ; ++i )
            {
                SingleMeasurement feat = features[i] as SingleMeasurement;
                if ( feat.Name.Equals( featName ) )
                {
                    feat.CheckAFeature(channelImageName, selection);
                    ok = true ;
                    break ; // no need to go forward
                }
            }

            return ok ;	
        }


        // Select all features
        public bool SelectAllFeatures()
        {
            // Returns true for a null or empty list as well, so the result is always true; null
            // entries are skipped.
            if ( features == null || features.Count == 0 )
            {
                return true ;
            }

            foreach ( SingleMeasurement feat in features )
            {
                if ( feat == null )
                {
                    continue ;
                }

                feat.IsSelected = true ;
            }

            return true ;

        }
        // Deselect all features
        public bool DeselectAllFeatures()
        {
            // Mirrors SelectAllFeatures with false, and likewise always returns true.
            if ( features == null || features.Count == 0 )
            {
                return true ;
            }

            foreach ( SingleMeasurement feat in features )
            {
                if ( feat == null )
                {
                    continue ;
                }

                feat.IsSelected = false ;
            }

            return true ;

        }

        /// <summary>
        /// Adds matches to the caller's list without clearing it, so existing items are kept. It
        /// returns false only when that list is null; null, deselected and NotSupported entries are
        /// skipped.
        /// </summary>
        public bool GetSelectedFeatures(List<SingleMeasurement> selectedFeatures)
        {
            if (selectedFeatures == null)
            {
                return false;
            }

            if (features == null || features.Count == 0)
            {
                return true;
            }

            foreach (SingleMeasurement feat in features)
            {
                if (feat == null || !feat.IsSelected)
                {
                    continue;
                }

                if (SVCellFeatureMgr.GetFeatureType(feat.Feature1) == OfcMeasure.NotSupported)
                {
                    continue;
                }

                selectedFeatures.Add(feat);
            }

            return true;
        }

        /// <summary>
        /// Get set of feature names that are selected.
        /// </summary>
        /// <returns>The set.</returns>
        public Set<string> GetSelectedNames()
        {
            // A null list gives an empty set rather than null. Because it is a set keyed on
            // Feature1, two selected entries sharing the same Feature1 yield one name.
            Set<string> names = new Set<string>();
            if (features == null)
            {
                return names;
            }

            foreach (SingleMeasurement feat in features)
            {
                if (feat == null || !feat.IsSelected)
                {
                    continue;
                }

                names.Add(feat.Feature1);
            }

            return names;
        }

        /// <summary>
        /// Get set of feature names that are selected.
        /// </summary>
        /// <returns>The set.</returns>
        public Set<string> GetSelectedFullNames()
        {
            // Collects the full Name instead of Feature1, so entries that share a Feature1 but
            // differ in Name stay separate here, while GetSelectedNames merges them.
            Set<string> names = new Set<string>();
            if (features == null)
            {
                return names;
            }

            foreach (SingleMeasurement feat in features)
            {
                if (feat == null || !feat.IsSelected)
                {
                    continue;
                }

                names.Add(feat.Name);
            }

            return names;
        }

        #region ICloneable Members
        /// <summary>
        /// We call the featureInfo clone methoe=d to set up the new featureinfo.
        /// </summary>
        public Object Clone()
        {
            // Each entry is copied with its own Clone, and the Features setter then copies the
            // array into a new ArrayList, so the clone shares neither the list nor its entries
            // with this instance.
            MeasurementList clone = new MeasurementList();
            clone.ListType = this.listType;
            SingleMeasurement[] measures = new SingleMeasurement[features.Count];
            int i = 0;
            foreach (SingleMeasurement meas in features)
            {
                measures[i] = meas.Clone() as SingleMeasurement;
                i++;
            }
            clone.Features = measures;
            return clone;            
        }
        #endregion
    }
}
