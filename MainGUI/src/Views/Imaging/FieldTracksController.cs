/*
 * Keeps one track overlay view for each field of the gallery and exposes the track display options
 * of a shared TrackingDisplayModel. Most option setters write to the model only when the value
 * really changes, then raise the dirty flag, which marks options not yet saved to Settings. Init
 * rebuilds the views from the gallery, then reconciles the model with Settings: a dirty model is
 * saved, and a clean one is reloaded from Settings. Each ModelChanged event from the model leads
 * to CommitConfig, and CommitConfigInternal asks every view to update.
 */
using System.Collections.Generic;
using System;

using DravoNia.Imaging;
using DravoNia.Modeling.Config;
using DravoNia.Modeling.Documentation;

namespace ValbeVio.MainGUI.Views.Imaging
{
    [Spec(Spec.LabelManager)]
    public class FieldTracksController : AFieldDrawingsController<FieldTracksView, TrackView>
    {
        /// <summary>
        /// Shared with whoever passed it in; the constructor subscribes to its ModelChanged event,
        /// so changes made through other references to the same model also reach this controller.
        /// </summary>
        private TrackingDisplayModel model;

        /// <summary>
        /// Raised by the option setters below and cleared only by commitToXML; while true, the next
        /// Init saves the model to Settings instead of loading from them.
        /// </summary>
        public bool Dirty
        {
            get { return dirty; }
            set { dirty = value; }
        }
        private bool dirty;

        /// <summary>
        /// Kept on this controller rather than in the model, so setting it neither changes the
        /// model nor raises the dirty flag.
        /// </summary>
        public bool ChannelMaskSpecificTracks
        {
            get { return channelMaskSpecificTracks; }
            set { channelMaskSpecificTracks = value; }
        }
        private bool channelMaskSpecificTracks = true;

        public bool ShowSelectedOnly
        {
            get { return model.ShowSelectedOnly; }
            set
            {
                if (model.ShowSelectedOnly != value)
                {
                    model.ShowSelectedOnly = value;
                    dirty = true;
                    // Unlike the other setters, this one also refreshes at once, and only when the
                    // value actually changed.
                    Refresh();
                }
            }
        }

        public bool LinkLineageSelection
        {
            get { return model.LinkLineageSelection; }
            set
            {
                // Writes the value and raises the dirty flag even when the value is unchanged.
                model.LinkLineageSelection = value;
                dirty = true;
            }
        }

        public List<int> SampleIDsToHide
        {
            // Returns the model's own list, so callers edit it in place; such edits do not raise
            // the dirty flag.
            get { return model.SampleIDsToHide; }
        }

        public bool EnableTrackEditing
        {
            get { return model.EnableTrackEditing; }
            set
            {
                if (model.EnableTrackEditing != value)
                {
                    model.EnableTrackEditing = value;
                    dirty = true;
                }
            }
        }

        public bool EnableObjLabeling
        {
            get { return model.EnableObjLabeling; }
            set
            {
                if (model.EnableObjLabeling != value)
                {
                    model.EnableObjLabeling = value;
                    dirty = true;
                }
            }
        }

        public bool EnableLabeling
        {
            get { return model.EnableLabeling; }
            set
            {
                if (model.EnableLabeling != value)
                {
                    model.EnableLabeling = value;
                    dirty = true;
                }
            }
        }

        public int VisibleTrackLength
        {
            get { return model.VisibleTrackLength; }
            set
            {
                if (model.VisibleTrackLength != value)
                {
                    model.VisibleTrackLength = value;
                    dirty = true;
                }
            }
        }

        public float Opacity
        {
            get { return model.Opacity; }
            set
            {
                if (model.Opacity != value)
                {
                    model.Opacity = value;
                    dirty = true;
                }
            }
        }

        public bool ShowActiveOnly
        {
            get { return model.ShowActiveOnly; }
            set
            {
                if (model.ShowActiveOnly != value)
                {
                    model.ShowActiveOnly = value;
                    dirty = true;
                }
            }
        }

        public bool ShowGatedOnly
        {
            get { return model.ShowGatedOnly; }
            set
            {
                if (model.ShowGatedOnly != value)
                {
                    model.ShowGatedOnly = value;
                    dirty = true;
                }
            }
        }

        public int ShowLocationMap
        {
            get { return model.ShowLocationMap; }
            set
            {
                if (model.ShowLocationMap != value)
                {
                    model.ShowLocationMap = value;
                    dirty = true;
                }
            }
        }

		public TrackingAnchorDisplayMode HideAnchors
		{
			get { return model.HideAnchors; }
			set
			{
				if (model.HideAnchors != value)
				{
					model.HideAnchors = value;
					dirty = true;
				}
			}
		}

