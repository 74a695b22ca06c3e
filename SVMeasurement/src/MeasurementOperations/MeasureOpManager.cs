using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using DravoNia.Imaging;
using DravoNia.Modeling;
using FENDEVO;
using ValbeVio.SVMeasurement.WizardRecipes;
using ValbeVio.SVMeasurement.WizarRecipes;

namespace ValbeVio.SVMeasurement.MeasurementOperations
{
    /// <summary>
    /// Lists the measurement operators of this module (methods marked [Operator] on the measurement
    /// operator classes, called as Op(MeasurementArguments args, double[] perLabelValues[, int iteration]))
    /// and applies the selected ones to labelled objects. Confocal-category operators make the internal
    /// list, the others the external (per-channel) list; operators marked Ignore are left out.
    /// </summary>
    public static class MeasureOpManager
    {
        private static readonly Type[] OperatorClasses =
        {
            typeof(SkeletonMeasurements),
            typeof(PolarCoordinateMeasurements),
            typeof(FourierDescriptors),
            typeof(RodLikeMeasurements),
            typeof(MacroTextureMeasurementOps),
        };

        private static readonly List<IOperator> addedOps = new List<IOperator>();

        /// <summary>
        /// Adds an operator from outside this module (a user measurement function) to the lists; it is run
        /// with the arguments, the per-label values and the iteration on its three input pins.
        /// </summary>
        public static void AddMeasureOp(IOperator op)
        {
            addedOps.Add(op);
        }

        private static List<MeasureOp> GetOps(bool confocal)
        {
            var list = new List<MeasureOp>();
            foreach (IOperator op in OperatorClasses.SelectMany(type => RemotingProxyOperator.ExtractOps(type)).Concat(addedOps))
            {
                if (op.Ignore || (op.Category == PolarCoordinateMeasurements.ConfocalCategory) != confocal)
                    continue;
                list.Add(new MeasureOp(op));
            }
            return list;
        }

        /// <summary>New, unselected operators of the confocal category.</summary>
        public static List<MeasureOp> GetMeasurementList()
        {
            return GetOps(true);
        }

        /// <summary>New, unselected operators of every other category.</summary>
        public static List<MeasureOp> GetExternalMeasurementList()
        {
            return GetOps(false);
        }

        /// <summary>
        /// Runs one operator: values[label] per object label, once per iteration for operators whose
        /// description gives a series count ("#M10"). Returns one (name suffix, values) pair per run.
        /// </summary>
        private static List<KeyValuePair<string, double[]>> Measure(MeasureOp op, MeasurementArguments args, int objectCount, Dictionary<Type, object> instances)
        {
            var runs = new List<KeyValuePair<string, double[]>>();
            ProxyOperator proxy = op.BaseOp as ProxyOperator;
            if (proxy == null)
            {
                double[] output = new double[objectCount + 1];
                Hashtable operands = new Hashtable();
                operands[op.BaseOp.GetInput(0)] = args;
                operands[op.BaseOp.GetInput(1)] = output;
                operands[op.BaseOp.GetInput(2)] = 0;
                op.BaseOp.Invoke(operands);
                runs.Add(new KeyValuePair<string, double[]>(string.Empty, output));
                return runs;
            }

            Type type = Type.GetType(proxy.BindingType);
            MethodInfo method = type.GetMethod(proxy.BindingMethod);
            object instance;
            if (!instances.TryGetValue(type, out instance))
                instances[type] = instance = Activator.CreateInstance(type);

            if (method.GetParameters().Length == 2)
            {
                double[] values = new double[objectCount + 1];
                method.Invoke(instance, new object[] { args, values });
                runs.Add(new KeyValuePair<string, double[]>(string.Empty, values));
                return runs;
            }

            Match m = Regex.Match(op.BaseOp.Description ?? string.Empty, @"#M(\d+)");
            int iterations = m.Success ? int.Parse(m.Groups[1].Value) : 1;
            for (int i = 0; i < iterations; i++)
            {
                double[] values = new double[objectCount + 1];
                method.Invoke(instance, new object[] { args, values, i });
                runs.Add(new KeyValuePair<string, double[]>(" " + (i + 1), values));
            }
            return runs;
        }

        private static string FeatureName(MeasureOp op, string channelName, string maskName)
        {
            if (!string.IsNullOrWhiteSpace(op.CustomName) && op.CustomName != "None")
                return op.CustomName;
            return (channelName + "-" + maskName + "_" + op.BaseOp.Name).Trim();
        }

