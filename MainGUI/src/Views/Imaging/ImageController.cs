/*
 * Builds and keeps the image views for a field gallery control and draws them on request. Init
 * rebuilds the view list from the FieldGallery according to ViewState: one ImageView per gallery
 * item in single mode, or one MultiPortVolumeView for the first selected field in multi mode.
 * viewMap ties each Field to its view for size and view lookups, and Clear keeps that map in step
 * with the base list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views;
using DravoNia.Imaging;
using SVCell.Recipe.Miners;
using ValbeVio.MainGUI.Storage;
using ValbeVio.MainGUI.Controls;
using ValbeVio.MainGUI.Plots;

namespace ValbeVio.MainGUI.Views.Imaging
{
    public class ImageController : Controller<ImageView>
    {
        /// <summary>
        /// Plane and Mip share the values of Single and Multi, so a check against Single also
        /// matches Plane.
        /// </summary>
        public enum ViewMode { Single, Multi, Plane = Single, Mip = Multi }
        ViewMode viewState = ViewMode.Single;

        public ViewMode ViewState
        {
            get { return viewState; }
            set
            { 
                // Every assignment rebuilds all views through Init, even when the mode has not
                // changed.
                viewState = value;
                Init();
            }
        }

        Dictionary<Field, ImageView> viewMap = new Dictionary<Field, ImageView>();

        public ImageController() : base("FOVs") { }
        public ImageController(string name) : base(name) { }

        public ImageController(Control control) : base("FOVs", control) { }
        public ImageController(string name, Control control) : base(name, control) { }

        public void Init()
        {
            BeginUpdate();
            // Clear also empties viewMap, so the Add calls below don't collide with keys left from
            // the previous build.
            Clear();

            FieldGallery fg = this.Control as FieldGallery;

            // A control that is not a FieldGallery leaves the controller with no views.
            if (fg != null)
            {
                if (viewState == ViewMode.Single)
                {
                    foreach (Field field in fg.Items)
                    {
                        ImageView view = new ImageView(field);
                        viewMap.Add(field, view);
                        Add(view);
                    }
                }
                else
                {
                    Field field = null;
                    MultiPortVolumeView view = null;

                    // With nothing selected no view is made; only the first selected field gets a
                    // view, and the other selected fields stay out of viewMap.
                    if (fg.SelectedFovs.Length > 0)
                    {
                        field = fg.SelectedFovs[0];
                        view = new MultiPortVolumeView(fg.SelectedFovs[0]);
                    }

                    if (field != null)
                    {
                        viewMap.Add(field, view);
                        Add(view);
                    }
                }
            }

            Refresh();
            EndUpdate();
        }

        public override bool Clear()
        {
            viewMap.Clear();
            return base.Clear();
        }

        public bool DrawAll(Graphics g, RectangleF clip, int z, int t, int c, float scale, OnMissing fallback)
        {
            if (EnableDraw == false)
            {
                return false;
            }

            bool drawn = false;

            for (int i = 0; i < drawings.Count; i++)
            {
                // The non-short-circuit |= makes every drawing run even after one returns true;
                // the result is true if any drawing drew.
                drawn |= drawings[i].Draw(g, clip, z, t, c, scale, fallback);
            }
            return drawn;

            
        }

        public bool Draw(int index, Graphics g, RectangleF clip, int z, int t, int c, float scale, OnMissing fallback)
        {
            if (EnableDraw == false)
            {
                return false;
            }
            // index goes straight into drawings with no range check.
            return drawings[index].Draw(g, clip, z, t, c, scale, fallback);
        }



        public System.Drawing.Size GetSize(Field field)
        {
            // Looking up a field that has no view throws KeyNotFoundException; in multi mode this
            // happens for any field except the first selected one.
            return viewMap[field].GetSize();
        }

        internal System.Drawing.Size GetSize(Field field, int c)
        {
            return viewMap[field].GetSize(c);
        }

        public ImageView GetView(Field field)
        {
            return viewMap[field];
        }
    }
}
