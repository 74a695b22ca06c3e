/*
 * Keeps one on/off flag shared by any number of toggle-button view models. A button's IsChecked
 * reads the shared flag and writes through setState, which raises Toggled only on a real change.
 * Each button built with the state subscribes to Toggled and re-raises its own IsChecked change,
 * so all buttons bound to one state refresh together.
 */
using System;
using ValbeVio.Presentation.Support;
using System.Windows.Media;

namespace ValbeVio.MainGUI.ViewModels.UIViewModels
{
    /// <summary>
    /// The central object that maintains a toggle state that can be shared among
    /// multiple toggle Buttons.
    /// </summary>
    public class GlobalToggleState
    {
        #region Events
        public event EventHandler<GlobalToggleStateChangedEventArgs> Toggled;
        #endregion

        #region Fields

        private bool isToggled = false;

        #endregion

        #region Properties

        public bool IsToggled { get { return isToggled; } }

        #endregion

        #region Setter Methods

        /// <summary>
        /// Setting the current value again does nothing and raises no event. source is the button
        /// that caused the change, or null when forced off.
        /// </summary>
        private void setState(bool value, GlobalToggleButtonViewModel source)
        {
            if (isToggled != value)
            {
                isToggled = value;
                if (Toggled != null)
                    Toggled(this, new GlobalToggleStateChangedEventArgs(source, this));
            }
        }
        /// <summary>
        /// Turns the flag off from outside any button, so Toggled listeners receive a null source.
        /// </summary>
        public void ForceOff()
        {
            this.setState(false, null);
        }
        #endregion

        #region Nested View Model Classes

        public class GlobalToggleButtonViewModel : UIItemViewModel
        {
            public const string IsCheckedKey = "IsChecked";
            #region Fields
            private ImageSource toggledIcon;
            #endregion

            #region Properties

            public ImageSource ToggledIcon
            {
                get { return toggledIcon; }
                set
                {
                    if (toggledIcon != value)
                    {
                        toggledIcon = value;
                        this.OnPropertyChanged("ToggledIcon");
                    }
                }
            }
            /// <summary>
            /// A button holds no checked state of its own. The setter can reach the outer class's
            /// private setState because nested classes may call private members of their enclosing
            /// class.
            /// </summary>
            public override bool IsChecked
            {
                get
                {
                    return GlobalState.IsToggled;
                }
                set
                {
                    GlobalState.setState(value, this);
                }
            }
            public GlobalToggleState GlobalState { get; private set; }

            #endregion

            #region Constructors

            public GlobalToggleButtonViewModel(UIItemID id, System.Drawing.Bitmap icon, GlobalToggleState globalState,
               UIItemEnabledState enabledFlags =  UIItemEnabledState.AllViewModes, bool isSupport = false)
                : base(id, enabledFlags,  isSupport)
            {
                Icon = WPFUtil.CreateBitmapSource(icon);
                ToggledIcon = Icon;
                GlobalState = globalState;

                // This subscription is what makes a toggle through one button refresh every other
                // button sharing the same state.
                GlobalState.Toggled += new EventHandler<GlobalToggleStateChangedEventArgs>(globalState_Toggled);
            }

            #endregion

            #region Handlers

            void globalState_Toggled(object sender, EventArgs e)
            {
                this.OnPropertyChanged(IsCheckedKey);
            }

            /// <summary>
            /// Flipping IsChecked goes through the shared state, so invoking any one button toggles
            /// every button that shares it.
            /// </summary>
            protected override void apply()
            {
                this.IsChecked = !this.IsChecked;
            }
            #endregion

            #region Setter Methods

            /// <summary>
            /// Also reports IsChecked as changed, because its value comes from the shared state
            /// rather than this object.
            /// </summary>
            public override void RefreshProperties()
            {
                base.RefreshProperties();
                this.OnPropertyChanged(IsCheckedKey);
            }
            #endregion

        }

        #endregion
    }

}