        /// <summary>
        /// Measures the selected operators of the group on every labelled object and adds the values
        /// as series of the objects at (z, t); values asked for by derived measurements of the group's
        /// category are kept in forDerivedMeas.
        /// </summary>
        public static void ApplyMeasureOps(MeasureOpGroup group, Field fov, Image channel, SVRowWiseImage labeledMask,
            SVRowWiseImage labeledPrimaryMask, string maskName, string maskChannelName, int objectCount, Feature[] primaryObjSet,
            int z, int t, List<WizardDerivedMeasurement> derivedMeas, Hashtable forDerivedMeas)
        {
            MeasureOp[] selected = group.MeasurementList.Where(op => op.Selected).ToArray();
            if (selected.Length == 0 || objectCount <= 0)
                return;

            var names = new List<string>();
            var columns = new List<double[]>();
            var infos = new ArrayList();
            var instances = new Dictionary<Type, object>();
            using (var args = new MeasurementArguments(primaryObjSet, channel, labeledMask, labeledPrimaryMask,
                MeasurementArguments.MeasurementType.Objects, z, t))
            {
                foreach (MeasureOp op in selected)
                {
                    foreach (var run in Measure(op, args, objectCount, instances))
                    {
                        names.Add(FeatureName(op, maskChannelName, maskName) + run.Key);
                        columns.Add(run.Value);
                        infos.Add(new WizardMeasureInfo { Name = op.BaseOp.Name + run.Key, GivenName = op.CustomName });
                    }
                }
            }

            // DataManager.AddSeries reads values[sample + 1, frame, measure] for ids[sample]; the columns are per label.
            double[,,] data = new double[primaryObjSet.Length + 1, 1, names.Count];
            for (int s = 0; s < primaryObjSet.Length; s++)
                for (int j = 0; j < names.Count; j++)
                    data[s + 1, 0, j] = primaryObjSet[s].Label >= 0 && primaryObjSet[s].Label < columns[j].Length ? columns[j][primaryObjSet[s].Label] : double.NaN;
            // Derived measurements read the values per label (row 0: background).
            double[,,] byLabel = new double[objectCount + 1, 1, names.Count];
            for (int label = 0; label <= objectCount; label++)
                for (int j = 0; j < names.Count; j++)
                    byLabel[label, 0, j] = columns[j][label];

            DataManager.Instance.AddSeries(names.ToArray(), DataManager.Instance.AcquireSampleIDs(primaryObjSet),
                new ZTRange[] { DataManager.GetSingleFrameRange(z, t) }, data, false);

            WizardMeasurementCategory category = group.Parent as WizardMeasurementCategory;
            if (derivedMeas == null || category == null)
                return;
            foreach (WizardDerivedMeasurement dm in derivedMeas)
            {
                if (dm.Measurement1 != null && dm.Measurement1.MaskIndex == category.MaskIndex && dm.Measurement1.MaskChannelIndex == category.MaskChannelIndex)
                    WizardMeasurementUtil.InjectDerivedMeasData(objectCount, forDerivedMeas, infos, byLabel, dm, dm.Measurement1, 0);
                if (dm.Measurement2 != null && dm.Measurement2.MaskIndex == category.MaskIndex && dm.Measurement2.MaskChannelIndex == category.MaskChannelIndex)
                    WizardMeasurementUtil.InjectDerivedMeasData(objectCount, forDerivedMeas, infos, byLabel, dm, dm.Measurement2, 1);
            }
        }

        /// <summary>
        /// Measures the selected operators of the group on each labelled track point (label i is
        /// trackPts[i - 1]) and adds the value at t to the point's track; a track head first gets
        /// blank series over its whole range.
        /// </summary>
        public static void ApplyMeasureOpsForTrackPts(SVRowWiseImage labeledMask, Image channelImage, string maskName, string maskChannelName,
            int objectCount, Feature[] primaryObjSet, Feature[] trackPts, int z, int t, MeasureOpGroup group,
            List<WizardDerivedMeasurement> derivedMeas, Hashtable forDerivedMeas)
        {
            MeasureOp[] selected = group.MeasurementList.Where(op => op.Selected).ToArray();
            if (selected.Length == 0 || objectCount <= 0)
                return;

            var names = new List<string>();
            var columns = new List<double[]>();
            var instances = new Dictionary<Type, object>();
            using (var args = new MeasurementArguments(primaryObjSet, channelImage, labeledMask, labeledMask,
                MeasurementArguments.MeasurementType.Tracks, z, t))
            {
                foreach (MeasureOp op in selected)
                {
                    foreach (var run in Measure(op, args, objectCount, instances))
                    {
                        names.Add(FeatureName(op, maskChannelName, maskName) + run.Key);
                        columns.Add(run.Value);
                    }
                }
            }

            for (int label = 1; label <= objectCount && label <= trackPts.Length; label++)
            {
                Feature point = trackPts[label - 1];
                if (point == null)
                    continue;
                Feature traj = point.IsTrajectoryHead ? point : point.TrajectoryHead;
                int sampleID = DataManager.Instance.GetSampleID(traj);
                if (point.IsTrajectoryHead)
                {
                    ZTRange trackRange = new ZTRange(traj.GetTrackRange().T);
                    foreach (string name in names)
                        DataManager.Instance.AddSeries(name, sampleID, trackRange, new double[trackRange.Count], false);
                }
                for (int j = 0; j < names.Count; j++)
                    DataManager.Instance.AddSeries(names[j], sampleID, t, columns[j][label], false);
            }
        }
    }
}
