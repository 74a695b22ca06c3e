using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DravoNia.Imaging;
using DravoNia.Modeling;
using Image = DravoNia.Imaging.Image;

namespace ValbeVio.SVMeasurement.Recipes
{
    /// <summary>
    /// Field measurement of a measurement recipe: each channel of the field, frame by frame over the
    /// recipe's apply range, measured as one object (the whole plane) with the measures its template
    /// selects; the values are field measures.
    /// Inputs: MeasurementRecipe, FOV, Recipe Apply Range (the whole field when absent).
    /// </summary>
    public class FieldMeasureOperation : MeasureOperation
    {
        private static readonly Lazy<FieldMeasureOperation> lazy = new Lazy<FieldMeasureOperation>(() => new FieldMeasureOperation());

        public static FieldMeasureOperation Instance { get { return lazy.Value; } }

        private FieldMeasureOperation()
        {
            this.id = Guid.NewGuid();
            this.AddInput("MeasurementRecipe", typeof(NewMeasurementRecipe), 0);
            this.AddInput("FOV", typeof(Field), 1);
            this.AddInput("Recipe Apply Range", typeof(ZTRange), 2);
        }

        public override void Invoke(IDictionary operands, IModelManager manager)
        {
            if (operands == null || !(operands["FOV"] is Field))
                throw new Exception("No valid FOV is provided.");
            var selected = new List<SingleMeasurement>();
            foreach (MeasurementCategory category in ((NewMeasurementRecipe)operands["MeasurementRecipe"]).Template.Config.Categories)
                category.GetSelectedFeatures(selected);
            FieldMeasurements.Measure((Field)operands["FOV"], operands["Recipe Apply Range"] as ZTRange, selected.Select(m => m.Feature1).ToList());
        }
    }

    /// <summary>
    /// Whole-plane intensity measures of every channel of a field (those selected of mean, total, minimum,
    /// maximum and standard deviation of the pixels of each frame), added as series of the field's sample.
    /// </summary>
    public static class FieldMeasurements
    {
        private static readonly string[] Stats = { "Mean", "Total", "Min", "Max", "StdDev" };

        public static void Measure(Field fov, ZTRange range, ICollection<string> selected)
        {
            string[] stats = Stats.Where(selected.Contains).ToArray();
            if (stats.Length == 0)
                return;
            if (ZTRange.IsNullOrEmpty(range))
                range = new ZTRange(0, 0, fov.BaseDepth - 1, fov.BaseSpan - 1, 1, 1);
            int fieldID = DataManager.Instance.AcquireSampleID(fov);
            for (int c = 0; c < fov.Channels.Count; c++)
            {
                Image channel = ImagingUtility.GetChannel(fov, c);
                if (channel == null)
                    continue;
                string[] names = Array.ConvertAll(stats, s => channel.Name + " Field " + s);
                for (int t = range.T.Min; t <= range.T.Max; t += range.T.Interval)
                    for (int z = range.Z.Min; z <= range.Z.Max; z += range.Z.Interval)
                    {
                        double total = 0, squares = 0, min = double.MaxValue, max = double.MinValue;
                        long count = (long)channel.Width * channel.Height;
                        for (int y = 0; y < channel.Height; y++)
                            for (int x = 0; x < channel.Width; x++)
                            {
                                double v = channel.GetPixel(x, y, z, t);
                                total += v;
                                squares += v * v;
                                min = Math.Min(min, v);
                                max = Math.Max(max, v);
                            }
                        double mean = count > 0 ? total / count : 0;
                        double sd = count > 0 ? Math.Sqrt(Math.Max(0, squares / count - mean * mean)) : 0;
                        double[] all = { mean, total, count > 0 ? min : 0, count > 0 ? max : 0, sd };
                        double[] values = Array.ConvertAll(stats, s => all[Array.IndexOf(Stats, s)]);
                        double[,,] data = new double[2, 1, values.Length];
                        for (int k = 0; k < values.Length; k++)
                            data[1, 0, k] = values[k];
                        DataManager.Instance.AddSeries(names, new[] { fieldID },
                            new[] { DataManager.GetSingleFrameRange(z, t) }, data, false);
                    }
            }
        }
    }
}
