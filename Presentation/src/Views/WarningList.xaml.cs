/*
 * Code-behind for a view that exposes a bindable Messages collection of MessageViewModel, so a
 * list of messages can be passed into the control from outside.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ValbeVio.Presentation.ViewModels;
using SVCell.SharedK.Support;
using SVCell.Utilities;
using DravoNia.Utility.MessageAggregation;

namespace ValbeVio.Presentation.Views
{
    public partial class WarningList
    {
        /// <summary>
        /// Registered without metadata, so the default is null and there is no change callback.
        /// </summary>
        public static DependencyProperty MessagesProperty = DependencyProperty.Register("Messages", typeof(IEnumerable<MessageViewModel>), typeof(WarningList));

        /// <summary>
        /// These attributes show the property in designer property grids and serialize its value.
        /// </summary>
        [Description("Messages"),
        Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public IEnumerable<MessageViewModel> Messages
        {
            get { return (IEnumerable<MessageViewModel>)GetValue(MessagesProperty); }
            set { SetValue(MessagesProperty, value); }
        }

        public WarningList()
        {
            InitializeComponent();
        }
    }
}
