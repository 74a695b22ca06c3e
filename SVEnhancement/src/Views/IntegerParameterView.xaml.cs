#region Using Directives

using DravoNia.Modeling.Documentation;
using System.Windows;
using System.Windows.Controls;

#endregion Using Directives

namespace ValbeVio.SVEnhancement.Views
{
    /// <summary>
    /// This class represents an integer parameter view. 
    /// </summary>
    [Spec(DocRecPageModuleConstants.SVPipeline, DocRecPageModuleConstants.ConfigurationofAlgorithm, "v0.6", "3.4.4.6")]
    public partial class IntegerParameterView : UserControl
    {
        /// <summary>
        /// Initializes an instance of the <see cref="IntegerParameterView"/> class.
        /// </summary>
        public IntegerParameterView()
        {
            // Loads the XAML markup for this view. The markup defines no content of its own, so
            // the control stays empty until content or a template is supplied.
            InitializeComponent();
        }
    }
}
