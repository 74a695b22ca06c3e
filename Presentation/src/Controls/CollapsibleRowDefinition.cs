/*
 * A grid row that can collapse to zero height and later return to the height it had, keeping that
 * old height in a dependency property.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValbeVio.Presentation.Controls
{
    public partial class CollapsibleRowDefinition : RowDefinition
    {
        public static readonly DependencyProperty SavedHeightProperty = DependencyProperty.Register("SavedHeight", typeof(GridLength), typeof(RowDefinition));
        public static readonly DependencyProperty MinimizedProperty = DependencyProperty.Register("Minimized", typeof(bool), typeof(RowDefinition));

        public CollapsibleRowDefinition()
        {
            InitializeComponent();
        }

        public GridLength SavedHeight
        {
            get { return (GridLength)this.GetValue(SavedHeightProperty); }
            set { this.SetValue(SavedHeightProperty, value); }
        }

        public bool Minimized
        {
            get { return (bool)this.GetValue(MinimizedProperty); }
            set {  
                // Setting the current value again returns here, so a second collapse cannot
                // overwrite SavedHeight with the zero height.
                if (value == Minimized)
                {
                    return;
                }

                if (Minimized)
                {
                    this.Height = SavedHeight;
                }
                else
                {
                    // Collapsing stores the live height first: a row of 2* saves 2* and becomes 0,
                    // and restoring puts 2* back.
                    SavedHeight = this.Height;
                    var height = new GridLength(0);
                    this.Height = height;
                }

                this.SetValue(MinimizedProperty, value);
            }
        }
    }
}
