namespace ValbeVio.Presentation.Controls
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for TabControlBottom.xaml
    /// </summary>
    public partial class TabControlBottom : TabControl
    {
        /// <summary>
        /// Tab control type whose XAML declares no content or style of its own.
        /// </summary>
        public TabControlBottom()
        {
            this.InitializeComponent();
        }
    }
}
