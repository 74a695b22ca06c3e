#region Namespaces

using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Controls;
using System.Windows.Forms;

using DravoNia.Modeling;
using DravoNia.Imaging;
using DravoNia.Utility;
using ValbeVio.MainGUI.DotNetBar;

#endregion

namespace SVCell.ZenreRo
	{
	public partial class DesignForm : DotNetBarDesignForm
		{
		#region Construction

		/// <summary> Initializes a new instance of the <see cref="DesignForm" />
		/// class </summary>
		public DesignForm ()
			{
			// Creates the DotNetBar manager and the four dock sites it attaches to this form.
			InitializeComponent();
			}

		#endregion

		#region Disposal

		/// <summary> Clean up any resources being used </summary>
		/// <param name="disposing"> true if managed resources should be disposed;
		/// otherwise, false </param>
		protected override void Dispose (bool disposing)
			{
			// components owns the bar manager, so disposing it also releases the manager.
			if (disposing && (components != null))
				{
				components.Dispose();
				}
			base.Dispose(disposing);
			}

		#endregion

		}
	}
