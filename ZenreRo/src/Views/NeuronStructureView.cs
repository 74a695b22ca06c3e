/*
 * A user control whose constructor only runs the designer setup for its 415 x 425 layout.
 */
#region NameSpaces


using System.Windows.Forms;

using DravoNia.Utility;
using DravoNia.Imaging;
using ValbeVio.MainGUI;

using SVCell.ZenreRo.Neuron;
#endregion

namespace SVCell.ZenreRo.Views
{
	public partial class NeuronStructureView : UserControl
	{
		public NeuronStructureView()
		{
			InitializeComponent();
			
		}
		
	}
	
}
