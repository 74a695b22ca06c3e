/*
 * Check-style toolbar item: apply flips IsChecked. Each real change raises a property-change
 * notification and then the IsCheckedChanged event, which carries this view model. When the item
 * is built from a bitmap, ToggledIcon starts as the same image as Icon.
 */
using System;
using System.Drawing;
using SVCell.Kernel;
using ValbeVio.Presentation.Support;
using SVCell.Service;
using SVCell.Service.Concrete;
using Support;
using System.Windows.Media;

namespace ValbeVio.MainGUI.ViewModels.UIViewModels
{
    public class ToggleButtonViewModel : UIItemViewModel
    {
        private bool isChecked;

        public ImageSource ToggledIcon
        {
            get
            {
                return this.toggledIcon;
            }

            set
            {
                if (this.toggledIcon != value)
                {
                    this.toggledIcon = value;
                    this.OnPropertyChanged("ToggledIcon");
                }
            }
        }

        public override bool IsChecked
        {
            get
            {
                return this.isChecked;
            }

            set
            {
                // Assigning the current value does nothing, so IsCheckedChanged fires only on a
                // real change and only after the notification.
                if (this.isChecked != value)
                {
                    this.isChecked = value;
                    this.OnPropertyChanged("IsChecked");

                    if (this.IsCheckedChanged != null)
                    {
                        this.IsCheckedChanged(this, new ToggleButtonEventArgs(this));
                    }
                }
            }
        }

        private ImageSource toggledIcon;

        public event ToggleButtonPropertyChanged IsCheckedChanged;

        public ToggleButtonViewModel(UIItemID id, UIItemEnabledState enabledFlags = UIItemEnabledState.AllViewModes, Boolean isSupport = false)
            :
            base(id, enabledFlags, isSupport)
        { }

        public ToggleButtonViewModel(UIItemID id, System.Drawing.Bitmap icon, UIItemEnabledState enabledFlags = UIItemEnabledState.AllViewModes, Boolean isSupport = false)
            : this(id, enabledFlags, isSupport)
        {
            // The System.Drawing bitmap is converted to a WPF image once; both icons share that
            // image until ToggledIcon is set separately.
            this.Icon = WPFUtil.CreateBitmapSource(icon);
            this.ToggledIcon = this.Icon;
        }

        protected override void apply()
        {
            this.IsChecked = !this.IsChecked;
        }

        /// <summary>
        /// Re-raises IsChecked after the base refresh, so bound controls re-read the state even
        /// though it did not change.
        /// </summary>
        public override void RefreshProperties()
        {
            base.RefreshProperties();
            this.OnPropertyChanged("IsChecked");
        }
    }

    public class ToggleButtonEventArgs : EventArgs
    {
        public ToggleButtonViewModel ViewModel { get; private set; }
        public ToggleButtonEventArgs(ToggleButtonViewModel toggleButton)
        {
            this.ViewModel = toggleButton;
        }
    }
}
