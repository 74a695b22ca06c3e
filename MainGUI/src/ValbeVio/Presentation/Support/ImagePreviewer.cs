/*
 * Previews a slice of a recipe collection on a single field, at one z and t plane, using a
 * BackgroundWorker. Start clones the recipe and records the field list, step range and position,
 * then starts the worker. The worker flattens the chosen steps and applies each one, checking for
 * cancellation before each step. The callback then receives the same field list and the cancel
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ComponentModel;

using DravoNia.Utility;
using DravoNia.Utility.Job;
using DravoNia.Imaging;
using DravoNia.Recipe;

namespace ValbeVio.Presentation.Support
{
    public delegate void PreviewCallback(FieldList image, bool wasCancelled);

    public class ImagePreviewer
    {
        private static LogMessenger LOG = new LogMessenger("ImagePreviewer");
        // The BackgroundWorker used to apply the preview without blocking the calling thread
        BackgroundWorker imagePreviewer = new BackgroundWorker();
        RecipeApplyCommand applyCommand;
        PreviewCallback generationResponse;

        public bool IsGeneratingPreview { get { return imagePreviewer.IsBusy; } }
        private bool IsRunningRecipes { get; set; }
        public int StartStep { get; private set; }
        public int FinishStep { get; private set; }
        private FieldList Image { get; set; }
        public IRecipeCollection ApplyingRecipe { get; private set; }
        public int Z { get; private set; }
        public int T { get; private set; }
        public int M { get; private set; }

        public ImagePreviewer(RecipeApplyCommand recipeApplyCommand, PreviewCallback previewGenerated)
        {
            this.applyCommand = recipeApplyCommand;
            this.generationResponse = previewGenerated;

            imagePreviewer = new BackgroundWorker();
            imagePreviewer.WorkerSupportsCancellation = true;
            imagePreviewer.DoWork += imagePreviewer_DoWork;
            imagePreviewer.RunWorkerCompleted += imagePreviewer_Completed;
        }



        /// <summary>
        /// RunWorkerAsync throws InvalidOperationException if a previous preview is still running;
        /// Start does not check IsGeneratingPreview.
        /// </summary>
        public void Start(FieldList targetImages, IRecipeCollection recipe, int applyStart, int applyEnd, int z, int t, int m)
        {
            ApplyingRecipe = (IRecipeCollection)(recipe.Clone());
            this.Image = targetImages;
            StartStep = applyStart;
            FinishStep = applyEnd;
            this.Z = z;
            this.T = t;
            this.M = m;

            imagePreviewer.RunWorkerAsync();
        }

        /// <summary>
        /// Only requests the stop. The worker notices it before the next recipe, and the callback
        /// still runs with wasCancelled true.
        /// </summary>
        public void Cancel()
        {
            if (imagePreviewer.IsBusy)
            {
                imagePreviewer.CancelAsync();
            }
        }

        private void applyPreview(DoWorkEventArgs e)
        {
            IsRunningRecipes = true;

            #region Select Recipes To Run
            // Generate list of recipes
            List<IRecipe> recipeList = new List<IRecipe>();
            // StartStep and FinishStep are inclusive indices into SubRecipes; nested collections
            // are flattened, so cancellation is checked between their leaf recipes.
            for (int k = StartStep; k <= FinishStep; k++)
            {
                var iRecipe = ApplyingRecipe.SubRecipes[k];
                if (iRecipe is IRecipeCollection) // if this is a recipecollection, enumerate all recipes first
                    recipeList.AddRange((iRecipe as IRecipeCollection).Flatten()); // flatten all recipes & add
                else recipeList.Add(iRecipe); // not collection, just a normal recipe
            }
            // Only the field at index M is processed, and the range covers just the single z and t
            // plane.
            Field[] preview_list = new Field[] { Image.Fields[M] };
            var Range = new ZTRange(Z, T, Z, T, 1, 1);
            #endregion
            #region Execute Recipe On Field Array
            foreach (var recipe in recipeList)
            {
                if (imagePreviewer.CancellationPending)
                {
                    e.Cancel = true;
                    LOG.Debug("Cancelled on {0}", recipe.Name);
                    IsRunningRecipes = false;
                    return;
                }

                // to handle apply range correctly
                recipe.Tags["Recipe Apply Range"] = Range;
                applyCommand(recipe, preview_list, Range);
            }
            #endregion

            IsRunningRecipes = false;
            // A cancel requested during the last recipe still marks the run as cancelled.
            e.Cancel = imagePreviewer.CancellationPending;
        }

        private void imagePreviewer_DoWork(object sender, DoWorkEventArgs e)
        {
            applyPreview(e);
        }

        private void imagePreviewer_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            generationResponse(Image, e.Cancelled);
        }
    }
}
