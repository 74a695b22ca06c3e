/*
 * A serializable rule that holds a category ("None" by default), an integer priority and a list of
 * features. AddFeature keeps feature names unique, and Clone returns a copy in which each feature
 * is cloned rather than shared.
 */
using System;
using System.Collections.Generic;

namespace SVCell.CyriRex.Recipes
{
    [Serializable()]
    public class FuzzyLogicRule : ICloneable
    {
        private int priority;
        public int Priority
        {
            get { return priority; }
            set { priority = value; }
        }

        private string category = "None";
        public string Category
        {
            get { return category; }
            set { category = value; }
        }

        private List<FuzzyLogicFeature> features = new List<FuzzyLogicFeature>();
        public List<FuzzyLogicFeature> Features
        {
            get { return features; }
            set { features = value; }
        }

        public FuzzyLogicRule()
        { 
        }

        public FuzzyLogicRule(string theCategory, int thePriority)
        {
            category = theCategory;
            priority = thePriority;
        }

        /// <summary>
        /// Returns false and leaves the list unchanged when a feature with an equal FeatureName is
        /// already present; the comparison is case-sensitive. Assigning the Features property
        /// directly skips this check.
        /// </summary>
        public bool AddFeature(FuzzyLogicFeature feature)
        {
            foreach (FuzzyLogicFeature f in features)
            {
                if (f.FeatureName.Equals(feature.FeatureName))
                {
                    return false;
                }
            }

            features.Add(feature);
            return true;
        }

        public object Clone()
        {            
            FuzzyLogicRule rule = new FuzzyLogicRule();
            rule.Category = category;
            rule.Priority = priority;
            rule.Features.Clear();

            foreach (FuzzyLogicFeature feature in features)
            {
                // Cloning each feature means editing the copy's features does not affect the
                // original rule. The "as" cast yields null if a feature's Clone returns some other
                // type.
                rule.Features.Add(feature.Clone() as FuzzyLogicFeature);
            }

            return rule;            
        }
    }    
}
