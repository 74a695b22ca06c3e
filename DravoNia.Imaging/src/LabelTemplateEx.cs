/*
 * Adds to the label template a second text form for its labels, which joins each label's own
 * string form with "@!", plus a measure name and lookups that turn a numeric index into a label
 * value or color.
 */
using System;
using System.Collections;
using DravoNia.Modeling;
using System.Drawing;

namespace DravoNia.Imaging
{
    /// <summary>
    /// Extend Label Template.
    /// </summary>
    [Serializable]
    [ModelAttribute(Name = "Label Template")]
    public class LabelTemplateEx : LabelTemplate, ICloneable
    {
        #region Public Constant Fields
        [NonSerialized]
        public static string TagID = "Applied Label Templates~";
        #endregion

        #region Property
        /// <summary>
        /// The getter writes each non-null label's ToString followed by "@!". The setter splits on
        /// "@!", ignoring empty pieces such as the one after the last separator, and drops any
        /// piece RestoreFromString turns into null. It then replaces the list directly, without
        /// AddLabel's checks. A string with no pieces leaves the labels unchanged.
        /// </summary>
        public virtual string SerializedLabelsString
        {
            get
            {
                if (Labels == null)
                {
                    return String.Empty;
                }
                string labels = "";
                
                foreach (ObjectLabel label in Labels)
                {
                    if (label != null)
                    {
                        labels += label.ToString() + "@!";
                    }
                }
                return labels;
            }
            set
            {
                string[] strs = value.Split(new string[] { "@!" }, StringSplitOptions.RemoveEmptyEntries);
                if (strs == null || strs.Length == 0)
                {
                    return;
                }

                ArrayList list = new ArrayList();
                foreach (string str in strs)
                {
                    ObjectLabel label = ObjectLabel.RestoreFromString(str);
                    if (label != null)
                    {
                        list.Add(label);
                    }
                }
                Labels = list;
            }
        } // SerializedLabelsString
        
        [NonSerialized]
        protected string measureName = String.Empty;
        public virtual string MeasureName
        {
            get { return measureName; }
            set { measureName = value; }
        }
        #endregion
        #region Constructors

        public LabelTemplateEx()
        {
        }

        public LabelTemplateEx(string theName)
        {
            // theName cannot be null
            name = theName;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the extended type, with the labels cloned in their existing order. MeasureName
        /// is not carried over.
        /// </summary>
        public override Object Clone()
        {
            LabelTemplateEx labelTemplate = new LabelTemplateEx();
            labelTemplate.Name = ((string)name.Clone());
            if (labels.Count > 0)
            {
                foreach (ObjectLabel label in labels)
                {
                    labelTemplate.Labels.Add(label.Clone() as ObjectLabel);
                }
            }

            return labelTemplate;
        }
        
        /// <summary>
        /// Truncates the index to a list position and returns that label's Value; for example, 2.7
        /// reads position 2. An index outside the list is returned unchanged.
        /// </summary>
        public virtual double LookupValue(double index)
        {
            int iindex = (int)index; 
            if (iindex < 0 || iindex >= Count)
            {
                return index;
            }

            return ((ObjectLabel)labels[iindex]).Value;
        }

        // Input the value return color
        public virtual Color LookupColor(double index)
        {
            // The truncated index is checked only against the list bounds. The color is then
            // chosen by exact equality between the label's Value and the full index. For example,
            // with values 1, 2 and 3, an index of 1.0 returns the color of the first label, and
            // 1.5 returns Color.Empty.
            int iindex = (int)index;
            if (iindex < 0 || iindex >= Count)
            {
                return Color.Empty;
            }
            foreach (ObjectLabel lv in labels)
            {
                if (lv.Value == index)
                {
                    return lv.Color;
                }
            }

            return Color.Empty;

        }

        #endregion
    }
}
