/*
 * Static helpers for the main GUI that find recipes in the explorer's recipe tree and clear
 * analysis results from fields. The recipe lookups search super recipes' promoted lists first,
 * then recipe lists, then standalone recipes of the requested type. As a result, a recipe nested
 * in a procedure is found through, or named after, its container. PromptDeleteFeatures checks
 * whether fields already hold objects, trajectories or measurements and asks the user what to do.
 * On OK or Yes it calls DeleteFeaturesInRange with every flag set. That method gathers features
 * per field, removes them from each field and the object manager, and can drop stored samples.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Recipe;
using SVCell.Configuration;

namespace ValbeVio.MainGUI
{
	public class FieldManagement
	{
		/// <summary>
		/// Edits the caller's list in place. List.Remove drops only the first match, so a name
		/// listed twice keeps one copy, and absent names are ignored.
		/// </summary>
		public static void RemoveUnsuitableTrajectoryFeatures(ref List<String> featList)
		{
			String[] unSuitTrajFeats = { "Object ID", "Predecessor", "Successor", "X", "Y", "State" };

			foreach (String feat in unSuitTrajFeats)
			{
				featList.Remove(feat);
			}
		}

		/// <summary>
		/// Returns (display name, recipe) pairs for recipes of type T. foundModIDs keeps a recipe
		/// already listed under a super recipe from being listed again under a recipe list or as
		/// standalone. IDs are recorded but not checked during the super-recipe pass, so a recipe
		/// in two super recipes appears once for each. Example: super recipe "Proc A" holding
		/// recipe "Seg" yields "Proc A (Seg)", or just "Proc A" when appendRecipeName is false.
		/// </summary>
		public static List<Tuple<string, IRecipe>> GetRecipesInProcedures<T>(bool appendRecipeName = true) 
            where T : IRecipe
		{
			List<Tuple<string, IRecipe>> retVal = new List<Tuple<string, IRecipe>>();
			List<SuperRecipe> superRecipes = MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.GetObjects<SuperRecipe>();
			List<RecipeList> recipeLists = MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.GetObjects<RecipeList>();
			List<T> recipes = MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.GetObjects<T>();
			List<System.Guid> foundModIDs = new List<Guid>();
			foreach (var superRecipe in superRecipes)
			{
				foreach (IRecipe model in superRecipe.PromotedRecipe.Flatten())
				{
                    if (model is T)
                    {
						if (appendRecipeName)
						{
							retVal.Add(new Tuple<string, IRecipe>(String.Format("{0} ({1})", superRecipe.Name, model.Name), model));
						}
						else
						{
							retVal.Add(new Tuple<string, IRecipe>(superRecipe.Name, model));
						}
						foundModIDs.Add(model.ID);
					}
					
				}
			}
			foreach (var recipeList in recipeLists)
			{
				foreach (IRecipe model in recipeList.Flatten())
				{
					if (model is T && !foundModIDs.Contains(model.ID))
					{
						if (appendRecipeName)
						{
							retVal.Add(new Tuple<string, IRecipe>(String.Format("{0} ({1})", recipeList.Name, model.Name), model));
						}
						else
						{
							retVal.Add(new Tuple<string, IRecipe>(recipeList.Name, model));
						}
						foundModIDs.Add(model.ID);
					}
				}
			}
			foreach (var recipe in recipes)
			{
				if (!foundModIDs.Contains(recipe.ID) && !foundModIDs.Contains(recipe.ID))
				{
					// Standalone recipes always use their bare name, whatever appendRecipeName is.
					retVal.Add(new Tuple<string, IRecipe>(recipe.Name, recipe));
					foundModIDs.Add(recipe.ID);
				}
			}
			return retVal;
		}

		/// <summary>
		/// Returns the first T whose ID matches, searching in the same order as
		/// GetRecipesInProcedures. Returns default(T), which is null for reference types, when
		/// nothing matches.
		/// </summary>
		public static T GetRecipe<T>(System.Guid recipeID) 
			where T : IRecipe
		{
			List<T> recipes = MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.GetObjects<T>();
			List<SuperRecipe> superRecipes = MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.GetObjects<SuperRecipe>();
			List<RecipeList> recipeLists = MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.GetObjects<RecipeList>();
			foreach (var superRecipe in superRecipes)
			{
				foreach (IRecipe model in superRecipe.PromotedRecipe.Flatten())
				{
					if (model is T
						&& (T)model != null
						&& model.ID == recipeID)
					{
						return (T)model;
					}
				}
			}
			foreach (var recipeList in recipeLists)
			{
				foreach (IRecipe model in recipeList.Flatten())
				{
					if (model is T
						&& (T)model != null
						&& model.ID == recipeID)
					{
						return (T)model;
					}
				}
			}
			foreach (var recipe in recipes)
			{
				if (recipe.ID == recipeID)
				{
					return recipe;
				}
			}
			return default(T);
		}

		/// <summary>
		/// Returns the procedure itself if it is already a T. Otherwise it returns the first T in
		/// the flattened recipe list of a RecipeList, or of a SuperRecipe's promoted recipe. Any
		/// other procedure type, or no match, gives default(T).
		/// </summary>
		public static T GetSubRecipe<T>(IRecipe procedure) 
			where T : IRecipe
		{
			if (procedure is T)
			{
				return (T)procedure;
			}
			RecipeList rList = null;
			if (procedure is RecipeList)
			{
				rList = procedure as RecipeList;
			}
			else if (procedure is SuperRecipe)
			{
				rList = (procedure as SuperRecipe).PromotedRecipe;
			}
			if (rList != null)
			{
				foreach (var recipe in rList.Flatten())
				{
					if (recipe is T)
					{
						return (T)recipe;
					}
				}
			}
			return default(T);
		}

        /// <summary>
        /// Returns false only when the user cancels; true tells the caller it may go on, whether or
        /// not data was deleted.
        /// </summary>
        public static bool PromptDeleteFeatures(IEnumerable<Field> fields, ZTRange recipeParams)
        {
            var measuresExist = false;
            var objectsExist = false;
            var trajectoriesExist = false;
            var retVal = System.Windows.Forms.DialogResult.OK;

            foreach (var field in fields)
            {
                // Only objects within recipeParams' range count as existing objects.
                var objects = field.GetPrimaryObjects(recipeParams, true);
                objectsExist |= objects != null && objects.Count > 0;

                trajectoriesExist |= field.HasTrajectories;

                var sampleID = DataManager.Instance.GetSampleID(field);
                // Int32.MinValue is the value GetSampleID gives for a field without a stored
                // measurement sample.
                measuresExist |= sampleID != Int32.MinValue;
            }

            // No dialog is shown when there is nothing to overwrite.
            if (!measuresExist && !objectsExist && !trajectoriesExist)
            {
                return true;
            }

            if (trajectoriesExist)
            {
                // The CellQuant configuration offers OK/Cancel; others offer Yes/No/Cancel, where
                // No keeps existing data but still returns true.
                retVal = MainForm.ShowMessageBox(
                    "Trajectory measurements already exist. Delete existing measurements?",
                    "Ok to overwrite?",
                    GlobalInfo.ProductConfiguration == ProductConfig.CellQuant
                        ? System.Windows.Forms.MessageBoxButtons.OKCancel
                        : System.Windows.Forms.MessageBoxButtons.YesNoCancel,
                    System.Windows.Forms.MessageBoxIcon.Question,
                    System.Windows.Forms.MessageBoxDefaultButton.Button1);
            }
            else
            {
                retVal = MainForm.ShowMessageBox(
                    "Measurements already exist. Delete existing measurements?",
                    "Ok to overwrite?",
                   GlobalInfo.ProductConfiguration == ProductConfig.CellQuant
                        ? System.Windows.Forms.MessageBoxButtons.OKCancel
                        : System.Windows.Forms.MessageBoxButtons.YesNoCancel,
                    System.Windows.Forms.MessageBoxIcon.Question,
                    System.Windows.Forms.MessageBoxDefaultButton.Button1);
            }

            switch (retVal)
            {
                case System.Windows.Forms.DialogResult.Cancel:
                    return false;

                case System.Windows.Forms.DialogResult.No:
                    return true;

                case System.Windows.Forms.DialogResult.OK:
                case System.Windows.Forms.DialogResult.Yes:
                    FieldManagement.DeleteFeaturesInRange(fields, recipeParams, true, true, true, true, true);
                    return true;

                default:
                    return true;
            }
        }

		/// <summary>
		/// Collects features per field first and removes them in a second pass. Measurement samples
		/// are only removed when at least one field had measures or features to delete.
		/// </summary>
		public static void DeleteFeaturesInRange(IEnumerable<Field> fields, 
			ZTRange recipeParams,
			bool deleteFields,
			bool deleteObj,
			bool deleteTracks,
			bool deleteSubsets,
			bool deleteConfocalObj)
		{
			var featuresToDelete = new Dictionary<Field, HashSet<Feature>>();
			var measuresExist = false;

			foreach (var field in fields)
			{
				// Fields with no objects skip all feature and subset deletion but are still
				// checked for measures below.
				if (field.Objects.Count > 0)
				{
					if (deleteSubsets)
					{
						DataManager.Instance.DeleteSubsetsAndLabelManagers(field);
						DataManager.Instance.RemoveDecisionLabelManager(field);
						DataManager.Instance.RemoveLabelManager(field);
					}

					if (deleteTracks && field.HasTrajectories)
					{
						var trajectories = new HashSet<Feature>(field.GetTrajectories());
						if (trajectories.Count > 0)
						{
							var trajectoryFeatures = new HashSet<Feature>();
							foreach (var trajectory in trajectories)
							{
								// Follows the Successor chain from each trajectory head, so every
								// linked feature of the track is collected and taken off the
								// field.
								for (var feature = trajectory; feature != null; feature = feature.Successor)
								{
									trajectoryFeatures.Add(feature);
									field.Objects.Remove(feature);
								}
								field.Objects.Remove(trajectory);
							}
							if (trajectoryFeatures.Count > 0)
							{
								featuresToDelete.Add(field, trajectoryFeatures);
							}
						}
						// The trajectory mask tag and label storage are cleared even if no
						// trajectory features were collected.
						ImagingUtility.ClearChannelMaskTag(field, "Trajectories");
						DataManager.Instance.RemoveFieldLabelStorage(field.ID);
					}

					if (deleteObj)
					{
						var primaryObjects = new HashSet<Feature>((IEnumerable<Feature>)field.GetPrimaryObjects(recipeParams, true) ?? Enumerable.Empty<Feature>());
						// Keeps only plain objects, so other feature types returned by
						// GetPrimaryObjects are left in place here.
						primaryObjects.RemoveWhere(obj => obj.Type != FeatureType.Object);
						if (primaryObjects.Count > 0)
						{
							if (featuresToDelete.ContainsKey(field))
							{
								featuresToDelete[field].UnionWith(primaryObjects);
							}
							else
							{
								featuresToDelete.Add(field, primaryObjects);
							}
						}
					}

					if (deleteConfocalObj)
					{
						// An entry is added even when no confocal objects exist, which alone makes
						// featuresToDelete non-empty and lets the removal pass run.
						var confocalObjects = new HashSet<Feature>(field.Objects.Where(x => x.Type == FeatureType.ConfocalObject));
						if (featuresToDelete.ContainsKey(field))
						{
							featuresToDelete[field].UnionWith(confocalObjects);
						}
						else
						{
							featuresToDelete.Add(field, confocalObjects);
						}
					}
				}

				var measures = DataManager.Instance.GetAllMeasures(field);
				if (measures != null && measures.Length > 0)
				{
					measuresExist = true;
				}
			}

			// If no field had measures and no feature sets were gathered, nothing is removed,
			// including samples requested by deleteFields.
			if (measuresExist || featuresToDelete.Count > 0)
			{
				foreach (var pair in featuresToDelete)
				{
					foreach (var feature in pair.Value)
					{
						// Features already taken off during trajectory collection are removed
						// again; List Remove on a missing item just returns false.
						pair.Key.Objects.Remove(feature);
					}
					((TransientModelManager)ObjectManager.Instance).Remove(pair.Value);
					// The view refresh and garbage collection run once per field in
					// featuresToDelete, not once overall.
					ViewManager.Instance.HandleIdleAfterObjectsRemoved(null, EventArgs.Empty);
					GC.Collect();
				}

				if (deleteFields)
				{
					foreach (var field in fields)
					{
						var sampleID = DataManager.Instance.GetSampleID(field);
						// Only fields with a stored sample have one to remove.
						if (sampleID != Int32.MinValue)
						{
							DataManager.Instance.Remove(sampleID);
						}
					}
				}
			}
		}

	}
}
