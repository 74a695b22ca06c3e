/*
 * A Windows Forms tree node that labels itself from an optional slot name and an optional IModel,
 * and sorts against other nodes of the same kind. Setting SlotName, LabelEmphasis or Data calls
 * UpdateText, which rebuilds Text and ForeColor from the current slot name, emphasis and model.
 * For delay-loaded models that rebuild is skipped while the node is hidden, unless it is forced.
 * CompareTo puts nodes with neither slot nor data first, then data-only nodes, then slotted nodes.
 * Inside a group it compares slot names in natural string order, or models with a model comparer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using DravoNia.Modeling;
using DravoNia.Utility;
using System.Windows.Forms;

namespace ValbeVio.MainGUI.Controls
{
    public class ObjectTreeNode : TreeNode, IComparable<ObjectTreeNode>
    {
        #region fields

        private string slotName;

        private IModel m;

        /// <summary>
        /// Defaults to showing both parts. Emphasis only matters once a slot name is set, because
        /// UpdateText ignores it for slotless nodes.
        /// </summary>
        private LabelEmphasis labelEmphasis = LabelEmphasis.SlotAndData;

        public bool Locked;

        #endregion

        #region properties

        public string SlotName
        {
            get
            {
                return this.slotName;
            }
            set
            {
                this.slotName = value;
                UpdateText();
            }
        }

        public LabelEmphasis LabelEmphasis
        {
            get
            {
                return this.labelEmphasis;
            }
            set
            {
                this.labelEmphasis = value;
                UpdateText();
            }
        }

        public IModel Data
        {
            get
            {
                return this.m;
            }
            set
            {
                // Assigning the model already held does nothing, so the label is not refreshed.
                if (value == this.m)
                    return;
                this.m = value;
                UpdateText();
            }
        }

        #endregion

        #region constructors

        public ObjectTreeNode()
        {
        }

        public ObjectTreeNode(IModel m)
        {
            this.Data = m;
            // The Data setter has already run UpdateText with no slot name. That sets Text to
            // m.Name unless m is delay-loaded and the node is hidden, so this assignment also
            // covers that case.
            this.Text = m.Name;
        }

        public ObjectTreeNode(IModel m, string text)
        {
            this.Data = m;
            // Emphasis is written to the field before SlotName is set, so the SlotName setter's
            // refresh replaces the model name (written by the Data setter) with the given text
            // alone.
            this.labelEmphasis = LabelEmphasis.Slot;
            this.SlotName = text;
        }        

        public ObjectTreeNode(string slotName, LabelEmphasis labelEmphasis)
        {
            // Fields are set directly, so only the explicit UpdateText call rebuilds the label.
            // With no data the text is the slot name, plus ": " for SlotAndData, drawn in dark
            // gray.
            this.slotName = slotName;
            this.labelEmphasis = labelEmphasis;
            UpdateText();
        }

        public ObjectTreeNode(string slotName, LabelEmphasis labelEmphasis, IModel m)
        {
            this.slotName = slotName;
            this.labelEmphasis = labelEmphasis;
            // The label is refreshed only by the Data setter, and only when m is not null. Passing
            // null leaves Text unset.
            this.Data = m;
        }

        #endregion

        public int CompareTo(ObjectTreeNode otn)
        {
            // Fresh comparers are built on every call. Type, Color and ImageSize are passed to the
            // ModelComparer in that order.
            NaturalStringComparer tc = new NaturalStringComparer(true);
            return this.CompareTo(otn, tc, new ModelComparer(tc, ModelComparison.Type, ModelComparison.Color, ModelComparison.ImageSize));
        }

        public int CompareTo(ObjectTreeNode otn, IComparer<string> textComparer, IComparer<IModel> modelComparer)
        {
            ObjectTreeNode o = otn;

            // A null argument throws instead of sorting the node to one end.
            if (o == null)
                throw new ArgumentException("Object must be of type ObjectTreeNode.");

            // Example: a slotted node compared with a data-only node returns 1, so slotted nodes
            // sort after every slotless node.
            if (this.slotName != null)
            {
                if (o.slotName != null)
                    return textComparer.Compare(this.slotName, o.slotName);
                else
                    return 1;
            }
            else if (this.m != null)
            {
                // Checking o.slotName also catches other nodes that have both a slot and data;
                // they sort after this data-only node.
                if (o.m == null || o.slotName != null)
                {
                    if (o.slotName != null)
                        return -1;
                    else
                        return 1;
                }
                else
                    return modelComparer.Compare(this.m, o.m);
            }
            else
            {
                if (o.slotName != null || o.m != null)
                    return -1;
                else
                    return 0;
            }
        }

        internal void UpdateText()
        {
            this.UpdateText(false);
        }

        internal void UpdateText(bool forceUpdate)
        {
            // While the node is hidden, a delay-loaded model is not asked for its name unless
            // forceUpdate is true. The label stays stale until a later forced update or an update
            // while visible.
            if (!forceUpdate && this.m is IDelayLoaded && !this.IsVisible)
                return;

            if (this.SlotName != null)
            {
                switch (this.LabelEmphasis)
                {
                    case LabelEmphasis.Data:
                        this.Text = this.m == null ? this.SlotName : this.m.Name;
                        break;
                    case LabelEmphasis.Slot:
                        this.Text = this.SlotName;
                        break;
                    case LabelEmphasis.SlotAndData:
                        // Example: slot "Mask" with no data gives "Mask: ".
                        this.Text = this.SlotName + ": " + (this.m == null ? "" : this.m.Name);
                        break;
                }
                // Gray marks a slot with no data attached.
                this.ForeColor = this.m == null ? Color.DarkGray : Color.Black;
            }
            else
            {
                this.Text = this.m == null ? "" : this.m.Name;
                this.ForeColor = Color.Black;
            }
        }

        public override string ToString()
        {
            return "ObjectTreeNode: " + (this.SlotName == null ? "" : this.SlotName + " ") + (this.m == null ? "" : this.m.Name);
        }
    }
}
