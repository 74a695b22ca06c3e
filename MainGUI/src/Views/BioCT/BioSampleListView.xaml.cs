/*
 * Shows a sample's fields in FieldGrid, with one extra read-only column for each channel of the
 * sample's ChannelGroup. The channel columns are rebuilt whenever the DataContext changes or the
 * ChannelGroup raises any PropertyChanged. Each cell shows the ChannelCompletionIcon template for
 * that channel's entry in the row's Channels.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ValbeVio.MainGUI.ViewModels.BioCT;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Views.BioCT
{
    /// <summary>
    /// Interaction logic for BioSampleListView.xaml
    /// </summary>
    public partial class BioSampleListView : UserControl
    {
        /// <summary>
        /// Looked up once in the constructor. FindResource throws if the key is not found, and the
        /// as cast leaves null if the resource is not a DataTemplate.
        /// </summary>
        private DataTemplate ChannelCompletionIcon;

        public BioSampleListView()
        {
            this.InitializeComponent();
            this.ChannelCompletionIcon = this.FindResource("ChannelCompletionIcon") as DataTemplate;
        }

        #region Public Properties

        public BioSampleViewModel ViewModel
        {
            get
            {
                return this.DataContext as BioSampleViewModel;
            }

            set
            {
                this.DataContext = value;
            }
        }

        #endregion Public Properties

        /// <summary>
        /// Moves the handler from the old sample's ChannelGroup to the new one, so only the current
        /// group triggers rebuilds. The new sample's ChannelGroup must be non-null.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != null && e.OldValue is BioSampleViewModel)
            {
                BioSampleViewModel oldViewModel = e.OldValue as BioSampleViewModel;
                oldViewModel.ChannelGroup.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.channelsChanged);
            }

            if (this.ViewModel != null)
            {
                this.ViewModel.ChannelGroup.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.channelsChanged);
                this.refreshColumns();
            }
        }

        private void channelsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.refreshColumns();
        }

        /// <summary>
        /// Only the columns added here are tracked and removed, so columns declared in XAML stay in
        /// place.
        /// </summary>
        private List<DataGridColumn> columns = new List<DataGridColumn>();
        private void refreshColumns()
        {
            foreach (var x in this.columns)
            {
                this.FieldGrid.Columns.Remove(x);
            }

            this.columns.Clear();

            foreach (var s in this.ViewModel.ChannelGroup.Channels)
            {
                var dgc = this.createColumn(s);
                this.columns.Add(dgc);
                this.FieldGrid.Columns.Add(dgc);
            }
        }

        private DataGridTemplateColumn createColumn(string channelName)
        {
            FrameworkElementFactory element = new FrameworkElementFactory(typeof(ContentControl));
            element.SetValue(ContentControl.ContentTemplateProperty, this.ChannelCompletionIcon);

            // Indexer path into the row's Channels, read once when the cell is created. If the
            // entry cannot be resolved, the cell shows ChannelCompletionType.Missing.
            var valueBinding = new Binding(string.Format("[{0}]", channelName))
            {
                Mode = BindingMode.OneTime,
                FallbackValue = ChannelCompletionType.Missing
            };

            element.SetBinding(ContentControl.ContentProperty, valueBinding);

            FrameworkElementFactory binder = new FrameworkElementFactory(typeof(Border));
            // The Border rebinds its DataContext to the row item's Channels, so the indexer path
            // above resolves against that object.
            binder.SetValue(FrameworkElement.DataContextProperty, new Binding("Channels"));
            binder.AppendChild(element);

            var temp = new DataTemplate();
            temp.VisualTree = binder;

            DataGridTemplateColumn dgc = new DataGridTemplateColumn()
            {
                Header = channelName,
                CellTemplate = temp,
                CanUserResize = false,
                CanUserSort = false,
                IsReadOnly = true
            };

            return dgc;
        }
    }
}
