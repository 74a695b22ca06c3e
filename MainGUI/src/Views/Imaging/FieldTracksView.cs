/*
 * Draws the track overlays of one field. It picks which channel and mask supply trajectory
 * features, wraps each feature in a registered TrackView, and copies the display settings of a
 * FieldTracksController onto every overlay. Init first decides whether tracks are channel/mask
 * specific, then runs the base initialization, then applies the settings without a refresh. Both
 * Update overloads read the same controller fields, but the all-tracks overload takes opacity from
 * the current explorer selection instead of the controller. Drawing shows either the selected
 * tracks alone or the whole list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;
using ValbeVio.MainGUI.Controls.ClassifyMining;



namespace ValbeVio.MainGUI.Views.Imaging
{
    [Spec(45), Spec(47)]
    public sealed class FieldTracksView : AFieldDrawingsGroup<TrackView>
    {
        /// <summary>
        /// False whenever no controller is attached or the controller is not a
        /// FieldTracksController, so the normal draw path is used.
        /// </summary>
        public bool ShowSelectedOnly
        {
            get
            {
                FieldTracksController c = this.controller as FieldTracksController;
                return c != null && c.ShowSelectedOnly;
            }
        }

        /// <summary>
        /// The two opacities chosen by UpdateOpacityBasedOnSelection: 0.7 normally, and 0.3 while
        /// any trajectory is selected in the object explorer.
        /// </summary>
        readonly float OPACITY_DEFAULT = 0.7f;
        readonly float OPACITY_DEFAULT_WHILE_TRACKS_SELECTED = 0.3f;

        public FieldTracksView(Field fov) : base(fov) { }

        public override void Init()
        {
            // Runs before base.Init so that the ChannelMaskSpecificTracks flag, which InitInternal
            // reads, is already set.
            checkChannelMaskSpecific();
            base.Init();
            // Pushes the controller settings onto every overlay in List, with refresh false so
            // nothing is redrawn yet.
            Update(false);
        }

        /*
         * Disable checkbox for Channel/Mask specific by default unless atleast 2 masks contains tracks tags
         */
        private void checkChannelMaskSpecific()
        {
            // Does nothing without a field, a gallery and its tracks controller, so the flag keeps
            // whatever value it already had.
            if (fov != null && Gallery != null && Gallery.TracksController != null)
            {
                int tracksMaskCtr = 0;
                List<Feature> trackList = null;
                // Walks every channel/mask pair, counting index -1 for both, and counts the pairs
                // whose "Trajectories" tag holds a non-empty feature list. For example, two
                // channels with one mask each give 3 × 2 = 6 pairs to check.
                for (int chan = -1; chan < this.fov.Channels.Count; chan++) //-1 is RGB
                {
                    for (int mask = -1; mask < fov.GetMasks(chan).Length; mask++)
                    {
                        trackList = ImagingUtility.GetChannelMaskTagObject(fov, chan, mask, "Trajectories") as List<Feature>;
                        if (trackList != null && trackList.Count > 0)
                        {
                            //this feature has tracks
                            tracksMaskCtr++;
                        }
                    }
                }

                // The flag ends up false only when exactly one pair has tracks. With zero pairs,
                // or two or more, it stays true. For example, if tracks exist only on RGB with no
                // mask, the count is 1 and the tracks are shown regardless of the selected
                // channel/mask.
                Gallery.TracksController.ChannelMaskSpecificTracks = true; //by default it will display channel/mask specific, unless, there will be a default channel/mask
                if (tracksMaskCtr == 1)
                {
                    Gallery.TracksController.ChannelMaskSpecificTracks = false;
                }
            }
        }

        protected override void InitInternal(List<TrackView> overlays)
        {
            List<Feature> trackList = null;
            bool rgbActive = false;
            RecognitionFrame recFrame = MainForm.Instance.ActiveRecognitionFrame;
            // With no active recognition frame, rgbActive stays false.
            rgbActive = recFrame != null ? recFrame.Viewer.RGBSelected : rgbActive;

            //UI Display overrides
            if (this.Gallery == null) return;
            int chan, mask;
            GetChanMask(out chan, out mask);
            // Which channel/mask the track list comes from depends on the RGB selection, the
            // channel-specific flag, and the pair chosen by GetChanMask.
            trackList = ImagingUtility.GetTracks(rgbActive, Gallery.TracksController.ChannelMaskSpecificTracks, fov, chan, mask);

            if (trackList == null || trackList.Count == 0) return;
            TrackView trackView;
            foreach (Feature fea in trackList)
            {
                // Only features still known to ObjectManager become overlays. Each new TrackView
                // is registered with ViewManager before it is added to the list.
                if (fea != null && ObjectManager.Instance.Contains(fea))
                {
                    trackView = new TrackView(fea);
                    ViewManager.Instance.Register(trackView);
                    overlays.Add(trackView);
                }
            }
        }

        public void Update(bool refresh)
        {
            if (IsDisposed)
            {
                return;
            }
            bool label = false;
            int visible = -1;
            float opacity = 1;
            bool active = false;
            TrackingAnchorDisplayMode hideAnchors = TrackingAnchorDisplayMode.Tick;
            TrackColoringMode coloring = TrackColoringMode.MeanAbsHue;
            bool fade = false;
            int locationMap = 0;
            bool showGatedOnly = false;
            bool showThinTrack = false;
            bool showMinimaMaxima = false;
            bool hidden = false;

            // These defaults apply when no FieldTracksController is attached. Note that
            // showMinimaMaxima is the inverse of the controller's HideMinimaMaxima.
            FieldTracksController c = this.controller as FieldTracksController;
            if (c != null)
            {
                label = c.EnableObjLabeling;
                visible = c.VisibleTrackLength;
                opacity = c.Opacity;
                active = c.ShowActiveOnly;
                hideAnchors = c.HideAnchors;
                coloring = c.ColoringMode;
                fade = c.FadeOut;
                locationMap = c.ShowLocationMap;
                showGatedOnly = c.ShowGatedOnly;
                showThinTrack = c.ShowThinTrack;
                showMinimaMaxima = !c.HideMinimaMaxima;
            }

            // Replaces the controller's opacity, so every track receives 0.3 or 0.7 depending on
            // the explorer selection.
            opacity = this.UpdateOpacityBasedOnSelection();

            foreach (TrackView o in List)
            {
                // The hidden flag is worked out again for each track from its feature's SampleID.
                // It stays false when the controller is of another type.
                if (this.controller is FieldTracksController)
                    hidden = (this.controller as FieldTracksController).SampleIDsToHide.Contains(o.Feature.SampleID);
                update(o, label, visible, opacity, active, hideAnchors, coloring, fade, locationMap
                    , showGatedOnly, showThinTrack, showMinimaMaxima, hidden, false);
            }
            // Track point colours are refreshed only after all overlays have their new settings,
            // and only when object labelling is on.
            if (controller is FieldTracksController && (controller as FieldTracksController).EnableObjLabeling)
                foreach (var t in List)
                    t.AutoUpdateTrackPtColors();

            if (refresh)
            {
                RefreshControls();
            }
        }
        /// <summary>
        /// Scans the object explorer's current selection and stops at the first Feature that is a
        /// trajectory. The chosen value is stored in this.Opacity and also returned.
        /// </summary>
        public float UpdateOpacityBasedOnSelection()
        {
            bool hasTrackSelected = false;
            var objs = MainForm.Instance.SVCellObjectExplorer.OthersTreeView.SelectedObjects;
            if (objs != null)
            {
                for (int a = 0; a < objs.Length; a++)
                {
                    if (objs[a] is Feature && (objs[a] as Feature).IsTrajectory)
                    {
                        hasTrackSelected = true;
                        break;
                    }
                }
            }
            if (hasTrackSelected)
                this.Opacity = OPACITY_DEFAULT_WHILE_TRACKS_SELECTED;
            else
                this.Opacity = OPACITY_DEFAULT;

            return this.Opacity;
        }

        /// <summary>
        /// Same settings as the all-tracks Update, but for one overlay. Opacity here comes straight
        /// from the controller rather than from the selection check.
        /// </summary>
        public void Update(TrackView overlay, bool refresh)
        {
            bool label = false;
            int visible = -1;
            float opacity = 1;
            bool active = false;
            TrackingAnchorDisplayMode hideAnchors = TrackingAnchorDisplayMode.Tick;
            TrackColoringMode coloring = TrackColoringMode.MeanAbsHue;
            bool fade = false;
            int locationMap = 0;
            bool showGatedOnly = false;
            bool showThinTrack = false;
            bool showMinimaMaxima = false;
            bool hidden = false;

            FieldTracksController c = this.controller as FieldTracksController;
            if (c != null)
            {
                label = c.EnableObjLabeling;
                visible = c.VisibleTrackLength;
                opacity = c.Opacity;
                active = c.ShowActiveOnly;
                hideAnchors = c.HideAnchors;
                coloring = c.ColoringMode;
                fade = c.FadeOut;
                locationMap = c.ShowLocationMap;
                showGatedOnly = c.ShowGatedOnly;
                showThinTrack = c.ShowThinTrack;
                showMinimaMaxima = !c.HideMinimaMaxima;
            }

            if (this.controller is FieldTracksController)
                hidden = (this.controller as FieldTracksController).SampleIDsToHide.Contains(overlay.Feature.SampleID);
            update(overlay, label, visible, opacity, active, hideAnchors, coloring, fade, locationMap,
                showGatedOnly, showThinTrack, showMinimaMaxima, hidden, refresh);
        }

        private void update(TrackView overlay, bool label, int window, float opacity, bool showActiveOnly,
            TrackingAnchorDisplayMode hideAnchors, TrackColoringMode coloring, bool fade, int showLocationMap, bool showGatedOnly,
            bool showThinTrack, bool showMinimaMaxima, bool hidden, bool refresh)
        {
            // Because EndUpdate sits in finally, the overlay always leaves update mode even if a
            // setter throws. The refresh flag is passed on to EndUpdate.
            overlay.BeginUpdate();
            try
            {
                overlay.UseLabelColor = label;
                overlay.VisibleWindow = window;
                overlay.Opacity = opacity;
                overlay.ShowOnlyWhenActive = showActiveOnly;
                overlay.HideAnchors = hideAnchors;
                overlay.ColoringMode = coloring;
                overlay.FadeOut = fade;
                overlay.ShowLocationMap = showLocationMap;
                overlay.ShowGatedOnly = showGatedOnly;
                overlay.ShowThinTrack = showThinTrack;
                overlay.ShowMinimaMaxima = showMinimaMaxima;
                overlay.Hidden = hidden;
            }
            finally
            {
                overlay.EndUpdate(refresh);
            }
        }

        protected override bool DrawLocal(Graphics g, RectangleF clip, int z, int t, float scale)
        {
            // In selected-only mode, only tracks marked Selected are drawn. The OR keeps the
            // result true once any of them reports drawing.
            if (this.ShowSelectedOnly)
            {
                bool drawn = false;
                // draw only selected features
                for (int i = 0; i < this.list.Count; i++)
                {
                    TrackView track = this.list[i];
                    if (track != null && track.Selected)
                    {
                        drawn |= track.Draw(g, clip, z, t, scale);
                    }
                }
                return drawn;
            }

            bool result = false;
            // Otherwise the whole list is drawn, and only when the gallery is showing features.
            if (Gallery.ShowFeatures)
                list.Draw(g, clip, z, t, scale);
            return result;
        }

        private void GetChanMask(out int chan, out int mask)
        {
            // Both values stay -1 when there is no gallery.
            chan = -1;
            mask = -1;

            FieldGallery fg = Gallery;
            if (fg != null)
            {
                fg.GetChanMask(out chan, out mask);

                // if the displayed channel is different from activechannel (from SVCell Gating) do not show list
                if (fg.ActiveChannel != chan)
                {
                    // When the gallery's active channel differs from the displayed one, the active
                    // channel wins and the mask is dropped. For example, displayed channel 2 with
                    // mask 1 and active channel 0 give channel 0 with mask -1.
                    chan = fg.ActiveChannel;
                    mask = -1;
                }
            }
        }
    }
}
