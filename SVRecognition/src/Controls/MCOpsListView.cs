/*
 * Attaches the design form's shared icon list to the operations list view, so rows can show icons
 * by key.
 */
#region

using System.Windows.Forms;

#endregion

namespace ValbeVio.SVRecognition.Controls
{
	public partial class MCOpsListView : UserControl
	{
		#region Constructors

		public MCOpsListView()
		{
			InitializeComponent();

            this.opsList.SmallImageList = ((DesignForm)SVRecognition.Instance.DesignForm).iconsImageList;
		}

		#endregion
	}
}
