using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ValbeVio.MainGUI.Interfaces;

using ValbeVio.MainGUI.Utility.Subitems;

namespace ValbeVio.MainGUI.Examination.Magnifier
{
    /// <summary>
    /// This control is used to control a magnified view of the image
    /// fov on the main window.
    /// 3 parameters need to be considered:
    /// -magnification size
    /// -zoom factor
    /// -magnified cursor shape
    /// </summary>
    public partial class MagnifierControlPanel : UserControl
    {

        /// <summary>
        /// Occures when any settings changed.
        /// </summary>
        public event EventHandler<MagnifierSettingsEventArgs> SettingsChanged;


        /// <summary>
        /// Reference to the image panel
        /// </summary>
        private IMagnifyableControl TargetControl { get; set; }


        /// <summary>
        /// Current selected cursor shape type to use.
        /// </summary>
        public MagnifyingCursorType CurrentCursorType
        {
            get
            {
                // Valid only after Init has filled the combo and made a selection. Before that
                // SelectedItem is null.
                return ((MagItem)cmbMagCursorTypes.SelectedItem).MagType;
            }
        }


        /// <summary>
        /// Current selected scale factor
        /// </summary>
        public float ZoomFactor
        {
            get { return ((PercentItem)cmbZooms.SelectedItem).Percent; }
        }

        /// <summary>
        /// Current selected Magnifier Size
        /// </summary>
        public MagnifierSize MagSize
        {
            get
            {
                // The items are boxed MagnifierSize values, so this cast unboxes them directly.
                return (MagnifierSize)cmbSizes.SelectedItem;
            }
        }

        /// <summary>
        /// Magnification factors
        /// </summary>
        List<float> zooms = new List<float>(new float[]
            {
                1.5f, 2, 2.5f, 3, 3.5f, 4, 4.5f, 5
            });


        /// <summary>
        /// Pairs a cursor type with the text the combo shows, because ComboBox displays ToString()
        /// of each item.
        /// </summary>
        private class MagItem
        {
            public MagnifyingCursorType MagType;
            public string MagText;

            /// <summary>
            /// Create a MagItem object holding the type and its friendly
            /// name.
            /// </summary>
            /// <param name="magType">The cursor type</param>
            /// <param name="magText">The friendly name of the cursor type</param>
            public MagItem(MagnifyingCursorType magType, string magText)
            {
                MagType = magType;
                MagText = magText;
            }


            /// <summary>
            /// Return the friendly name of the magnifier type.
            /// </summary>
            public override string ToString()
            {
                return MagText;
            }
        }

        /// <summary>
        /// A data-object to hold the entire range of magnifier control
        /// settings. Set all fields as private.
        /// </summary>
        public struct MagnifierSettings
        {
            /// <summary>
            /// Read-only after construction. A default-constructed instance holds the zero value of
            /// each field.
            /// </summary>
            private MagnifierSize _MagSize;
            private float _Scale;
            private MagnifyingCursorType _CursorType;

            public MagnifyingCursorType CursorType
            {
                get { return _CursorType; }
            }
            public float ScaleFactor
            {
                get { return _Scale; }
            }
            public MagnifierSize MagSize
            {
                get { return _MagSize; }
            }

            /// <summary>
            /// Constructor to initialize all anetities of this data.
            /// </summary>
            /// <param name="magSize">The magnifier size</param>
            /// <param name="scale">The zoom factor</param>
            /// <param name="cursorType">The cursor shape</param>
            public MagnifierSettings(MagnifierSize magSize, float scale
                , MagnifyingCursorType cursorType)
            {
                _MagSize = magSize;
                _Scale = scale;
                _CursorType = cursorType;
            }
        }

        /// <summary>
        /// Guards Init so its body runs only once.
        /// </summary>
        bool isInit = false;

        public MagnifierControlPanel()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Construct and initelize all fields using the target to associate with.
        /// </summary>
        /// <param name="target">The control to magnify</param>
        public MagnifierControlPanel(IMagnifyableControl target)
        {
            InitializeComponent();
            this.TargetControl = target;
            Init();
        }


