/*
 * Holds the display settings for tracks, masks, contacts and labels, and forwards track-move and
 * mask-edit requests to whoever subscribed. Most property setters store the new value and then
 * call ModelChanged with the model itself, so one handler can redraw from the whole state. A few
 * settings skip that call: MovingMaskInVolume, MovingTrackPointInVolume and LinkLineageSelection,
 * the SampleIDsToHide list, and SetDisplayModelWithoutCommittingConfig, which writes many fields
 * at once. MoveTrackOperation and MaskEditOperation each pack their arguments into a fresh args
 * object and pass it to their handler field; with no handler assigned they do nothing.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using DravoNia.Imaging.Readers;
using DravoNia.Utility;

namespace DravoNia.Imaging
{
    /// <summary>
    /// Raised with the model itself after most display settings change, so listeners can redraw.
    /// </summary>
    public delegate void TrackingDisplayModelChangeHandler(TrackingDisplayModel updatedModel);
    /// <summary>
    /// Receives the args object that MoveTrackOperation builds on each call.
    /// </summary>
    public delegate void MoveTrackPointHandler(MoveTrackPointArgs moveTrackEvent);
    /// <summary>
    /// Receives the args object that MaskEditOperation builds, holding its own copy of the sample
    /// IDs.
    /// </summary>
    public delegate void MaskEditCommandHandler(MaskEditCommandArgs maskEvent);

 
    public class TrackingDisplayModel
    {
        /// <summary>
        /// These handlers are public delegate fields, not events, so outside code can overwrite all
        /// subscribers with plain assignment or call them directly. Each setter checks for null
        /// first, because calling an unassigned delegate would throw.
        /// </summary>
        public TrackingDisplayModelChangeHandler ModelChanged;
        public MoveTrackPointHandler MoveTrackPointInvoked;
        public MaskEditCommandHandler MaskEditCommandInvoked;

        
        #region UI commands

        //items for masking
            
            private bool movingMaskInVolume = false;

            /// <summary>
            /// Unlike most settings here, this setter does not raise ModelChanged.
            /// </summary>
            public bool MovingMaskInVolume
            {
                get { return movingMaskInVolume; }
                set { movingMaskInVolume = value; }
            }
            
            private bool inMaskEditMode = false;

            public bool InMaskEditMode
            {
                get { return inMaskEditMode; }
                set
                {
                    // The value is stored before the handler runs, so a handler that reads the
                    // property back sees the new value. If the handler throws, the new value is
                    // still kept.
                    inMaskEditMode = value;
                    if (ModelChanged != null)
                    {
                        // No equality check comes first, so assigning the current value again
                        // still raises ModelChanged.
                        ModelChanged(this);
                    }
                }
            }

           
            private bool inTrackEditMode = false;

            public bool InTrackEditMode
            {
                get { return inTrackEditMode; }
                set { inTrackEditMode = value;
                if (ModelChanged != null)
                {
                    ModelChanged(this);
                }
                }
            }

            private bool movingTrackPointInVolume = false;

            /// <summary>
            /// Like MovingMaskInVolume, this flag changes silently, so listeners are not told when
            /// a point drag starts or ends.
            /// </summary>
            public bool MovingTrackPointInVolume
            {
                get { return movingTrackPointInVolume; }
                set { movingTrackPointInVolume = value; }
            }

            /// <summary>
            /// The list is returned by reference, so callers edit it directly and no ModelChanged
            /// is raised.
            /// </summary>
            List<int> sampleIDsToHide = new List<int>();

            /// <summary>
            /// There is no setter, so the same list object lasts for the model's lifetime and every
            /// caller shares it.
            /// </summary>
            public List<int> SampleIDsToHide
            {
                get { return sampleIDsToHide; }
            }

            private bool showSelectedOnly = false;

            public bool ShowSelectedOnly
            {
                get { return showSelectedOnly; }
                set { showSelectedOnly = value;
                if (ModelChanged != null)
                {
                    ModelChanged(this);
                }
                }
            }

            /// <summary>
            /// The lineage link flag that belongs with this property is declared further down.
            /// Field order has no effect on behaviour in C#.
            /// </summary>
            private bool enableTrackEditing = false;

            /// <summary>
            /// Setting this does not raise ModelChanged.
            /// </summary>
            public bool LinkLineageSelection
            {
                get { return linkLineageSelection; }
                set { linkLineageSelection = value; }
            }

            public bool EnableTrackEditing
            {
                get { return enableTrackEditing; }
                set { enableTrackEditing = value;
                if (ModelChanged != null)
                {
                    ModelChanged(this);
                }
                }
            }

            private bool linkLineageSelection = false;

            private bool enableObjLabeling  = false;

            public bool EnableObjLabeling
            {
                get { return enableObjLabeling ; }
                set { enableObjLabeling  = value;
                if (ModelChanged != null)
                {
                    ModelChanged(this);
                }
                }
            }

            private bool  enableLabeling = false;

            public bool EnableLabeling
            {
                get { return enableLabeling; }
                set { enableLabeling = value;
                if (ModelChanged != null)
                {
                    ModelChanged(this);
                }
                }
            }


        /// <summary>
        /// -1 shows the whole track; other values limit how much of the track is shown.
        /// </summary>
        private int visibleTrackLength = -1; //-1 to show whole track
            
            /// <summary>
            /// Any int is stored without a range check. Only -1 has a meaning fixed here.
            /// </summary>
            public int VisibleTrackLength
            {
                get { return visibleTrackLength; }
                set { visibleTrackLength = value;
                if (ModelChanged != null)
                {
                    ModelChanged(this);
                }
                }
            }

            private float opacity = 1.0f;

            /// <summary>
            /// No clamping is done, so values outside 0 to 1 are kept as given. The default is
            /// fully opaque.
            /// </summary>
            public float Opacity
            {
                get { return opacity; }
                set { opacity = value;
                if (ModelChanged != null)
                {
                    ModelChanged(this);
                }
                }
            }

            /// <summary>
            /// Starts as true, unlike most flags here, so by default only active tracks are shown.
            /// </summary>
            private bool showActiveOnly = true;

            public bool ShowActiveOnly
            {
                get { return showActiveOnly; }
                set { showActiveOnly = value;
                if (ModelChanged != null)
                {
                    ModelChanged(this);
                }
                }
            }

            private bool showGatedOnly = false;

            public bool ShowGatedOnly
            {
                get { return showGatedOnly; }
                set { showGatedOnly = value;
                if (ModelChanged != null)
                {
                    ModelChanged(this);
                }
                }
            }

            /// <summary>
            /// An int rather than a bool; the values it takes are defined by its users.
            /// </summary>
            private int showLocationMap;

            /// <summary>
            /// Has no initializer, so it starts at 0.
            /// </summary>
            public int ShowLocationMap
            {
                get { return showLocationMap; }
                set { showLocationMap = value;
                if (ModelChanged != null)
                {
                    ModelChanged(this);
                }
                }
            }

            /// <summary>
            /// Defaults to showing every anchor. The enum's other members are left to its users to
            /// interpret.
            /// </summary>
            private TrackingAnchorDisplayMode hideAnchors = TrackingAnchorDisplayMode.ShowAll;

            public TrackingAnchorDisplayMode HideAnchors
            {
                get { return hideAnchors; }
                set { hideAnchors = value;
                if (ModelChanged != null)
                {
                    ModelChanged(this);
                }
                }
            }
            /// <summary>
            /// Starts as true, so minima and maxima are hidden until this is turned off.
            /// </summary>
            private bool hideMinimaMaxima = true;

            public bool HideMinimaMaxima
            {
                get { return hideMinimaMaxima; }
                set { hideMinimaMaxima = value;
                if (ModelChanged != null)
                {
                    ModelChanged(this);
                }
                }
            }

            /// <summary>
            /// Tracks are colored by track number until another mode is chosen.
            /// </summary>
            private TrackColoringMode coloringMode = TrackColoringMode.TrackNumber;

            public TrackColoringMode ColoringMode
            {
                get { return coloringMode; }
                set { coloringMode = value;
                if (ModelChanged != null)
                {
                    ModelChanged(this);
                }
                }
            }

            private bool showThinTrack = false;

            public bool ShowThinTrack
            {
                get { return showThinTrack; }
                set { showThinTrack = value;
                if (ModelChanged != null)
                {
                    ModelChanged(this);
                }
                }
            }

            private bool fadeOut = false;

            public bool FadeOut
            {
                get { return fadeOut; }
                set { fadeOut = value;
                if (ModelChanged != null)
                {
                    ModelChanged(this);
                }
                }
            }

            /// <summary>
            /// Contacts start fully shown, and each one is drawn as a border.
            /// </summary>
            private ContactDisplayMode showContactMode = ContactDisplayMode.ShowAll;

            public ContactDisplayMode ShowContactsMode
            {
                get { return showContactMode; }
                set { showContactMode = value;
                if (ModelChanged != null)
                {
                    ModelChanged(this);
                }
                }
            }

            private ContactDisplayShape showContactShape = ContactDisplayShape.ShowBorder;

            public ContactDisplayShape ShowContactsShape
            {
                get { return showContactShape; }
                set { showContactShape = value;
                if (ModelChanged != null)
                {
                    ModelChanged(this);
                }
                }
            }
#endregion
        
            //cell tracking animation settings setter/getter
            public void SetDisplayModelWithoutCommittingConfig(TrackingAnchorDisplayMode hideAnchorsInput, int visibleTrackLengthInput,
                                                                 bool showActiveOnlyInput, TrackColoringMode coloringModeInput,
                                                                 bool showThinTrackInput, bool fadeOutInput,
                                                                 ContactDisplayMode showContactsModeInput,
                                                                 ContactDisplayShape contactDisplayShapeInput, bool showGatedOnly)
            {   
                // Fields are set directly, so no ModelChanged is raised.
                hideAnchors = hideAnchorsInput;
                // Listeners are not notified, so a caller that needs a redraw after this bulk
                // update must raise it itself.
                visibleTrackLength = visibleTrackLengthInput;
                showActiveOnly = showActiveOnlyInput;
                coloringMode = coloringModeInput;
                showThinTrack = showThinTrackInput;
                fadeOut = fadeOutInput;
                showContactMode = showContactsModeInput;
                showContactShape = contactDisplayShapeInput;
                // The parameter has the same name as the field, so "this." is needed. Without it
                // the parameter would be assigned to itself and the field would not change.
                this.showGatedOnly = showGatedOnly;
            }

            /// <summary>
            /// Invoke the move operation with all the parameters
            /// </summary>
            /// <param name="sampleID"></param>
            /// <param name="timeframe"></param>
            /// <param name="x"></param>
            /// <param name="y"></param>
            /// <param name="z"></param>
            public void MoveTrackOperation(int sampleID, int timeframe, float x, float y, float z)
            {
                // With no subscriber the move request is dropped silently.
                if (MoveTrackPointInvoked != null)
                {
                    // A new args object is made for each request, so a handler may keep it without
                    // later calls changing it.
                    MoveTrackPointArgs args = new MoveTrackPointArgs();
                    args.sampleID = sampleID;
                    args.timeframe = timeframe;
                    args.x = x;
                    args.y = y;
                    args.z = z;

                    // The call is synchronous. With several subscribers they run in order, and an
                    // exception from one stops the rest.
                    MoveTrackPointInvoked(args);
                }
            }

            /// <summary>
            /// Only the values of sampleIDs are collected, and each must be boxed int or the cast
            /// throws. A null table throws only when a subscriber exists.
            /// </summary>
            public void MaskEditOperation(int op, int shape, int x, int y, int z, int width, int height, Point3F[] planePoints, System.Collections.Hashtable sampleIDs)
            {
                if (MaskEditCommandInvoked != null)
                {
                    MaskEditCommandArgs args = new MaskEditCommandArgs();
                    args.op = op;
                    args.shape = shape;
                    // The int coordinates and sizes are widened to the args' float fields. For
                    // example, x = 12 is stored as 12.0f.
                    args.x = x;
                    args.y = y;
                    args.z = z;
                    args.width = width;
                    args.height = height;
                    // A new list is built each call, so handlers never hold the caller's table.
                    args.sampleIDs = new List<int>();
                    // Hashtable does not define the order of its values, so the ID list follows
                    // the table's internal layout rather than insertion order. The keys are
                    // ignored.
                    foreach(int id in sampleIDs.Values)
                    {
                        args.sampleIDs.Add(id);
                    }
                    
                    // Only the array reference is copied, so handlers and the caller share the
                    // same points. A null argument replaces the default one-element array with
                    // null.
                    args.points = planePoints;

                    // The handler runs synchronously, before MaskEditOperation returns.
                    MaskEditCommandInvoked(args); 
                }
                
            }

    }

    /// <summary>
    /// Holds one mask edit request. Position and size are floats here even though MaskEditOperation
    /// accepts ints.
    /// </summary>
    public class MaskEditCommandArgs : EventArgs
    {
        public int op;
        public int shape;
        public float x, y, z;
        public float width;
        public float height;
        /// <summary>
        /// By default holds one default point, not an empty array.
        /// </summary>
        public Point3F[] points = new Point3F[1];
        /// <summary>
        /// MaskEditOperation always replaces this default with its own newly built list.
        /// </summary>
        public List<int> sampleIDs = new List<int>();
    }

    /// <summary>
    /// Holds the target sample, time frame and new 3D position for one track-point move.
    /// </summary>
    public class MoveTrackPointArgs : EventArgs
    {
        public int sampleID;
        public int timeframe;
        public float x;
        public float y;
        public float z;
    }

    

}
