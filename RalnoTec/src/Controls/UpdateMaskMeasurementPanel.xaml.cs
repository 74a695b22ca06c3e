#region Using Directives

using System;
using System.Windows.Forms;
using System.Collections.Generic;

using MainGUI = ValbeVio.MainGUI;
using SVMeasurement = ValbeVio.SVMeasurement;

using DravoNia.Utility;
using DravoNia.Recipe;

#endregion

namespace ValbeVio.RalnoTec.Controls
{
	public class UpdateMaskMeasurementPanel : MainGUI.Controls.UpdateMeasurementsPanel
	{
		#region Constructors

		public UpdateMaskMeasurementPanel( MainGUI.Views.Imaging.RecognitionFrame rframe)
			: base( rframe )
		{
			// The selection is cleared before PopulateProcedureSelections fills the choices.
			this.validProceduresComboBox.SelectedIndex = -1;
			this.PopulateProcedureSelections();
			// The checkbox starts checked only when the frame already has a mask procedure stored.
			this.updateMeasCheckBox.Checked = this.lastSelectedGuid != Guid.Empty;
		}

		#endregion

		protected override Guid procedureGuid
		{
			get
			{
				// Both branches return the stored Guid, so Guid.Empty is returned when none is
				// set.
				if (myFrame.MaskProcedureGuid != Guid.Empty)
				{
					return myFrame.MaskProcedureGuid;
				}
				else
				{
					return Guid.Empty;
				}
			}
			set
			{
				// This setter and lastSelectedGuid share the same frame field, so setting either
				// one changes both.
				myFrame.MaskProcedureGuid = value;
			}
		}

		/// <summary>
		/// A Guid representing the procedure that was last selected for the current frame.
		/// </summary>
		protected override Guid lastSelectedGuid
		{
			get { return myFrame.MaskProcedureGuid; }
			set { myFrame.MaskProcedureGuid = value; }
		}

		/// <summary>
		/// The recipes from which this frame type gets it's choices.
		/// The string will be displayed in the combo box and the IRecipe will be saved to attach to the ROIFeature.
		/// If null or empty then no combo-box will be displayed.
		/// </summary>
		protected override List<Tuple<string, IRecipe>> Recipes
		{
			get { return MainGUI.FieldManagement.GetRecipesInProcedures<SVMeasurement.WizardRecipes.WizardMeasurementRecipe>( true ); }
		}
		protected override void updateNowButton_Click( object sender, EventArgs e )
		{
			Tools.MaskEditTool.MaskEditTool rdTool = myFrame.Gallery.GetTool<Tools.MaskEditTool.MaskEditTool>();
			// Without a mask edit tool in the gallery, the click does nothing.
			if (rdTool == null)
            {
                return;
            }

			// The current procedure Guid is passed even when it is Guid.Empty.
			Tools.MaskEditTool.MaskEditUtil.RemeasureFrames( rdTool, this.procedureGuid );
		}
	}
}
