/*
 * Draws object outlines for one field as a group of FeatureOverlay2 instances. Display options are
 * read from a FieldObjectsController when one is attached, with defaults otherwise. InitInternal
 * builds the overlay list from the field's objects, and the Update overloads reapply coloring to
 * existing overlays. GetColoringInfo picks one coloring source, and the private update applies
 * outline, width and fill to one overlay. DrawLocal builds the list on demand and draws either
 * every overlay or only the selected ones.
 */
#region
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

using DravoNia.Imaging;
using DravoNia.Imaging.FieldDrawing;
using DravoNia.Imaging.Controls;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
#endregion
namespace ValbeVio.MainGUI.Views.Imaging
{
    /// <summary>
    /// This class handles the drawing of Objects on top of a Field.
    /// </summary>
    [Spec(44)]
    public sealed class FieldObjectsView : AFieldDrawingsGroup<FeatureOverlay2>
    {
        /// <summary>
        /// Each option property reads the controller when it is a FieldObjectsController; otherwise
        /// it returns false, null, -1 or FeatureColoringMode.None.
        /// </summary>
        public bool ShowSelectedOnly
        {
            get
            {
                FieldObjectsController c = controller as FieldObjectsController;
                return ((c != null) && c.ShowSelectedOnly);
            }
        }

        public bool UseLabelColors
        {
            get
            {
                FieldObjectsController c = controller as FieldObjectsController;
                return ((c != null) && c.EnableLabels);
            }
        }

        public bool UseObjectLabelColors
        {
            get
            {
                FieldObjectsController c = controller as FieldObjectsController;
                return ((c != null) && c.EnableObjLabeling);
            }
        }

        public bool ColorByFov
        {
            get
            {
                FieldObjectsController c = controller as FieldObjectsController;
                return ((c != null) && c.ColorByFov);
            }
        }

        public Hashtable FovColors
        {
            get
            {
                FieldObjectsController c = controller as FieldObjectsController;
                return ((c == null) ? null : (c.FovColors));
            }
        }

        /// <summary>
        /// -1 means no width override; update only applies widths of 0 or more.
        /// </summary>
        public int LineWidth
        {
            get
            {
                FieldObjectsController c = controller as FieldObjectsController;
                return (c == null ? (-1) : (c.LineWidth));
            }
        }

        public FeatureColoringMode FeatureColoring
        {
            get
            {
                FieldObjectsController c = controller as FieldObjectsController;
                return (c == null ? FeatureColoringMode.None : (c.FeatureColoring));
            }
        }
        
        public FieldObjectsView(Field fov) : base(fov)
        {
        }

        protected override void InitInternal(List<FeatureOverlay2> overlays)
        {
            // A field with trajectories gets no object overlays at all.
            if (fov.HasTrajectories)
            {
                overlays.Clear();
                return;
            }

            int width = LineWidth;
            ObjectLabelManager labelManager = null;
            Hashtable colorManager = null;
            GetColoringInfo(out colorManager, out labelManager);

            FeatureOverlay2 fo;
            foreach (Feature f in fov.Objects)
            {
                // Kept objects must be non-null, tagged PrimaryObject, not tagged TrackPoint or
                // Hidden, and known to ObjectManager.
                if (((f != null) &&
                      f.Tags.Contains("PrimaryObject") &&
                      (!f.Tags.Contains("TrackPoint"))) && 
                      (!f.Tags.Contains("Hidden")) &&
                    ObjectManager.Instance.Contains(f))
                {
                    fo = new FeatureOverlay2(f);
                    ViewManager.Instance.Register(fo);
                    // Colored without a per-overlay refresh while the list is being built.
                    update(fo, colorManager, labelManager, width, false, FeatureColoring);
                    overlays.Add(fo);
                }
            }
        }

        /// <summary>
        /// At most one output is set, by priority: decision labels, then plain labels, then
        /// per-field colors. Per-field colors are used only when neither label mode is on and the
        /// table has entries.
        /// </summary>
        private void GetColoringInfo(out Hashtable fovColors, out ObjectLabelManager labels)
        {
            labels = null;
            fovColors = null;

            if (UseObjectLabelColors)
            {
                labels = DataManager.Instance.GetDecisionLabelManager(fov);
            }
            else if (UseLabelColors)
            {
                labels = DataManager.Instance.GetLabelManager(fov);
            }
            else if (ColorByFov && (FovColors.Count > 0))
            {
                fovColors = FovColors;
            }
        }

