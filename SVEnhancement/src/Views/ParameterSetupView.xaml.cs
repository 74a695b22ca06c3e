/*
 * A WPF view for setting up one EnhancementOpViewModel, which serves as its DataContext. Two bool
 * dependency properties control metadata display and toggling. Both default to false and are
 * switched on in the constructor only when Settings.IsSupportLicensed is true. An undo handler
 * reverts a single parameter.
 */
using System.Windows;
using System.Windows.Input;
using DravoNia.Modeling.Documentation;
using ValbeVio.SVEnhancement.ViewModels.ParameterViewModels;
using ValbeVio.SVEnhancement.ViewModels;
using ValbeVio.MainGUI;

namespace ValbeVio.SVEnhancement.Views
{
    /// <summary>
    /// Interaction logic for ParameterSetupView.xaml
    /// </summary>
    [Spec( 574 )]
    public partial class ParameterSetupView
    {
        public bool DisplayMetadata
        {
            get { return (bool)this.GetValue( DisplayMetadataProperty ); }
            set { this.SetValue( DisplayMetadataProperty, value ); }
        }
        public static readonly DependencyProperty DisplayMetadataProperty =
            DependencyProperty.Register( "DisplayMetadata", typeof( bool ), typeof( ParameterSetupView ), new UIPropertyMetadata( false ) );

        public bool IsMetadataToggleable
        {
            get { return (bool)this.GetValue( IsMetadataToggleableProperty ); }
            set { this.SetValue( IsMetadataToggleableProperty, value ); }
        }
        public static readonly DependencyProperty IsMetadataToggleableProperty =
            DependencyProperty.Register( "IsMetadataToggleable", typeof( bool ), typeof( ParameterSetupView ), new UIPropertyMetadata( false ) );

        /// <summary>
        /// Returns null when the DataContext is missing or of another type.
        /// </summary>
        public EnhancementOpViewModel ViewModel
        {
            get { return this.DataContext as EnhancementOpViewModel; }
            set { this.DataContext = value; }
        }

        public ParameterSetupView()
        {
            // The values are set before InitializeComponent, and only when licensed; otherwise
            // both keep their registered default of false.
            if( Settings.IsSupportLicensed )
            {
                this.SetValue( IsMetadataToggleableProperty, true );
                this.SetValue( DisplayMetadataProperty, true );
            }

            InitializeComponent();
        }

        private void Undo_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Only a ParameterViewModelBase command parameter is reverted; a null or other
            // parameter makes the command do nothing.
            if (e.Parameter is ParameterViewModelBase)
            {
                ParameterViewModelBase param = (e.Parameter as ParameterViewModelBase);
                param.Revert();
            }
        }
    }
}
