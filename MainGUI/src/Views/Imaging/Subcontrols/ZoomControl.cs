/*
 * Builds a strip of zoom-in and zoom-out buttons and a drop-down of preset percentages that both
 * drives and mirrors the scale factor of one IScaleableControl. The constructor filters the
 * presets from Settings.ZoomPcts by the allowed range and subscribes to the target's
 * ScaleFactorChanged, so the drop-down follows changes made elsewhere. Picking a preset or
 * clicking a button ends in SetScale, which detaches that subscription while it writes so the
 * write does not re-enter OnTargetScaleChanged. A scale that matches no preset is shown as one
 * temporary item, held in tempPercentItem and inserted in sorted position, which is removed before
 * another is added.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ValbeVio.MainGUI.Views.Imaging.Subcontrols
{
    public class ZoomControl : Panel
    {
        private enum ZoomDirection
        {
            In,
            Out,
        }

        /// <summary>
        /// Resource names passed to ZoomImageSet.GetImage for the button pictures.
        /// </summary>
        private const string ZOOM_IN = "ZoomIn.PNG";
        private const string ZOOM_OUT = "ZoomOut.PNG";


        /// <summary>
        /// Scale limits as fractions, where 1 is 100%; the buttons stop acting once CurrentScale
        /// reaches them. The constructor turns -1 into float.MinValue or float.MaxValue, meaning no
        /// limit.
        /// </summary>
        private float MinScale;
        private float MaxScale;

        private ComboBox cmbZoomValues;
        private TableLayoutPanel panLayout;
        private Button btnZoomIn;
        private Button btnZoomOut;
        private Button btnZoomFit;
        private Button btnZoomOriginalSize;
        private System.Windows.Forms.Integration.ElementHost elementHost;
        private global::Presentation.Views.ZoomBar zoomFrame;

        /// <summary>
        /// Scale of the selected drop-down entry as a fraction, or 0 when nothing or a
        /// non-PercentItem is selected; the button range checks read this, not the target's own
        /// ScaleFactor.
        /// </summary>
        public float CurrentScale
        {
            get
            {
                if (cmbZoomValues.SelectedItem is Utility.Subitems.PercentItem)
                {
                    return (float)(cmbZoomValues.SelectedItem as Utility.Subitems.PercentItem).Percent;
                }
                return 0.0f;
            }
        }

        /// <summary>
        /// Converts a fraction to percent text with one decimal: 1.234 becomes 123.4 and then
        /// "123.4%", and 0.5 becomes "50.0%". The decimal separator follows the current culture.
        /// </summary>
        public static string FormatZoomText(float scale)
        {
            return string.Format("{0:0.0}", Math.Round(scale * 100, 1)) + "%";
        }


        /// <summary>
        /// Passes -1 for both limits, which the main constructor reads as unbounded.
        /// </summary>
        public ZoomControl(Interfaces.IScaleableControl target)
            : this(target, -1, -1)
        {
        }

        public ZoomControl(Interfaces.IScaleableControl target, float minScale, float maxScale)
        {
            if (minScale == -1)
            {
                minScale = float.MinValue;
            }
            if (maxScale == -1)
            {
                maxScale = float.MaxValue;
            }

            this.MaxScale = maxScale;
            this.MinScale = minScale;
            this.scaleTarget = target;

            // With no target, no child controls are built and no event is hooked, so the panel
            // stays empty; the handlers that touch the target check for null.
            if (scaleTarget == null) return;

            InitControls(minScale, maxScale);
            this.Dock = DockStyle.Top;
            scaleTarget.ScaleFactorChanged += new EventHandler(OnTargetScaleChanged);

            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.AutoSize = true;
            this.Invalidate();
        }

        private void InitControls(float minScale, float maxScale)
        {
            // Placeholder so RemoveTempItem has a non-null item to look for before any real
            // temporary item exists.
            tempPercentItem = new Utility.Subitems.PercentItem(0, "");
            this.Size = new Size(300, 200);
            panLayout = new TableLayoutPanel();
            panLayout.Dock = DockStyle.Fill;
            btnZoomIn = new Button();
            btnZoomOut = new Button();
            btnZoomFit = new Button();

            btnZoomOriginalSize = new Button();
            btnZoomOriginalSize.Text = "orig";

            // Must run before PrepareButtons, which sets the margin and selection handler on the
            // combo box created here.
            InitZoomDropList(minScale, maxScale);
            PrepareButtons();

            panLayout.Controls.Add(btnZoomIn, 0, 0);
            panLayout.Controls.Add(btnZoomOut, 1, 0);
            panLayout.Controls.Add(cmbZoomValues, 2, 0);

            this.Controls.Add(panLayout);

            panLayout.AutoSize = true;
            // Syncs the drop-down with the target's current scale, adding a temporary entry if
            // that scale is not a preset.
            OnTargetScaleChanged(null, null);
        }

        private void PrepareEvents()
        {
        }

        private void InitZoomDropList(float minScale, float maxScale)
        {
            cmbZoomValues = new ComboBox();
            cmbZoomValues.Items.Clear();
            float dScale;
            // Settings values are percentages, so 150 becomes 1.5. Values outside [minScale,
            // maxScale] are left out, and the entry exactly equal to the target's current factor
            // becomes the selection. Items keep the settings order, which AddZoomValue treats as
            // ascending.
            foreach (double dValue in Settings.ZoomPcts)
            {
                dScale = (float)dValue / 100;
                if (dScale >= minScale && dScale <= maxScale)
                {
                    Utility.Subitems.PercentItem p = new Utility.Subitems.PercentItem(
                        dScale, FormatZoomText(dScale));
                    cmbZoomValues.Items.Add(p);
                    if (p.Percent == scaleTarget.ScaleFactor)
                    {
                        cmbZoomValues.SelectedItem = p;
                    }
                }
            }
        }

        private void PrepareButtons()
        {
            ZoomImageSet imgs = new ZoomImageSet();
            btnZoomIn.Image = imgs.GetImage(ZOOM_IN);
            btnZoomOut.Image = imgs.GetImage(ZOOM_OUT);
            UpdateButtonBasedOnImage(ref btnZoomIn);
            UpdateButtonBasedOnImage(ref btnZoomOut);

            btnZoomIn.Click += new EventHandler(HandleZoomInClick);
            btnZoomOut.Click += new EventHandler(HandleZoomOutClick);

            btnZoomIn.FlatStyle = FlatStyle.Flat;
            btnZoomOut.FlatStyle = FlatStyle.Flat;
            // Setting the text colour to the background colour keeps any button text from showing
            // over the image.
            btnZoomIn.ForeColor = btnZoomIn.BackColor;
            btnZoomOut.ForeColor = btnZoomOut.BackColor;
            cmbZoomValues.Margin = new Padding(3, 7, 3, 3);
            cmbZoomValues.SelectedIndexChanged += new EventHandler(HandleZoomMenuSelectionChanged);
            imgs.Dispose();
        }

        public void Unfocus()
        {
            if (scaleTarget == null) return;
            scaleTarget.Focus();
        }

        /// <summary>
        /// Sizes the button to its image plus 2 pixels; without an image it keeps its current size.
        /// </summary>
        private static void UpdateButtonBasedOnImage(ref Button imageButton)
        {
            if (imageButton.Image == null) return;

            imageButton.Width = imageButton.Image.Width + 2;
            imageButton.Height = imageButton.Image.Height + 2;
        }

        /// <summary>
        /// Detaching OnTargetScaleChanged around the write keeps the target's resulting event from
        /// re-syncing the drop-down while this control drives the change; the callers set the
        /// selection themselves.
        /// </summary>
        private void SetScale(float factor)
        {
            if (scaleTarget == null) return;

            scaleTarget.ScaleFactorChanged -= new EventHandler(OnTargetScaleChanged);
            scaleTarget.ScaleFactor = factor;
            scaleTarget.ScaleFactorChanged += new EventHandler(OnTargetScaleChanged);
        }

        /// <summary>
        /// Selects the preset equal to the target's scale. If none matches, the previous temporary
        /// entry is replaced by one carrying the exact factor, so the box shows the real scale.
        /// </summary>
        private void OnTargetScaleChanged(object sender, EventArgs e)
        {
            bool match = false;
            foreach(Object obj in cmbZoomValues.Items)
            {
                if(obj is Utility.Subitems.PercentItem && 
                    (obj as Utility.Subitems.PercentItem).Percent == scaleTarget.ScaleFactor)
                {
                    match = true;
                    cmbZoomValues.SelectedItem = obj;
                }
            }
            if(!match)
            {
                RemoveTempItem();
                tempPercentItem = new Utility.Subitems.PercentItem(scaleTarget.ScaleFactor);
                AddZoomValue(tempPercentItem);
                cmbZoomValues.SelectedItem = tempPercentItem;
            }
        }

        /// <summary>
        /// Inserts into a list assumed ascending by scanning adjacent pairs. With 0.5, 1, 2 and a
        /// new 1.5, the pair (1, 2) brackets it, so it goes to index 2. The method returns without
        /// adding when the value equals the lower item of a pair it checks. A value below the first
        /// item goes to the front, and anything else is appended.
        /// </summary>
        private void AddZoomValue(Utility.Subitems.PercentItem tempItem)
        {
            for (int i = 0; i < cmbZoomValues.Items.Count - 1; i++)
            {
                Utility.Subitems.PercentItem lower = cmbZoomValues.Items[i] as Utility.Subitems.PercentItem;
                if (tempItem.Percent == lower.Percent) return;
                Utility.Subitems.PercentItem upper = cmbZoomValues.Items[1+i] as Utility.Subitems.PercentItem;
                if (tempItem.Percent > lower.Percent && tempItem.Percent < upper.Percent)
                {
                    cmbZoomValues.Items.Insert(1+i,tempItem);
                    return;
                }
            }
            if((cmbZoomValues.Items[0] as Utility.Subitems.PercentItem).Percent > tempItem.Percent)
            {
                cmbZoomValues.Items.Insert(0,tempItem);
                return;
            }
            cmbZoomValues.Items.Add(tempItem);
        }


        /// <summary>
        /// Finds the nearest entries strictly below and strictly above the target's current scale,
        /// starting from 0 and 100 as sentinels. With entries 0.5, 1, 2 and scale 1.5, lower is 1
        /// and upper is 2. The scan returns at once on a non-PercentItem entry, which also skips
        /// the fallbacks below.
        /// </summary>
        private void GetBounds(out Utility.Subitems.PercentItem lower, out Utility.Subitems.PercentItem upper)
        {
            // Get the default bounds
            lower = new Utility.Subitems.PercentItem(0f,FormatZoomText(0f));
            upper = new Utility.Subitems.PercentItem(100f,FormatZoomText(100f));

            float scale = scaleTarget.ScaleFactor;
            
            // Loop through all zoom values to see if there is a better matching
            // lower and upper percent
            foreach (Object o in cmbZoomValues.Items)
            {
                if (!(o is Utility.Subitems.PercentItem)) return;
                Utility.Subitems.PercentItem item = o as Utility.Subitems.PercentItem;

                if (item.Percent > lower.Percent && item.Percent < scale)
                {
                    lower = item;
                }

                if (item.Percent < upper.Percent && item.Percent > scale)
                {
                    upper = item;
                }
            }

            // When no entry lies below the scale, lower becomes the first of 5%, 3% or 2% that is
            // under it; at 2% or less it stays 0. Example: entries start at 0.5 and the scale is
            // 0.04, so lower becomes 0.03.
            if (lower.Percent == 0)
            {
                if (scale > 0.05)
                {
                    lower = new Utility.Subitems.PercentItem(0.05f,FormatZoomText(0.05f));
                }
                else if (scale > 0.03)
                {
                    lower = new Utility.Subitems.PercentItem(0.03f,FormatZoomText(0.03f));
                }
                else if (scale > 0.02)
                {
                    lower = new Utility.Subitems.PercentItem(0.02f,FormatZoomText(0.02f));
                }
            }

            // Mirror case on the upper side: upper becomes the first of 20, 40 or 60 that is above
            // the scale; at 60 or more it stays 100.
            if(upper.Percent == 100)
            {
                if(scale < 20)
                {
                    upper = new Utility.Subitems.PercentItem(20f,FormatZoomText(20f));
                }
                else if(scale < 40)
                {
                    upper = new Utility.Subitems.PercentItem(40f,FormatZoomText(40f));
                }
                else if(scale < 60)
                {
                    upper = new Utility.Subitems.PercentItem(60f,FormatZoomText(60f));
                }
            }
        }

        private void ScaleFromPercentItem(Utility.Subitems.PercentItem item)
        {
            if (item == null) return;
            SetScale(item.Percent);
        }

        private void RemoveTempItem()
        {
            if (cmbZoomValues.Items.Contains(tempPercentItem))
            {
                cmbZoomValues.Items.Remove(tempPercentItem);
            }
        }

        /// <summary>
        /// The range check uses the drop-down's selected value; zooming in at or past MaxScale does
        /// nothing.
        /// </summary>
        private void HandleZoomInClick(object sender, EventArgs e)
        {
            if (CurrentScale >= MaxScale) return;
            HandleZoom(ZoomDirection.In);
        }

        private void HandleZoomOutClick(object sender, EventArgs e)
        {
            if (CurrentScale <= MinScale) return;
            HandleZoom(ZoomDirection.Out);
        }

        private void HandleSelectionChange(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Pushes the zoom bar view model's CurrentPercent to the target unchanged, apart from the
        /// cast to float.
        /// </summary>
        private void HandleScaleChange(object sender, EventArgs e)
        {
            ValbeVio.Presentation.ViewModels.ZoomBarViewModel model = ((System.Windows.FrameworkElement)zoomFrame).DataContext as ValbeVio.Presentation.ViewModels.ZoomBarViewModel;
            SetScale((float)model.CurrentPercent);
            
        }

        /// <summary>
        /// The one off-list entry currently in the drop-down, if any; it is replaced whenever the
        /// shown scale is not a preset.
        /// </summary>
        Utility.Subitems.PercentItem tempPercentItem;
        /// <summary>
        /// Drops any temporary entry first so it cannot count as a bound. Then it applies the
        /// neighbouring bound and selects it, adding the bound as the new temporary entry when it
        /// is a fallback value not in the list. Selecting raises SelectedIndexChanged, which sets
        /// the same scale again.
        /// </summary>
        private void HandleZoom(ZoomDirection dir)
        {
            RemoveTempItem();
            if (cmbZoomValues.Items.Contains(tempPercentItem))
            {
                cmbZoomValues.Items.Remove(tempPercentItem);
            }

            Utility.Subitems.PercentItem lower,upper;

            // Get the lower and upper percent of the next item
            GetBounds(out lower,out upper);

            switch (dir)
            {
                case ZoomDirection.In:
                    {
                        ScaleFromPercentItem(upper);
                        if (cmbZoomValues.Items.Contains(upper)) { cmbZoomValues.SelectedItem = upper; } else { RemoveTempItem(); tempPercentItem = upper; AddZoomValue(tempPercentItem); cmbZoomValues.SelectedItem = tempPercentItem; }

                        break;
                    }
                case ZoomDirection.Out:
                    {
                        ScaleFromPercentItem(lower);
                        if(cmbZoomValues.Items.Contains(lower)) { cmbZoomValues.SelectedItem = lower; } else { RemoveTempItem(); tempPercentItem = lower; AddZoomValue(tempPercentItem); cmbZoomValues.SelectedItem = tempPercentItem; }
                        break;
                    }
            }
            // Moves focus back to the target after each button zoom.
            Unfocus();
        }

        private void HandleZoomMenuSelectionChanged(object sender, EventArgs e)
        {
            // While the drop-down is disabled, selection changes, including ones made in code, do
            // not rescale the target.
            if (!cmbZoomValues.Enabled) return;
            Utility.Subitems.PercentItem item = cmbZoomValues.SelectedItem as Utility.Subitems.PercentItem;
            ScaleFromPercentItem(item);
            Unfocus();
        }

        /// <summary>
        /// Logger tagged with this class's name and shared by all instances.
        /// </summary>
        protected static DravoNia.Utility.LogMessenger Msg = new DravoNia.Utility.LogMessenger("ZoomControl");
        protected Interfaces.IScaleableControl scaleTarget = null;
        protected Form parent = null;
    }
}
