/*
 * Stacks WinForms controls in one content panel and shows one at a time, under a WPF strip of
 * toggle buttons hosted through an ElementHost. InitializeControls (which first calls Reset) or
 * AppendControls registers controls, and can give each one a button whose Tag points at that
 * control. Clicking a button calls SwitchControl, which checks that button, unchecks the rest and
 * shows only the matching control; if the selection changed it raises ControlSelectionChanged
 * before IconClicked handlers run. Every switch reads and updates controlCount,
 * _availableControls, activeControl and activeControlIndex. AddToolButton puts extra buttons on a
 * separate tools panel that takes no part in switching.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Media;
using System.Collections;
using DravoNia.Utility;
using ValbeVio.Presentation.Support;
using ValbeVio.Presentation.Resources;
using System.Windows.Threading;
using System.Windows.Controls;
using UserControl = System.Windows.Forms.UserControl;
using Control = System.Windows.Forms.Control;
using Panel = System.Windows.Forms.Panel;
using Image = System.Windows.Controls.Image;
using ButtonBase = System.Windows.Controls.Primitives.ButtonBase;

namespace ValbeVio.MainGUI.Controls
{
    public class SwitchableControlsPanel : UserControl
    {
        public static int TitlePanelHeight = 25;

        /// <summary>
        /// iconsPanel holds the switching buttons and toolsPanel the extra tool buttons. Code that
        /// picks a button by index assumes the button at index i belongs to _availableControls[i],
        /// which holds when every registered control received a button.
        /// </summary>
        private SwitchableControlPanelDash controller;
        private Panel contentPanel;
        private Style buttonStyle;
        private Style imageStyle;
        /// <summary>
        /// Number of registered entries in _availableControls. The loops in SwitchControl,
        /// AppendControls and Reset are bounded by this count, not by the array length.
        /// </summary>
        private int controlCount;
        private Control activeControl;
        private int activeControlIndex;
        private object owner;

        /// <summary>
        /// Starts as an empty array, so AvailableControls returns an empty array rather than null
        /// before any controls are registered.
        /// </summary>
        private Control[] _availableControls = new Control[0];

        /// <summary>
        /// Raised by SwitchControl only when the active control actually changes, after the new
        /// control and index are stored.
        /// </summary>
        public event EventHandler ControlSelectionChanged;

        /// <summary>
        /// Returns the control count. Is zero if InitializeControls was not called.
        /// </summary>
        public int ControlCount { get { return controlCount; } }

        /// <summary>
        /// Returns the available controls. Is empty if InitializeControls was not called.
        /// </summary>
        public System.Windows.Forms.Control[] AvailableControls { get { return _availableControls; } }

        public object Owner { get { return owner; } }

       
        /// <summary>
        /// Returns the current active control.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), System.ComponentModel.Browsable(false)]
        public Control TheActiveControl
        {
            get
            {
                return activeControl;
            }

            // Goes through SwitchControl, so a control that was never registered leaves the
            // selection unchanged.
            set
            {
                SwitchControl(value);
            }
        }

        /// <summary>
        /// Returns the index of the current active control.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), System.ComponentModel.Browsable(false)]
        public int ActiveControlIndex
        {
            get
            {
                return activeControlIndex;
            }
            // An index outside 0 to controlCount-1 is ignored, because SwitchControl returns false
            // and that result is dropped here.
            set
            {
                SwitchControl(value);
            }
        }

        public string TitleText
        {
            get { return string.Empty; }
            set { }
        }

        private bool showTitles;
        public bool ShowTitles
        {
            get { return showTitles; }
            set
            {
                showTitles = value;
                TitleText = showTitles ? ((ToggleButton)controller.iconsPanel.Children[ActiveControlIndex]).ToolTip.ToString() : string.Empty;
            }
        }

        /// <summary>
        /// Backing delegate for IconClicked. icon_Click invokes it after attempting the switch,
        /// even when the clicked button was already the active one.
        /// </summary>
        private EventHandler tool_Click;
        
        public event EventHandler IconClicked
        {
            add
            {
                tool_Click += value;
            }
            remove
            {
                tool_Click -= value;
            }
        }
        
        public SwitchableControlsPanel()
        {
            // The lookups use "as", so a missing key or an entry of another type leaves the style
            // null.
            ResourceDictionary dict = SkinManager.GetDictionary("Styles");

            buttonStyle = dict["ToolBarButtonStyle"] as Style;
            imageStyle = dict["ToolBarIconStyle"] as Style;

            contentPanel = new Panel();
            contentPanel.Dock = DockStyle.Fill;

            controller = new SwitchableControlPanelDash();
            System.Windows.Forms.Integration.ElementHost elementHost1 = new System.Windows.Forms.Integration.ElementHost();            
            elementHost1.Child = controller;
            elementHost1.Dock = DockStyle.Top;
            // AutoSize lets the host take its height from the WPF dash content.
            elementHost1.AutoSize = true;

            // The Fill panel is added before the Top-docked host. WinForms docks the later-added
            // host first, so the host takes its strip at the top and the content panel fills the
            // rest.
            this.Controls.Add(contentPanel);
            this.Controls.Add(elementHost1);
        }

        #region Controls

        public void InitializeControls(Control[] theControls, string[] titles, Icon[] icons)
        {
            // The overloads without active pass -1, which the full overload replaces with 0; those
            // without an owner pass null.
            InitializeControls(null, theControls, titles, icons, -1);
        }

        public void InitializeControls(Control[] theControls, string[] titles, Icon[] icons, int active)
        {
            InitializeControls(null, theControls, titles, icons, active);
        }

        public void InitializeControls(object theOwner, Control[] theControls, string[] titles, Icon[] icons)
        {
            InitializeControls(theOwner, theControls, titles, icons, -1);
        }

        public void InitializeControls(object theOwner, Control[] theControls, string[] titles, Icon[] icons, int active)
        {
            // A null or empty array returns before Reset, so the currently registered controls
            // stay in place.
            if (ArrayUtil.IsNullOrEmpty(theControls))
            {
                return;
            }

            // Titles are required and must match theControls in length. Icons are optional, but if
            // given they must match too. The exception is thrown before Reset, so nothing changes
            // on bad input.
            if (titles == null || titles.Length != theControls.Length || (icons != null && icons.Length != theControls.Length))
            {
                throw new ArgumentException();
            }
            
            Reset();
            // Set after Reset, because Reset clears owner.
            owner = theOwner;
            int cCount = 0;

            ArrayList controlList = new ArrayList();

            // Null entries are skipped, so positions in _availableControls are compacted.
            // titles[i] and icons[i] still use the original index i, but active refers to the
            // compacted list: with {A, null, B}, active 1 selects B.
            for (int i = 0; i < theControls.Length; i++)
            {
                if (theControls[i] != null && theControls[i] != null)
                {
                    contentPanel.Controls.Add(theControls[i]);
                    controlList.Add(theControls[i]);
                    // Every control starts hidden and fills the content panel; only the active one
                    // is made visible at the end.
                    theControls[i].Visible = false;
                    theControls[i].Dock = DockStyle.Fill;

                    // Buttons are created only when icons are supplied; without icons, the index
                    // checks further down find no buttons.
                    if (icons != null && icons.Length > 0)
                    {
                        Image img = new Image();
                        img.Source = WPFUtil.CreateBitmapSource(icons[i].ToBitmap());

                        ToggleButton btn = new ToggleButton();
                        btn.Content = img;
                        btn.Style = buttonStyle;
                        img.Style = imageStyle;

                        // The button name is "Button" plus the title with spaces removed, for
                        // example "Bar Chart" becomes "ButtonBarChart".
                        string btnName = "Button" + titles[i];
                        string[] btnNameSplit = btnName.Split(' ');
                        string btnNameUpdated = "";
                        for (int j=0; j<btnNameSplit.Length; j++)
                        {
                            btnNameUpdated = btnNameUpdated + btnNameSplit[j];
                        }
                        // The Tag links the button to its control; icon_Click, SwitchControl and
                        // ToggleButtonForChartType all read it.
                        btn.Tag = theControls[i];
                        btn.Name = btnNameUpdated;

                        btn.ToolTip = titles[i];
                        btn.Click += new RoutedEventHandler(icon_Click);
                        btn.IsChecked = false;

                        controller.iconsPanel.Children.Add(btn);
                    }

                    theControls[i].CreateControl();

                    cCount++;
                }
            }

            // When every entry was null, Reset has already cleared the old state, so the panel
            // ends up with no controls and no active control.
            if (cCount == 0)
            {
                _availableControls = new Control[0];
                controlCount = 0;
                return;
            }

            _availableControls = controlList.ToArray(typeof(Control)) as Control[];
            controlCount = cCount;                      

            // An out-of-range active falls back to the first control: -1, or 5 with 3 controls,
            // both become 0.
            if (active < 0 || active >= cCount)
            {
                active = 0;
            }

            TitleText = (ShowTitles) ? titles[active] : string.Empty;

            // set the active toggle button GUI to checked state
            if (controller.iconsPanel.Children.Count > active)
            {
                ToggleButton btn = controller.iconsPanel.Children[active] as ToggleButton;
                if (btn != null)
                {
                    btn.IsChecked = true;
                }
            }

            // The active fields are set directly rather than through SwitchControl, so no
            // ControlSelectionChanged event fires during initialization.
            activeControlIndex = active;
            activeControl = _availableControls[active];
            activeControl.Visible = true;
        }

        /// <summary>
        /// Enables or disables switching buttons whose Tag's exact runtime type equals chartType;
        /// subclasses do not match. Buttons on the tools panel are not visited.
        /// </summary>
        public void ToggleButtonForChartType(Type chartType, bool enabled)
        {
            foreach (UIElement element in controller.iconsPanel.Children)
            {
                ButtonBase button = element as ButtonBase;
                if (button != null)
                {
                    Type type = button.Tag.GetType();
                    if (type == chartType)
                    {
                        button.IsEnabled = enabled;
                    }                
                }
            }
        }

        /// <summary>
        /// appends controls to the end of controls array.
        /// </summary>
        /// <param name="theControls"></param>
        /// <param name="titles"></param>
        /// <param name="icons"></param>
        /// <returns>true if at least one control was not in the controls array and was added</returns>
        public bool AppendControls(Control[] theControls, string[] titles, Icon[] icons)
        {
            // A control already registered (compared with Equals) is skipped. Each new control
            // always gets a button here, using icons[i] and titles[i] at the supplied index.
            int cCount = 0;
            ArrayList controlList = new ArrayList();

            for (int i = 0; i < theControls.Length; i++)
            {
                bool controlFound = false;
                for(int j=0; j<controlCount;j++)
                {
                    if (_availableControls[j].Equals(theControls[i]))
                    {
                        controlFound = true;
                        break;
                    }
                }
                if (!controlFound && theControls[i] != null && theControls[i] != null)
                {
                    contentPanel.Controls.Add(theControls[i]);
                    controlList.Add(theControls[i]);
                    theControls[i].Visible = false;
                    theControls[i].Dock = DockStyle.Fill;
                    
                        Image img = new Image();
                        img.Source = WPFUtil.CreateBitmapSource(icons[i].ToBitmap());

                        ToggleButton btn = new ToggleButton();
                        btn.Content = img;
                        btn.Style = buttonStyle;
                        img.Style = imageStyle;

                        // Here the title comes first: "Pie Chart" becomes "PieChartButton".
                        string btnName = titles[i] + "Button";
                        string[] btnNameSplit = btnName.Split(' ');
                        string btnNameUpdated = "";
                        for (int j = 0; j < btnNameSplit.Length; j++)
                        {
                            btnNameUpdated = btnNameUpdated + btnNameSplit[j];
                        }
                        btn.Tag = theControls[i];
                        btn.Name = btnNameUpdated;

                        btn.ToolTip = titles[i];
                        btn.Click += new RoutedEventHandler(icon_Click);
                        btn.IsChecked = false;

                        controller.iconsPanel.Children.Add(btn);
                    

                    theControls[i].CreateControl();

                    cCount++;
                }
            }

            if (cCount == 0)
            {
                return false;
            }

            // Builds a larger array with the old entries first and the new ones after them. For
            // example, 3 registered plus 2 new gives 5 entries, with the new ones at indices 3 and
            // 4.
            Control[] old = _availableControls;
            _availableControls = new Control[controlCount + cCount];

            int j1 = 0;
            for (; j1 < controlCount; j1++)
            {
                _availableControls[j1] = old[j1];
            }

            for (int k = 0; k < cCount; k++)
            {
                _availableControls[j1] = controlList[k] as Control;
                j1++;
            }

            controlCount = controlCount + cCount;

            // Selects the first supplied control, whether it was newly added or already
            // registered. If that entry is null, the lookup fails and the selection stays as it
            // is.
            SwitchControl(theControls[0]);
            return true;
        }

        /// <summary>
        /// Checks whether the supplied control is contained in the array.
        /// </summary>
        /// <param name="theControl"></param>
        /// <returns></returns>
        public bool ContainsControl(Control theControl)
        {
            // Compares by reference across the whole array length, not just controlCount.
            for (int i = 0; i < _availableControls.Length; i++)
            {
                if (theControl == _availableControls[i])
                {
                    return true;
                }
            }
            return false;
        }

        public void Reset()
        {
            // Controls are only removed from the content panel, not disposed. Buttons on the tools
            // panel are left in place.
            for (int i = 0; i < controlCount; i++)
            {
                if (_availableControls[i] != null)
                {
                    contentPanel.Controls.Remove(_availableControls[i]);
                }
            }
            // resets the icons panel
            controller.iconsPanel.Children.Clear();

            TitleText = string.Empty;
            // With controlCount at 0, every loop bounded by it sees no controls, even though the
            // old array is still referenced.
            controlCount = 0;
            activeControl = null;
            activeControlIndex = 0;
            owner = null;
        }

        #endregion

        #region private methods

        private void icon_Click(object sender, EventArgs e)
        {
            // A sender that is not a ButtonBase skips the switch, but IconClicked still fires.
            ButtonBase me = sender as ButtonBase;
            if (me != null)
            {
                SwitchControl(me.Tag as Control);
            }

            // fire tool click event
            if (tool_Click != null)
            {
                tool_Click(this, EventArgs.Empty);
            }
        }

        public bool SwitchControl(Control theControl)
        {
            // Linear search by reference over the registered controls; if the control is not
            // found, this returns false without switching.
            int index = -1;
            for (int i = 0; i < controlCount; i++)
            {
                if (_availableControls[i] == theControl)
                {
                    index = i;
                    break;
                }
            }

            return (index != -1) && SwitchControl(index);
        }

        public bool SwitchControl(int controlIndex)
        {
            // Returns false for an index outside the registered range, leaving the state
            // unchanged.
            if (controlIndex < 0 || controlIndex >= controlCount)
            {
                return false;
            }
            
            // Clicking a WPF ToggleButton flips its IsChecked, so clicking the active button would
            // uncheck it. This branch checks it again and returns true without raising
            // ControlSelectionChanged. With one control, the only valid index is the active one.
            if(activeControl != null && (ControlCount == 1 || controlIndex == activeControlIndex))
            {
                ToggleButton btn = (controller.iconsPanel.Children.Count > activeControlIndex) ? controller.iconsPanel.Children[ActiveControlIndex] as ToggleButton : null;
                if (btn != null)
                {
                    btn.IsChecked = true;
                }                
                return true;
            }

            Control theControl = _availableControls[controlIndex];

            if (theControl != null && activeControl != theControl)
            {
                string title = "";
                // Visits every button so that exactly the one whose Tag matches is checked. The
                // title is taken from that button's tooltip.
                foreach (UIElement element in controller.iconsPanel.Children)
                {
                    ToggleButton btn = element as ToggleButton;
                    if (btn != null)
                    {
                        if ((btn.Tag as Control) == theControl)
                        {
                            btn.IsChecked = true;
                            title = btn.ToolTip.ToString();
                        }
                        else
                        {
                            btn.IsChecked = false;
                        }                        
                    }
                }
                
                // switch the panels
                for (int i = 0; i < controlCount; i++)
                {
                    // Shows the chosen control and hides every other registered control in a
                    // single pass.
                    _availableControls[i].Visible = _availableControls[i] == theControl;                    
                }
                
                TitleText = ShowTitles ? title : string.Empty;

                // The new state is stored before the event fires, so handlers that read
                // TheActiveControl or ActiveControlIndex see the new selection.
                activeControl = theControl;
                activeControlIndex = controlIndex;

                // fire event
                if (ControlSelectionChanged != null)
                {
                    ControlSelectionChanged(this, EventArgs.Empty);
                }
            }
            return true;
        }

        /// <summary>
        /// Wraps the bitmap in a WPF Image inside a new toggle button. The click handler is
        /// optional, and the overload below applies styling and adds the button.
        /// </summary>
        public void AddToolButton(string name, string tooltip, System.Drawing.Bitmap icon, RoutedEventHandler handler)
        {
            Image img = new Image();            
            img.Source = WPFUtil.CreateBitmapSource(icon);

            ToggleButton btn = new ToggleButton();            
            btn.Name = name;
            btn.ToolTip = tooltip;
            btn.Content = img;

            if (handler != null)
            {
                btn.Click += handler;
            }

            AddToolButton(btn);
        }

        /// <summary>
        /// Tool buttons go on toolsPanel with no Tag, so SwitchControl and ToggleButtonForChartType
        /// never touch them.
        /// </summary>
        public void AddToolButton(ButtonBase button)
        {
            button.Style = buttonStyle;
            // Keeps the tooltip visible when the button is disabled.
            button.SetValue(ToolTipService.ShowOnDisabledProperty, true);

            Image img = button.Content as Image;
            if (img != null)
            {
                img.Style = imageStyle;
            }

            controller.toolsPanel.Children.Add(button);
        }

        #endregion

    }
}