        public void Update(bool refresh)
        {
            int width = LineWidth;
            ObjectLabelManager labelManager = null;
            Hashtable colorManager = null;
            GetColoringInfo(out colorManager, out labelManager);

            // Before the list exists, EnsureInit builds and colors it through InitInternal instead
            // of updating overlays one by one.
            if (list == null)
            {
                EnsureInit();
            }
            else
            {
                foreach (FeatureOverlay2 fo in list)
                {
                    update(fo, colorManager, labelManager, width, false, FeatureColoring);
                }
            }

            // One refresh after all overlays are updated, rather than one per overlay.
            if (refresh)
            {
                RefreshControls();
            }
        }

        public void Update(FeatureOverlay2 overlay, bool refresh)
        {
            ObjectLabelManager labelManager = null;
            Hashtable colorManager = null;
            GetColoringInfo(out colorManager, out labelManager);

            // The refresh flag passes through, so update refreshes in its finally block.
            update(overlay, colorManager, labelManager, LineWidth, refresh, FeatureColoring);
        }

        /// <summary>
        /// Steps run in order: coloring mode first, then the outline from the ROI Settings tag or a
        /// stored Color tag, then the width override, then the label fill or the field fill.
        /// </summary>
        private void update(FeatureOverlay2 overlay, Hashtable fovColors, ObjectLabelManager labels, int width, bool refresh, FeatureColoringMode featureColoringMode)
        {
            try
            {
                overlay.FeatureColoring = featureColoringMode;

                FeatureOverlaySettings settings = overlay.Feature.Tags["ROI Settings"] as FeatureOverlaySettings;
                Color prevColor;

                if (settings != null)
                {
                    overlay.Color = settings.OutlineColor;
                    overlay.LineWidth = settings.OutlineWidth;
                }
                else if (overlay.Feature.Tags.Contains("Color"))
                {
                    prevColor = (Color)overlay.Feature.Tags["Color"];
                    // A stored color whose ARGB value is 0 leaves the overlay's current color in
                    // place.
                    if (prevColor.ToArgb() != 0)
                    {
                        overlay.Color = prevColor;
                    }
                }

                // A non-negative controller width overrides OutlineWidth from the ROI settings.
                if (width >= 0)
                {
                    overlay.LineWidth = width;
                }

                ObjectLabel featureLabel = (labels == null ? null : labels.GetLabel(overlay.Feature));
                if (featureLabel != null)
                {
                    overlay.UseLabelColor = true;
                    // The label's alpha becomes the fill opacity while the color itself is made
                    // opaque. Alpha 128 gives 128/255 = 0.50196, rounded to 0.5, and alpha 64
                    // gives 0.25. A fully opaque label is shown at 0.5 opacity instead.
                    if (featureLabel.Color.A == 255)
                    {
                        overlay.FillColor = overlay.LabelColor = featureLabel.Color;
                        overlay.FillColorOpacity = overlay.LabelColorOpacity = .5f;
                    }
                    else
                    {
                        overlay.FillColor = overlay.LabelColor =
                            Color.FromArgb(255, featureLabel.Color);
                        overlay.FillColorOpacity = overlay.LabelColorOpacity =
                            (float)Math.Round(featureLabel.Color.A / 255f,2);
                    }
                }
                else
                {
                    overlay.UseLabelColor = false;
                    if (fovColors != null)
                    {
                        FeatureOverlaySettings sets = fovColors[overlay.Feature.Field] as FeatureOverlaySettings;
                        // Without an activated entry for the overlay's field, the fill keeps
                        // whatever it had before.
                        if ((sets != null) && sets.Activated)
                        {
                            overlay.FillColor = sets.FillColor;
                            overlay.FillColorOpacity = sets.FillColorOpacity;
                        }
                    }
                    else
                    {
                        overlay.FillColor = Color.Empty;
                        overlay.FillColorOpacity = 0;
                    }
                    overlay.SetFeatureColor();
                }
            }
            finally
            {
                // Refresh happens even if the coloring above throws; the exception still
                // propagates.
                if (refresh)
                {
                    RefreshControls();
                }
            }
        }
        
        protected override bool DrawLocal(Graphics g, RectangleF clip, int z, int t, float scale)
        {
            EnsureInit();
            // Unselected overlays are skipped, and the result is true if any selected overlay
            // reported drawing.
            if (ShowSelectedOnly)
            {
                Utility.IController c = controller;
                FeatureOverlay2 fo;
                bool retVal = false;

                for (int i = 0; i < list.Count; ++i)
                {
                    fo = list[i];
                    if ((fo != null) && fo.Selected)
                    {
                        retVal |= fo.Draw(g, clip, z, t, scale);
                    }
                }

                return retVal;
            }

            return list.Draw(g, clip, z, t, scale);
        }
    }
}
