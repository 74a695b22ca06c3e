/*
 * Two WinForms labels that show a caption and can pop up a context menu. CustomSelectLabel keeps a
 * paint flag that decides whether the label draws at all. Setting DisplayText to null or empty
 * clears that flag, so the label stays in its layout slot but draws nothing. SingleSelectLabel
 * copies its caption from the first checked item of its menu and switches its text colour while
 * the mouse is over it.
 */
using System;
using System.Windows.Forms;
using SVCell.Stylistics;
using System.Drawing;

namespace ValbeVio.MainGUI.Plots
{
    public class CustomSelectLabel : Label
    {
        /// <summary>
        /// Reads the menu's Visible property, so it needs a label that was built with a menu.
        /// </summary>
        public bool IsMenuActive { get { return this.ContextMenuStrip.Visible; } }

        /// <summary>
        /// When false, OnPaint skips all drawing and DisplayText reads as empty, while Text keeps
        /// its last value.
        /// </summary>
        protected bool paint;
        public string DisplayText
        {
            get
            {
                if (!paint)
                    return "";

                return this.Text;
            }
            // A null or empty value only hides the label and leaves Text as it was, so setting a
            // non-empty value later shows the new text.
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    paint = false;
                    return;
                }
                this.Text = value;
                paint = true;
            }
        }

        public CustomSelectLabel() : this ("", null, false) 
        {}
        public CustomSelectLabel(ContextMenuStrip menu)
            : this("", menu, false)
        { }
        public CustomSelectLabel(string text)
            : this (text, null, true) 
        {}
        public CustomSelectLabel(string text, ContextMenuStrip menu, bool visible)
        {
            this.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.BorderStyle = BorderStyle.FixedSingle;
            this.Text = text;
            // The text-only constructor passes true and the menu-only constructors pass false, so
            // a label made with just a menu starts hidden.
            this.paint = visible;

            this.ContextMenuStrip = menu;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Skipping base.OnPaint also skips the border and background, not just the text.
            if (paint)
                base.OnPaint(e);
            // do not paint it otherwise, needed for empty blob layers
        }

        public ContextMenuStrip ShowMenu(Point loc)
        {
            // The menu opens at loc in the parent's coordinates and drops to the left of that
            // point.
            this.ContextMenuStrip.Show(this.Parent, loc, ToolStripDropDownDirection.Left);
            return this.ContextMenuStrip;
        }
    }

    public class SingleSelectLabel : CustomSelectLabel
    {
        private Color normalColor;
        private Color highlightColor = Color.Red;
        public Color HighlightColor
        {
            get { return highlightColor; }
            set
            {
                highlightColor = value;
                UpdateLabel();
            }
        }
        private bool isHighlighting;
        private ContextMenuStrip strip;

        public SingleSelectLabel(ContextMenuStrip menu)
            : base("", menu, true) 
        {
            // The starting ForeColor is captured here so that UpdateLabel can restore it when the
            // mouse leaves.
            this.normalColor = this.ForeColor;
            this.strip = menu;
            UpdateLabel();
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            this.isHighlighting = true;
            UpdateLabel();
        }
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            this.isHighlighting = false;
            UpdateLabel();
        }

        private void UpdateLabel()
        {
            ToolStripMenuItem checkItem = null;
            // Takes the first checked item in menu order. With no item checked, Text becomes null
            // and the label shows no caption.
            foreach (ToolStripMenuItem item in strip.Items)
            {
                if (item.Checked)
                {
                    checkItem = item;
                    break;
                }
            }

            this.Text = checkItem == null ? null : checkItem.Text;
            // The colour is chosen again on each call, so a change to HighlightColor shows at once
            // while the mouse is over the label.
            this.ForeColor = isHighlighting ? this.highlightColor : this.normalColor;
            this.Invalidate();
        }
    }
}
