using System;
using System.Collections;
using System.Linq;
using DravoNia.Imaging;
using DravoNia.Modeling;
using ValbeVio.SVMeasurement.Recipes;

namespace ValbeVio.SVMeasurement.WizardRecipes
{
    /// <summary>
    /// Field measurement of a wizard measurement recipe (Config.IsFieldMeasurement): the channels of the
    /// field measured as one object per frame over the apply range with the measures the recipe selects
    /// (FieldMeasurements).
    /// Inputs: MeasurementRecipe, FOV, Recipe Apply Range (the whole field when absent).
    /// </summary>
    public class WizardMeasureOperationForField : WizardMeasureOperation
    {
        private static readonly Lazy<WizardMeasureOperationForField> lazy =
            new Lazy<WizardMeasureOperationForField>(() => new WizardMeasureOperationForField());

        public static WizardMeasureOperationForField Instance { get { return lazy.Value; } }

        private WizardMeasureOperationForField()
        {
            AddInput("MeasurementRecipe", typeof(WizardMeasurementRecipe), 0);
            AddInput("FOV", typeof(Field), 1);
            AddInput("Recipe Apply Range", typeof(ZTRange), 2);
        }

        public override void Invoke(IDictionary operands, IModelManager manager)
        {
            if (operands == null || !(operands["FOV"] is Field))
                throw new Exception("No valid FOV is provided.");
            FieldMeasurements.Measure((Field)operands["FOV"], operands["Recipe Apply Range"] as ZTRange,
                ((WizardMeasurementRecipe)operands["MeasurementRecipe"]).Config.SelectedFeatures.Select(m => m.Feature).ToList());
        }
    }
}
