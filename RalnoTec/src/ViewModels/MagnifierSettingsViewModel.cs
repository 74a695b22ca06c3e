using ValbeVio.MainGUI.Examination.Magnifier;
using DravoNia.Utility;
using DravoNia.Modeling.Documentation;

namespace ValbeVio.RalnoTec.ViewModels
{
	/// <summary>
	/// VM for what is displayed in the Settings box for the MagnifierTool
	/// </summary>
	[Spec( 284 )]
	[Spec( 286 )]
	[Spec( 288 )]
	public class MagnifierSettingsViewModel : ViewModelBase
	{
		/// <summary>
		/// Every property reads and writes this tool, so it must be set before any binding happens.
		/// </summary>
		private MagnifierTool tool;

		/// <summary>
		/// The size of the effetc. Used to bind to the tool type combo box
		/// </summary>
		public MagnifierSize Size
		{
			get
			{
				return tool.MagSize;
			}
			set
			{
				// An unchanged value returns early so no change notice is raised.
				if (tool.MagSize == value)
					return;
				tool.MagSize = value;

				this.OnPropertyChanged( "Size" );
			}
		}

		/// <summary>
		/// The shape of the effect. Used to bind to the ToolType ComboBox.
		/// </summary>
		public MagnifyingCursorType Shape
		{
			get
			{
				return tool.MagType;
			}
			set
			{
				if (tool.MagType == value)
					return;
				tool.MagType = value;

				this.OnPropertyChanged( "Shape" );
			}
		}

		public float ScaleFactor
		{
			get
			{
				return tool.ScaleFactor;
			}
			set
			{
				// Exact float comparison; any different value, however small, counts as a change.
				if (tool.ScaleFactor == value)
				{
					return;
				}
				tool.ScaleFactor = value;
				
				this.OnPropertyChanged("ScaleFactor");
			}
		}

		public MagnifierSettingsViewModel( MagnifierTool model )
		{
			this.tool = model;
		}
	}
}
