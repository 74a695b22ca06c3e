/*
 * Event data that names a recipe by its Name and runtime type, so that LookupRecipe can later
 * fetch the live instance through ObjectManager instead of holding the recipe itself.
 */
using System;
using DravoNia.Recipe;

namespace ValbeVio.MainGUI.Modules {
	/// <summary>
	///		Contains state information for and event which is raised when Recipe is executed.
	/// </summary>
	[Serializable]
	public class RecipeExecutionEventArgs : EventArgs, ICloneable {
		#region Field


		/// <summary>
		/// Public, mutable fields; Clone copies both into a new instance.
		/// </summary>
		public string RecipeName;
		public Type RecipeType;
		#endregion

		#region Constructors
		/// <summary>
		/// Reads Name and GetType from the recipe, so a null recipe throws NullReferenceException.
		/// </summary>
		public RecipeExecutionEventArgs(IRecipe recipe) {
			RecipeName = recipe.Name;
			RecipeType = recipe.GetType();
		}
		public RecipeExecutionEventArgs(string recipeName, Type recipeType) {
			RecipeName = recipeName;
			RecipeType = recipeType;

		}
		#endregion

		#region Functions
		public override string ToString() {
			string recipeString = string.Format("Execute Recipe: {0}", (RecipeName != null ? RecipeName : "<None>"));
            return recipeString;
		}

		/// <summary>
		/// Returns null when Find yields an object that is not an IRecipe.
		/// </summary>
		public IRecipe LookupRecipe() {
				return ObjectManager.Instance.Find(RecipeType, RecipeName) as IRecipe;
		}

		public object Clone() {
			RecipeExecutionEventArgs e = new RecipeExecutionEventArgs(this.RecipeName, this.RecipeType);
			return e;
		}
		#endregion
	}
}
