/*
 * Backs a measurement-update view with a RecognitionFrame. The chosen procedure is kept in the
 * frame's MaskProcedureGuid, and the recipe list is loaded on first use and cached. UpdateNow
 * re-measures frames through the gallery's mask edit tool.
 */
using DravoNia.Recipe;
using System;
using System.Collections.Generic;
using ValbeVio.MainGUI.Views.Imaging;

using ValbeVio.MainGUI;
using ValbeVio.Presentation.Interfaces;
using ValbeVio.RalnoTec.ViewModels;
using ValbeVio.RalnoTec.Tools.MaskEditTool;
using WinFormsBitmap = System.Windows.Media.Imaging.WriteableBitmap;
using ValbeVio.SVMeasurement.WizardRecipes;

namespace ValbeVio.RalnoTec.ViewModels {
	public class MaskMeasurementUpdateViewModel : IMeasurementUpdateViewModel {
		
		/// <summary>
		/// Stays null until Recipes is first read; after that the same list is returned.
		/// </summary>
		private List<Tuple<string, IRecipe>> recipesCached = null;
		
		private RecognitionFrame myFrame;
		
		public MaskMeasurementUpdateViewModel(RecognitionFrame inputRF)
		: base() {
			myFrame = inputRF;
		}
		
		public string SelectRecipeLabel { get { return "Procedure To Use:"; } }
		
		public System.Guid ProcedureGuid {
			get { if (myFrame.MaskProcedureGuid != Guid.Empty) { return myFrame.MaskProcedureGuid; }
				else { return Guid.Empty; }
			}
			set { myFrame.MaskProcedureGuid = value; }
		}
		
		/// <summary>
		/// Reads and writes the same frame field as ProcedureGuid.
		/// </summary>
		public System.Guid LastSelectedGuid { get { return myFrame.MaskProcedureGuid; } set { myFrame.MaskProcedureGuid = value; } }
		
		public List<Tuple<string, IRecipe>> Recipes {
			get { if (recipesCached == null) { recipesCached = FieldManagement.GetRecipesInProcedures<WizardMeasurementRecipe>(true); }
				  return recipesCached; }
		}
		
		public void UpdateNow() {
			ValbeVio.RalnoTec.Tools.MaskEditTool.MaskEditTool tool = this.myFrame.Gallery.GetTool<MaskEditTool>();
			// Without a mask edit tool in the gallery, nothing is re-measured.
			if (tool == null) {return;}
			
			MaskEditUtil.RemeasureFrames(tool, ProcedureGuid);
		}
	}
}
