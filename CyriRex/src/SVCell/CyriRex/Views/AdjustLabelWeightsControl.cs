/*
 * A user control that builds its own children in code: a checkbox, a two-column grid of labels and
 * weights, and an alpha label with a numeric box. The owner fills and reads these through the
 * exposed properties.
 */
using System.Windows.Forms;

namespace SVCell.CyriRex.Views
{
	/// <summary>
	/// Per-label weighting factors of a decision tree (label and weight columns), the switch that applies
	/// them and the tree's alpha (-0.5 to 0.5); the decision wizard fills and reads it.
	/// </summary>
	public class AdjustLabelWeightsControl : UserControl
	{
		/// <summary>
		/// The control creates and owns these children; callers reach them through the read-only
		/// properties below.
		/// </summary>
		private readonly CheckBox adjustWeightsCheckBox = new CheckBox();
		private readonly DataGridView adjustWeightsDataGridView = new DataGridView();
		private readonly Label alphaLabel = new Label();
		private readonly NumericUpDown alphaNumericUpDown = new NumericUpDown();

		public AdjustLabelWeightsControl()
		{
			adjustWeightsCheckBox.Text = "Adjust label weights";
			adjustWeightsCheckBox.Dock = DockStyle.Top;
			adjustWeightsDataGridView.Columns.Add( "Label", "Label" );
			adjustWeightsDataGridView.Columns.Add( "Weight", "Weight" );
			// Only the Weight column can be edited, because the label names come from the caller.
			adjustWeightsDataGridView.Columns[0].ReadOnly = true;
			// Rows can't be added or deleted, so the grid keeps exactly the labels the caller put
			// in.
			adjustWeightsDataGridView.AllowUserToAddRows = false;
			adjustWeightsDataGridView.AllowUserToDeleteRows = false;
			adjustWeightsDataGridView.Dock = DockStyle.Top;
			adjustWeightsDataGridView.Height = 100;
			alphaLabel.Text = "Alpha";
			alphaLabel.Dock = DockStyle.Top;
			// Alpha stays between -0.5 and 0.5 and steps by 0.05 with two decimals, e.g. 0.10,
			// 0.15.
			alphaNumericUpDown.Minimum = -0.5m;
			alphaNumericUpDown.Maximum = 0.5m;
			alphaNumericUpDown.DecimalPlaces = 2;
			alphaNumericUpDown.Increment = 0.05m;
			alphaNumericUpDown.Dock = DockStyle.Top;
			// With Top docking, the control added last sits highest. Adding them in reverse
			// therefore stacks checkbox, grid, alpha label and alpha box from the top down.
			Controls.Add( alphaNumericUpDown );
			Controls.Add( alphaLabel );
			Controls.Add( adjustWeightsDataGridView );
			Controls.Add( adjustWeightsCheckBox );
		}

		public CheckBox AdjustWeightsCheckBox { get { return adjustWeightsCheckBox; } }

		public DataGridView AdjustWeightsDataGridView { get { return adjustWeightsDataGridView; } }

		public NumericUpDown AlphaNumericUpDown { get { return alphaNumericUpDown; } }

		/// <summary>
		/// The setter shows or hides the alpha label and its box together; the getter reads only
		/// the box's visibility.
		/// </summary>
		public bool AlphaValueVisible
		{
			get { return alphaNumericUpDown.Visible; }
			set { alphaNumericUpDown.Visible = alphaLabel.Visible = value; }
		}
	}
}
