using System;
using System.Windows.Controls;
using DevComponents.DotNetBar;
using Microsoft.Win32;
using ValbeVio.MainGUI;
using DravoNia.Modeling;
using DravoNia.Recipe;
using DravoNia.Utility;

namespace ValbeVio.SVRecipeExecutor
{
	//Enumeration of license checking state.
	public enum HaspCheckState
	{
		/// <summary>
		/// Member order sets the numeric values, so new states go at the end.
		/// </summary>
		LIC_STATUS_UNKNOWN,    // Unknown state
		LIC_STATUS_NG,         // License is invalid
		LIC_STATUS_OK,         // License is valid
		LIC_STATUS_CHECKING,   // Licese auth checking is running
		LIC_STATUS_REQUEST    // Request licese auth checking
		,LIC_STATUS_LIB_NG    // Library Load Error 
		,LIC_STATUS_EXIT      // Force Exit
	}



	public static class SVRecipeExecutorUtility
	{
		/// <summary>
		/// Get the application name in the recipe, or default name if there's no application name in the recipe.
		/// </summary>
		/// <param name="sourceRecipe">The recipe.</param>
		/// <returns>String of the application name.</returns>
		public static string GetMainText(IRecipe sourceRecipe)
		{
			// An empty application name falls back to the recipe name; a null name is returned as
			// is.
			return (sourceRecipe.ApplicationName == "" ? sourceRecipe.Name : sourceRecipe.ApplicationName);
		}
	}
}