        /// <summary>
        /// Populate the combo boxes. And use the target's state to 
        /// set the selection the combos.
        /// </summary>
        public void Init()
        {
            if (isInit)
            {
                return;
            }
            // Set before populating so that any later call returns without adding duplicate items
            // or handlers.
            isInit = true;
            zooms.ForEach(z =>
                {
                    var it = new PercentItem(z);
                    cmbZooms.Items.Add(it);
                    // Exact float comparison. A target scale that matches no entry leaves nothing
                    // selected, and index 0 (the 1.5 entry) is chosen below.
                    if (it.Percent == this.TargetControl.ScaleFactor)
                    {
                        cmbZooms.SelectedItem = it;
                    }
                }
                );
            if (cmbZooms.SelectedItem == null)
            {
                cmbZooms.SelectedIndex = 0;
            }

            Array.ForEach(((MagnifierSize[])Enum.GetValues
                (typeof(MagnifierSize))), val =>
                {
                    cmbSizes.Items.Add(val);
                });


            // Every defined MagnifierSize value is listed, so the target's size is found unless it
            // holds an undefined value.
            cmbSizes.SelectedItem = this.TargetControl.MagSize;



            cmbMagCursorTypes.Items.Add(new MagItem(
                MagnifyingCursorType.Circle, "Circle"));
            cmbMagCursorTypes.Items.Add(new MagItem(
                MagnifyingCursorType.Square, "Square"));

            // Index 0 is Circle and 1 is Square, following the Add order above. Any type other
            // than Circle selects Square.
            cmbMagCursorTypes.SelectedIndex =
                this.TargetControl.MagType ==
                MagnifyingCursorType.Circle ? 0 : 1;
            
            // Handlers are attached after the initial selections so that filling the combos does
            // not raise SettingsChanged.
            SetupHandlers();
            this.AutoSize = true;
        }


        /// <summary>
        /// Set all event handlers for the controls on this panel.
        /// </summary>
        private void SetupHandlers()
        {
            // All three combos raise the same event, each carrying a snapshot of all current
            // settings.
            cmbMagCursorTypes.SelectedIndexChanged += (o, e) =>
                {
                    OnSettingsChanged();
                };
            cmbZooms.SelectedIndexChanged += (o, e) =>
                {
                    OnSettingsChanged();
                };
            cmbSizes.SelectedIndexChanged += (o, e) =>
                {
                    OnSettingsChanged();
                };

        }


        /// <summary>
        /// For extension purposes. When any settings change, this event
        /// is activated and SettingsChanged event is finally trigged here.
        /// 
        /// If drived classes override this, it is required to at the end,
        /// call base.OnSettingsChaned().
        /// </summary>
        public virtual void OnSettingsChanged()
        {
            // Copied to a local so a handler removed between the check and the call cannot cause a
            // null invocation.
            var sc = this.SettingsChanged;
            if (sc != null)
            {
                sc(this, CreateMagSettingsEventArgs());
            }
        }


        /// <summary>
        /// Create the event args for the SettingsChanged event.
        /// </summary>
        private MagnifierSettingsEventArgs CreateMagSettingsEventArgs()
        {
            return new MagnifierSettingsEventArgs(this, this.CreateMagSettings());
        }


        /// <summary>
        /// Create the MagnifierSettings structure with all current settings.
        /// </summary>
        private MagnifierSettings CreateMagSettings()
        {
            // The struct is a snapshot. Later changes in the combos do not alter settings already
            // handed out.
            return new MagnifierSettings(this.MagSize, this.ZoomFactor, this.CurrentCursorType);
        }
       
   
    }



    /// <summary>
    /// Event args for the SettingsChanged event.
    /// </summary>
    public class MagnifierSettingsEventArgs : EventArgs
    {
        MagnifierControlPanel.MagnifierSettings _Settings;
        public MagnifierControlPanel.MagnifierSettings Settings
        {
            get { return _Settings; }
        }

        /// <summary>
        /// Construct the magnifier setting args object and properly
        /// initialize all its read-only fields.
        /// </summary>
        /// <param name="sender">The panel raising the event</param>
        /// <param name="settings">The current settings</param>
        public MagnifierSettingsEventArgs(MagnifierControlPanel sender,
            MagnifierControlPanel.MagnifierSettings settings)
        {
            // The sender is not stored. Handlers get the panel through the event's sender
            // argument.
            _Settings = settings;
        }
    }
}
