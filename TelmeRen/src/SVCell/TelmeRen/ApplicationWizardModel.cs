using System;
using ValbeVio.Presentation.Interfaces;
using DravoNia.Imaging;
using ValbeVio.MainGUI;
using DravoNia.Recipe;

namespace SVCell.TelmeRen
{
    /// <summary>
    /// Holds the data set used while applying a given group of adjustments to
    /// images.
    /// </summary>
    class ApplicationWizardModel : IDisposable
    {
        /// <summary>
        /// Holds the MainList for the adjustments
        /// </summary>
        public RecipeList MainList { get; set; }
        /// <summary>
        /// Holds the FieldListCache for the production dataset
        /// </summary>
        public IFieldListCache ImageCache { get; set; }
        /// <summary>
        /// Holds the main working set for images that we will use
        /// </summary>
        public FieldList InputImages { get; set; }
        /// <summary>
        /// Holds the list of fields without their missing fields that 
        /// are not shown to the user.
        /// </summary>
        public FieldList TrainingImages { get; set; }

        /// <summary>
        /// Creates a default one.
        /// </summary>
        public ApplicationWizardModel()
        {
            // Both lists start out empty rather than null, so readers never need a null check
            // before anything is assigned.
            InputImages = FieldList.GetEmptyFieldList();
            TrainingImages = FieldList.GetEmptyFieldList();
        }

        /// <summary>
        /// Clears the image cache and the hidden training list and releases the main list.
        /// </summary>
        public void Dispose()
        {
            if (this.ImageCache != null)
            {
                // The cache is optional. It is only cleared when one was assigned.
                this.ImageCache.ClearCache();
            }
            
            // The training list is always passed on, including the empty list from the constructor
            // when nothing replaced it.
            GlobalOperations.ClearHiddenList(TrainingImages);

            this.MainList = null;
        }
    }
}