		public bool HideMinimaMaxima
		{
			get { return model.HideMinimaMaxima; }
			set
			{
				if (model.HideMinimaMaxima != value)
				{
					model.HideMinimaMaxima = value;
					dirty = true;
				}
			}
		}

		public TrackColoringMode ColoringMode
		{
			get { return model.ColoringMode; }
			set
			{
				if (model.ColoringMode != value)
				{
					model.ColoringMode = value;
					dirty = true;
				}
			}
		}

		public bool ShowThinTrack
		{
			get { return model.ShowThinTrack; }
			set
			{
				if (model.ShowThinTrack != value)
				{
					model.ShowThinTrack = value;
					dirty = true;
				}
			}
		}

		public bool FadeOut
		{
			get { return model.FadeOut; }
			set
			{
				if (model.FadeOut != value)
				{
					model.FadeOut = value;
					dirty = true;
				}
			}
		}

		public ContactDisplayMode ShowContactsMode
		{
			get { return model.ShowContactsMode; }
			set
			{
				if (model.ShowContactsMode != value)
				{
					model.ShowContactsMode = value;
					dirty = true;
				}
			}
		}
		public ContactDisplayShape ShowContactsShape
		{
			get { return model.ShowContactsShape; }
			set
			{
				if(model.ShowContactsShape != value)
				{
					model.ShowContactsShape = value;
					dirty = true;
				}
			}
		}

        public List<FieldTracksView> FieldTrackViews
        {
            // The list Init fills with one view per field and CommitConfigInternal walks.
            get { return drawings; }
        }

        public FieldTracksController() : this("Tracks", new TrackingDisplayModel(), null)
        {
        }

        public FieldTracksController(TrackingDisplayModel model, FieldGallery gallery)
            : this("Tracks", model, gallery)
        { }

        public FieldTracksController(String name, TrackingDisplayModel model, FieldGallery gallery) : base(name, gallery)
        {
            this.model = model;
            model.ModelChanged += OnModelChanged;
        }

        public override void Init()
        {
            Clear();

            // Iterate over set of fields.           
            foreach (Field field in gallery.Items)
            {
                // One view per field, in gallery order; an empty gallery leaves the list empty.
                Add(new FieldTracksView(field));
            }

            // Settings are reconciled after the views exist and before Refresh, so the refresh
            // draws with whichever options won.
            initFromXML();
            Refresh();
        }

        //load rendering parameters from xml if controller is not dirty; committing current model to xml otherwise.
        private void initFromXML()
        {
            // A dirty model means options changed since the last save, so the model's values win
            // and are written to Settings rather than overwritten.
            if (dirty)
            {
                commitToXML();
                return;
            }

            // Loads the same nine options that commitToXML writes, in that set, from Settings into
            // the model; the dirty flag stays false.
            model.SetDisplayModelWithoutCommittingConfig(Settings.TrackDisplayTrackHideAnchors, Settings.TrackDisplayVisibleTrackLength, Settings.TrackDisplayShowActiveOnly,
                                                        Settings.TrackDisplayColoringMode, Settings.TrackDisplayShowThinTrack, Settings.TrackDisplayFadeOut,
                                                        Settings.TrackDisplayShowContactMode, Settings.TrackDisplayShowContactShape,
                                                        Settings.TrackDisplayShowGatedOnly);
        }

        //save rendering parameters to xml. Sets dirty to false.
        public void commitToXML()
        {
            // Only these nine options are written; Opacity, ShowSelectedOnly, ShowLocationMap,
            // HideMinimaMaxima, LinkLineageSelection and the editing and labeling switches stay in
            // the model only.
            Settings.TrackDisplayTrackHideAnchors = model.HideAnchors;
            Settings.TrackDisplayVisibleTrackLength = model.VisibleTrackLength;
            Settings.TrackDisplayShowActiveOnly = model.ShowActiveOnly;
            Settings.TrackDisplayColoringMode = model.ColoringMode;
            Settings.TrackDisplayShowThinTrack = model.ShowThinTrack;
            Settings.TrackDisplayFadeOut = model.FadeOut; 
            Settings.TrackDisplayShowContactMode = model.ShowContactsMode;
            Settings.TrackDisplayShowContactShape = model.ShowContactsShape;
            Settings.TrackDisplayShowGatedOnly = model.ShowGatedOnly;
            dirty = false;
        }

        protected override void CommitConfigInternal()
        {
            foreach (FieldTracksView fieldTrack in drawings)
            {
                // Every view gets Update(false); with no views this does nothing.
                fieldTrack.Update(false);
            }
        }

        private void OnModelChanged(TrackingDisplayModel model)
        {
            // Runs for each ModelChanged raised by the model given to the constructor and forwards
            // it to CommitConfig.
            CommitConfig();
        }
    }
}
