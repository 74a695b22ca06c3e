using DravoNia.Modeling;
using ValbeVio.SVMeasurement.Recipes;
using ValbeVio.SVMeasurement.WizardRecipes;

namespace ValbeVio.SVMeasurement
{
    public partial class SVMeasurement
    {
        /// <summary>
        /// Objects registered with the object manager (loaded or imported): a measurement recipe gets the
        /// training images it learned from, a wizard recipe registers the degrees of its derived
        /// measurements, a measurement template those of its measures.
        /// </summary>
        private void HandleObjectsRegistered(object sender, ObjectsEventArgs e)
        {
            if (e == null || e.Objects == null)
                return;
            foreach (IModel model in e.Objects)
            {
                if (model is NewMeasurementRecipe)
                    loadLearnedImages((NewMeasurementRecipe)model);
                else if (model is WizardMeasurementRecipe)
                    RegisterDerivedMeasures((WizardMeasurementRecipe)model);
                else if (model is MeasurementTemplate)
                    foreach (SingleMeasurement sm in ((MeasurementTemplate)model).GetMeasures())
                        RegisterCalibration(sm);
            }
        }
    }
}
