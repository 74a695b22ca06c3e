/*
 * Backs a toolbar button: the constructors store name, tooltip, a WPF bitmap made from the icon,
 * and an optional click handler. RaiseClick fires Click with event args that carry this view
 * model, and the base class's apply hook reaches the same subscribers with a null sender.
 */
using System;
using System.Drawing;

namespace ValbeVio.MainGUI.ViewModels.UIViewModels {
    public class ButtonViewModel : UIItemViewModel {
        public event EventHandler<ToolBarButtonEventArgs> Click;

        public ButtonViewModel(UIItemID id, string name, string tooltip,
                          Bitmap icon=null,
                          EventHandler<ToolBarButtonEventArgs> onClick = null,
                          UIItemEnabledState enabledFlags = UIItemEnabledState.AllViewModes,
                          bool isSupport = false) : base(id, enabledFlags,isSupport) {
            Name = name;
            ToolTip = tooltip;
            if (icon != null) {
                // Icon is assigned only when a bitmap is given, so icon-less buttons keep whatever
                // the base leaves.
                Icon = Presentation.Support.WPFUtil.CreateBitmapSource(icon);
            }
            if(onClick!=null) {
                Click += onClick;
            }
        }

        /// <summary>
        /// Icon-only form: name and tooltip are passed as null.
        /// </summary>
        public ButtonViewModel(UIItemID id, Bitmap icon,
                               UIItemEnabledState enabledFlags = UIItemEnabledState.AllViewModes,
                               bool isSupport = false) : this(id, null, null, icon, null, enabledFlags,isSupport) { }

        public virtual void RaiseClick(object sender) {
            // Copying to a local keeps the null check and the call on the same delegate even if a
            // handler unsubscribes in between.
            var handler = Click;
            if (handler != null) {
                handler(sender, new ToolBarButtonEventArgs(this));
            }
        }

        protected override void apply() {
            RaiseClick(null);
        }
    }

    public class ToolBarButtonEventArgs : EventArgs {
        public ButtonViewModel ViewModel { get; private set; }

        public ToolBarButtonEventArgs(ButtonViewModel viewModel){
            ViewModel = viewModel;
        }
    }
}
