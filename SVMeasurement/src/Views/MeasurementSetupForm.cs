using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DravoNia.Imaging;
using DravoNia.Utility;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.SVMeasurement.Recipes;

namespace ValbeVio.SVMeasurement.Views
{
    /// <summary>
    /// Window of a measurement recipe (NewMeasurementRecipe) over its example field: the recipe's
    /// template in the setup tabs, mapped onto the field's masks and channels, applying the recipe to
    /// the field, and contrast boosting, which ranks the measures of the field's objects by how much
    /// they differ between objects (coefficient of variation) and adds the best ones as standardised
    /// ("boosted") measures.
    /// </summary>
    public class MeasurementSetupForm : RecipeFrame
    {
        private readonly NewMeasurementRecipe recipe;
        private readonly MeasurementSetupTabControl setupTabs = new MeasurementSetupTabControl();
        private bool contrastBoosting;
        private List<KeyValuePair<string, double>> ranking = new List<KeyValuePair<string, double>>();

        public MeasurementSetupForm(NewMeasurementRecipe theRecipe, Field example) : base()
        {
            recipe = theRecipe;
            Configuration.MeasConfigUtil.MapRecipeToField(recipe, example);
            FieldList fovList = new FieldList();
            if (example != null) fovList.Add(example);
            base.Model = fovList;
            if (recipe.Template != null && recipe.Template.Config != null)
                setupTabs.MeasurementConfigPanel.TemplateConfig = recipe.Template;
            ConfigTabControl = setupTabs;
            Text = "Measurement Recipe - " + recipe.Name;
            Icon = Properties.Resources.MeasurementRecipe;
        }

        public NewMeasurementRecipe Recipe
        {
            get { return recipe; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override DravoNia.Modeling.IModel Model
        {
            get { return recipe ?? base.Model; }
            set { if (!(value is NewMeasurementRecipe)) base.Model = value; }
        }

        /// <summary>Turns contrast boosting on or off; off forgets the ranking and the recipe's boosted measures.</summary>
        public void SetContrastBoostingEnabled(bool enabled)
        {
            contrastBoosting = enabled;
            if (!enabled)
            {
                ranking.Clear();
                recipe.ResetContrastBoostingInfo();
            }
        }

        /// <summary>
        /// Ranks the measures of the field's primary objects by their coefficient of variation over the
        /// objects, largest first; shown in a message unless silent. False without objects or measures.
        /// </summary>
        public bool RankContrastBoostingFeatures(bool silent)
        {
            Field fov = ActiveFov;
            Feature[] objects = fov == null ? new Feature[0] : fov.GetPrimaryObjects().ToArray();
            if (!contrastBoosting || objects.Length == 0)
                return false;
            int[] ids = DataManager.Instance.AcquireSampleIDs(objects);
            ranking = DataManager.Instance.GetAllMeasures(ids[0], false)
                .Select(name =>
                {
                    double[] v = ids.Select(id => DataManager.Instance.GetValue(name, id, double.NaN)).Where(x => !double.IsNaN(x)).ToArray();
                    double mean = v.Length > 0 ? v.Average() : 0;
                    double sd = v.Length > 1 ? Math.Sqrt(v.Sum(x => (x - mean) * (x - mean)) / (v.Length - 1)) : 0;
                    return new KeyValuePair<string, double>(name, mean != 0 ? Math.Abs(sd / mean) : 0);
                })
                .OrderByDescending(p => p.Value).ToList();
            if (!silent)
                MessageBox.Show(this, string.Join(Environment.NewLine, ranking.Take(10).Select(p => p.Key + ": " + p.Value.ToString("0.###"))),
                    "Contrast Boosting Scores");
            return ranking.Count > 0;
        }

        /// <summary>
        /// Adds, for the three best ranked measures (ranking first when needed), a boosted measure: the
        /// measure standardised over the objects ((value - mean) / standard deviation). The formulas are
        /// kept in the recipe, which computes them each time it is applied (MeasureOperation.CalcBoosted).
        /// </summary>
        public bool CreateContrastBoostingFeatures(bool silent)
        {
            if (ranking.Count == 0 && !RankContrastBoostingFeatures(true))
                return false;
            Feature[] objects = ActiveFov.GetPrimaryObjects().ToArray();
            int[] ids = DataManager.Instance.AcquireSampleIDs(objects);
            foreach (string name in ranking.Take(3).Select(p => p.Key))
            {
                double[] v = ids.Select(id => DataManager.Instance.GetValue(name, id, double.NaN)).ToArray();
                double[] known = v.Where(x => !double.IsNaN(x)).ToArray();
                double mean = known.Length > 0 ? known.Average() : 0;
                double sd = known.Length > 1 ? Math.Sqrt(known.Sum(x => (x - mean) * (x - mean)) / (known.Length - 1)) : 0;
                string boosted = name + " (boosted)";
                int at = recipe.BoostedFeatureDbNames.IndexOf(boosted);
                if (at < 0)
                {
                    at = recipe.BoostedFeatureDbNames.Count;
                    recipe.BoostedFeatureNames.Add(boosted);
                    recipe.BoostedFeatureDbNames.Add(boosted);
                    recipe.BoostedFeatureComponents.Add(new[] { name });
                    recipe.BoostedFeatureFormulas.Add(null);
                }
                recipe.BoostedFeatureFormulas[at] = sd > 0 ? string.Format(CultureInfo.InvariantCulture, "([{0}] - {1:R}) / {2:R}", name, mean, sd) : "0";
            }
            SingleFrameMeasureOperation.Instance.CalcBoosted(recipe, objects);
            if (!silent)
                MessageBox.Show(this, "Boosted measures added for: " + string.Join(", ", ranking.Take(3).Select(p => p.Key)), "Contrast Boosting");
            return true;
        }

        /// <summary>Applies the recipe to the field shown; errorString receives the reason when it fails.</summary>
        public bool ApplyMeasurementRecipe(bool showProgress, ref string errorString)
        {
            Field fov = ActiveFov;
            if (fov == null)
            {
                errorString = "No field to measure.";
                return false;
            }
            return recipe.ApplyMeasurementRecipe(fov, new DummyJobController(), ref errorString);
        }
    }
}
