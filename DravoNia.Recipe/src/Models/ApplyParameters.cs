/*
 * Bundles what one recipe application needs: the target field, ZT range, job controller and
 * applicator given at construction, a fresh RecipeVariableStore, an error-message list and a
 * Guid-keyed map of images. Recipes publish results with AddOutputImage and later steps fetch them
 * with GetInputImage, so an output's id is what links the recipe that produces an image to the
 * recipes that read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DravoNia.Imaging;
using DravoNia.Recipe.Interface;
using DravoNia.Recipe.Models;
using DravoNia.Utility;

#pragma warning disable 1591
namespace DravoNia.Recipe.Models
{
    public class ApplyParameters
    {
        # region Constructors
        public ApplyParameters( Field field, ZTRange applyRange, IJobController controller, IRecipeApplicator applicator )
        {
            errorMessages = new List<string>();
            inputOutputMap = new Dictionary<Guid, Image>();
            temporaryImages = new List<Image>();

            VariableStore = new RecipeVariableStore();

            Field = field;
            ApplyRange = applyRange;
            JobController = controller;
            Applicator = applicator;
        }
        #endregion

        #region Properties
        public RecipeVariableStore VariableStore { get; private set; }
        public IJobController JobController { get; private set; }
        public ZTRange ApplyRange { get; private set; }
        public Field Field { get; private set; }
        public IRecipeApplicator Applicator { get; private set; }
        public string[] ErrorMessages
        {
            // Returns a new array, so callers cannot change the stored messages through it.
            get { return errorMessages.ToArray(); }
            set { errorMessages = new List<string>(); }
        }
        public RecipeApplyStatus Status { get; protected set; }
        #endregion

        #region Public methods
        public void AddErrorMessage(string add)
        {
            errorMessages.Add( add );
        }

        public Image GetInputImage( Guid id )
        {
            // TryGetValue leaves img null for an unknown id, so null is returned instead of an
            // exception.
            Image img;
            inputOutputMap.TryGetValue( id, out img );
            return img;
        }

        public void AddOutputImage( Guid id, Image output )
        {
            // Dictionary.Add throws ArgumentException when the id is already mapped, so a replaced
            // output must be removed first.
            inputOutputMap.Add( id, output );
        }

        public void RemoveOutputImage( Guid id )
        {
            // Does nothing when the id is not present.
            inputOutputMap.Remove( id );
        }
        #endregion

        #region Members
        private List<String> errorMessages;
        private Dictionary<Guid, Image> inputOutputMap;
        private List<Image> temporaryImages;
        #endregion
    }
}
#pragma warning restore 1591
