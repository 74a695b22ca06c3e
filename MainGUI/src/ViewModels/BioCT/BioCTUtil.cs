/*
 * Reads BioCT tag values from fields and field lists, and writes a field's results to disk. Tag
 * keys are string constants, and small helpers map tag strings to a SampleFieldType or derive a
 * plate name. ExportAll writes a key text file, three Excel workbooks (field, object and track
 * measures) and the result image. Each workbook exporter gets sample IDs and measure names from
 * the DataManager singleton and builds one string grid per sheet, with a header row and a unit
 * row. It scales each value by the field's base resolution and the measure's degree, then passes
 * the grids to ExportUtility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DravoNia.Imaging;
using DravoNia.Extensions;
using DravoNia.Extensions.Measuring;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.Utility;
using DravoNia.Imaging.Algorithms;
using DravoNia.Imaging.MorphologySegmentation;
using DravoNia.Utility;
using System.Collections.Concurrent;
using ValbeVio.MainGUI.ViewModels.BioCT;
using System.IO;
using Syncfusion.XlsIO;
using System.Windows.Interop;
using DravoNia.Modeling;
using DravoNia.Recipe;
using DravoNia.AIModeling;


namespace ValbeVio.MainGUI.ViewModels.BioCT
{
    /// <summary>
    /// Provides utility methods for working with BioCT specific tags on Fields and HISequenceList
    /// </summary>
    public static class BioCTUtil
    {
        #region Constants - Tags

        /// <summary>
        /// Keys into the Tags collections of fields and lists. Of these, the methods below read
        /// only FovTypeTag, SampleNameTag, SerialNumberTag, ExperimentIDTag, SampleIDTag and
        /// VesselTypeName.
        /// </summary>
        public const string FovTypeTag = "fov type";
        public const string MagnficationTag = "magnification";
        public const string SamplePositionTag = "sample position";
        public const string SampleNameTag = "sample name";
        public const string PlateIDTag = "plate id";
        public const string SampleIDTag = "sample id";
        public const string FovIndexTag = "fov index";
        public const string ExperimentNameTag = "experiment name";
        public const string ExperimentIDTag = "experiment id";
        public const string SerialNumberTag = "serial number";
        public const string StageModeTag = "stage mode";
        public const string OffsetsTag = "offsets";
        public const string FocusTypeTag = "focus type";
        public const string FocusTeachTag = "focus teach";
        public const string DataSetPositionLabelTag = "fov position";
        public const string VesselIDTag = "vessel id";
        public const string VesselSizeTag = "vessel size";
        public const string VesselPositionTypeTag = "vessel position type";
        public const string VesselPositionCountTag = "vessel position count";
        public const string VesselTypeName = "vessel type name";
        /// <summary>
        /// Unlike the other keys this one is capitalized, and nothing in this class reads it.
        /// </summary>
        public const string fieldColorTag = "Color";
        #endregion

        #region Methods

        /// <summary>
        /// Determines if given data set represents a BioCT experiment
        /// </summary>
        /// <param name="list">Dataset to check</param>
        /// <returns>True if tag is present, false if not</returns>
        public static bool IsExperimentList(FieldList list)
        {
            // The check looks for the vessel type name tag, first on the list itself and then on
            // any of its fields, so one tagged field is enough to return true.
            if (list == null)
                return false;
            else
                if (list.Tags.Contains(VesselTypeName))
                return true;
            else
                if (list.Fields.Any(i => i.Tags.Contains(VesselTypeName)))
                return true;

            return false;
        }


        /// <summary>
        /// Given a Field from a BioCT experiment, determines the type of field
        /// </summary>
        /// <param name="field">Field to check</param>
        /// <returns>SampleFieldType specified.  FullScan if not listed in the field</returns>
        public static SampleFieldType FindFieldType(Field field)
        {
            if (field.Tags.Contains(FovTypeTag))
            {
                // The "as" cast yields null for a non-string tag value; null matches no case and
                // falls through to the FullScan default below.
                string fieldType = field.Tags[FovTypeTag] as string;

                // Matching is exact and case-sensitive, so a value such as "tiling" or
                // "FullScan-Medium" is not matched and also gets FullScan.
                switch (fieldType)
                {
                    case "Tiling":
                        return SampleFieldType.Tiled;
                    case "FullScan-Quick":
                        return SampleFieldType.FullScan_Quick;
                    case "FullScan-Fine":
                        return SampleFieldType.FullScan_Fine;
                    case "FullScan":
                        return SampleFieldType.FullScan;
                    case "Point":
                        return SampleFieldType.Point;
                }
            }
            // Reached both when the fov type tag is absent and when its value is unrecognised.
            return SampleFieldType.FullScan;
        }


        /// <summary>
        /// Derives the plate name by cutting the sample name at its last hyphen.
        /// </summary>
        public static string GetPlateName(Field field)
        {
            string plate = TagUtil.GetStringTag(field, SampleNameTag);

            // For example "P1-A-01" has its last hyphen at index 3, giving "P1-A"; a name with no
            // hyphen is returned whole.
            int lastMarker = plate.LastIndexOf('-');

            if (lastMarker >= 0)
                plate = plate.Substring(0, lastMarker);

            return plate;
        }


        /// <summary>
        /// The three obsolete members only forward to TagUtil with the same arguments and keep the
        /// older lower-case names callable.
        /// </summary>
        [Obsolete("Replaced by TagUtil")]
        public static string getStringTag(IModel tagSource, string tag)
        {
            return TagUtil.GetStringTag(tagSource, tag);
        }


        [Obsolete("Replaced by TagUtil")]
        public static T getTagStruct<T>(IModel tagSource, string tag) where T : struct
        {
            return TagUtil.GetTagStruct<T>(tagSource, tag);
        }


        [Obsolete("Replaced by TagUtil")]
        public static T getTag<T>(IModel tagSource, string tag) where T : class
        {
            return TagUtil.GetTag<T>(tagSource, tag);
        }

        #endregion

        #region Export
        /// <summary>
        /// The first four output names are appended to savePath with no separator, so savePath
        /// needs a trailing directory separator for them to land inside that folder. The image path
        /// inserts its own backslash. Each step writes its own file.
        /// </summary>
        public static void ExportAll(Field fov, string executionTime, string savePath)
        {
            BioCTUtil.ExportKey(fov, executionTime, savePath);
            BioCTUtil.ExportFieldMeasures(fov, string.Format("{0}{1}", savePath, "Field Measurement.xlsx"));
            BioCTUtil.ExportObjectMeasures(fov, string.Format("{0}{1}", savePath, "Object Measurement.xlsx"));
            BioCTUtil.ExportTrackMeasures(fov, string.Format("{0}{1}", savePath, "Tracking Measurement.xlsx"));
            BioCTUtil.ExportField(fov, string.Format("{0}\\{1}.tif", savePath, "Result Image"));
        }

        public static void ExportKey(Field fov, string executionTime, string savePath)
        {
            // A missing tag becomes an empty string, so the key file always has all seven rows.
            string serialnumber = fov.Tags.Contains(SerialNumberTag) ? fov.Tags[SerialNumberTag].ToString() : string.Empty;
            string experimentId = fov.Tags.Contains(ExperimentIDTag) ? fov.Tags[ExperimentIDTag].ToString() : string.Empty;
            string sampleId = fov.Tags.Contains(SampleIDTag) ? fov.Tags[SampleIDTag].ToString() : string.Empty;
            string fovType = fov.Tags.Contains(FovTypeTag) ? fov.Tags[FovTypeTag].ToString() : string.Empty;

            StringBuilder sb = new StringBuilder();
            // Each row is a quoted label and a quoted value joined by a comma; values are inserted
            // as-is with no escaping of embedded quotes.
            sb.AppendLine(string.Format("\"BioStation CT serial number\",\"{0}\"", serialnumber));
            sb.AppendLine(string.Format("\"Experiment id\",\"{0}\"", experimentId));
            sb.AppendLine(string.Format("\"Sample id\",\"{0}\"", sampleId));
            sb.AppendLine(string.Format("\"FOV type\",\"{0}\"", fovType));
            sb.AppendLine(string.Format("\"Execution time stamp\",\"{0}\"", executionTime));
            sb.AppendLine(string.Format("\"CL-Quant version\",\"{0}\"", GlobalInfo.ProductVersionText));
            sb.AppendLine(string.Format("\"PC name\",\"{0}\"", System.Environment.MachineName));

            // The true argument makes the encoder emit a UTF-8 byte order mark at the start of the
            // file.
            var enc = new UTF8Encoding(true);
            string path = string.Format("{0}{1}", savePath, "Key.txt");
            // The false argument overwrites any existing Key.txt instead of appending to it.
            using (StreamWriter sw = new StreamWriter(path, false, enc))
            {
                sw.Write(sb.ToString());
                sw.Flush();
                sw.Close();
            }
        }

        public static void ExportField(Field fov, string savePath)
        {
            // SaveFov takes a job controller, so a new DummyJobController is created for this
            // single save.
            var jc = new DummyJobController();

            CoreModule.Instance.SaveFov(fov, savePath, jc);
        }

        public static void ExportFieldMeasures(Field fov, string savePath)
        {
            int sampleID = DataManager.Instance.GetSampleID(fov);
            List<string> measures = DataManager.Instance.GetSeriesMeasures(sampleID).ToList();
            // Aggregate measures whose names contain "Total of" or "Mean of" are dropped before
            // the sheets are built.
            measures.RemoveAll(s => s.Contains("Total of") || s.Contains("Mean of"));

            // The workbook is skipped entirely when no measures are left, or when the only one
            // left is "Count".
            if (measures.Count > 0 && !(measures.Count == 1 && measures[0] == "Count"))
            {
                List<string[,]> feature_sheet = new List<string[,]>();
                List<string> sheet_names = new List<string>();
                // One sheet per time point. For example, with BaseSpan 3 and measures "Area" and
                // "Count", this produces sheets "T=0" to "T=2", each a 3 by 3 grid.
                for (int t = 0; t < fov.BaseSpan; t++)
                {
                    sheet_names.Add(string.Format("T={0}", t));
                    // The grid has three rows (measure names, units, values) and one column per
                    // measure plus a label column.
                    feature_sheet.Add(new string[3, measures.Count + 1]);
                    feature_sheet[t][0, 0] = string.Empty;
                    feature_sheet[t][1, 0] = "Unit";
                    // The value row is labelled with the field's name, or "Field" when the name is
                    // empty.
                    feature_sheet[t][2, 0] = fov.Name != string.Empty ? fov.Name : "Field";
                    for (int m = 0; m < measures.Count; m++)
                    {
                        feature_sheet[t][0, m + 1] = measures[m];
                        feature_sheet[t][1, m + 1] = GetUnitString(fov, measures[m]);
                        // Field-level values are always read at Z index 0, for the current time
                        // point t.
                        double measure = DataManager.Instance.GetValueAt(measures[m], sampleID, 0, t);
                        measure = ScaleConverter.Scale(measure, fov.BaseRes.XRes, fov.BaseRes.TRes, DataManager.Instance.GetDegree(measures[m]));
                        // A NaN result leaves the cell null rather than writing "NaN".
                        if (!double.IsNaN(measure))
                        {
                            feature_sheet[t][2, m + 1] = measure.ToString();
                        }
                    }
                }
                ExportUtility.ExportExcelWorkbook(savePath, feature_sheet, sheet_names);
            }
        }

        public static void ExportObjectMeasures(Field fov, string savePath)
        {
            var objects = new HashSet<Feature>(fov.Objects);
            // Track features are excluded here; ExportTrackMeasures handles them.
            objects.RemoveWhere(ob => ob.Type == FeatureType.Track);

            int[] objectIDs = DataManager.Instance.GetSampleIDs(objects);
            string[] measures = DataManager.Instance.GetSeriesMeasures(objectIDs);

            if (measures.Length > 0)
            {
                List<string[,]> feature_sheet = new List<string[,]>();

                List<string> sheet_names = new List<string>();

                for (int t = 0; t < fov.BaseSpan; t++)
                {
                    var t_objs = new HashSet<Feature>(objects.Where(obj => obj.T == t));
                    sheet_names.Add(string.Format("T={0}", t));
                    // Rows are sized to the objects at this time point plus the header and unit
                    // rows.
                    feature_sheet.Add(new string[t_objs.Count + 2, measures.Length + 1]);
                    feature_sheet[t][0, 0] = "Object ID";
                    feature_sheet[t][1, 0] = "Unit";
                    for (int m = 0; m < measures.Length; m++)
                    {
                        feature_sheet[t][0, m + 1] = measures[m];
                        feature_sheet[t][1, m + 1] = GetUnitString(fov, measures[m]);
                    }
                    // rowIndex restarts for every sheet. It advances across all Z planes, so rows
                    // are ordered by Z and then by the order the DataManager returns IDs.
                    int rowIndex = 0;
                    for (int z = 0; z < fov.BaseDepth; z++)
                    {
                        var z_objs = new HashSet<Feature>(t_objs.Where(obj => obj.Z == z));

                        foreach (int id in DataManager.Instance.GetSampleIDs(z_objs))
                        {
                            var obj = DataManager.Instance.GetObject(id);

                            feature_sheet[t][rowIndex + 2, 0] = obj.Label.ToString();

                            for (int m = 0; m < measures.Length; m++)
                            {
                                // The value is read at the object's own Z and T, taken from the
                                // DataManager's object rather than from the loop variables.
                                double measure = DataManager.Instance.GetValueAt(measures[m], id, obj.Z, obj.T);

                                measure = ScaleConverter.Scale(measure, fov.BaseRes.XRes, fov.BaseRes.TRes, DataManager.Instance.GetDegree(measures[m]));

                                if (!double.IsNaN(measure))
                                {
                                    feature_sheet[t][rowIndex + 2, m + 1] = measure.ToString();
                                }
                            }

                            rowIndex++;
                        }
                    }
                }

                ExportUtility.ExportExcelWorkbook(savePath, feature_sheet, sheet_names);
            }
        }

        public static void ExportTrackMeasures(Field fov, string savePath)
        {
            var objects = new HashSet<Feature>(fov.Objects);
            // Only the head feature of each trajectory is kept, so each track is exported once and
            // not once per point.
            objects.RemoveWhere(ob => ob.Type != FeatureType.Track || !ob.IsTrajectoryHead);

            int[] objectIDs = DataManager.Instance.GetSampleIDs(objects);
            string[] seriesMeasures = DataManager.Instance.GetSeriesMeasures(objectIDs);
            string[] statMeasures = DataManager.Instance.GetStatMeasures(objectIDs);

            // The workbook is written if either stat or series measures exist; an empty kind just
            // yields sheets that have only the ID and Unit columns.
            if (seriesMeasures.Length > 0 || statMeasures.Length > 0)
            {
                List<string[,]> feature_sheet = new List<string[,]>();

                List<string> sheet_names = new List<string>();

                // The summary sheet takes index 0, which is why the per-time sheets below are
                // addressed as t + 1.
                sheet_names.Add("TrackSummary");
                feature_sheet.Add(new string[objectIDs.Length + 2, statMeasures.Length + 1]);
                feature_sheet[0][0, 0] = "Track ID";
                feature_sheet[0][1, 0] = "Unit";
                for (int m = 0; m < statMeasures.Length; m++)
                {
                    feature_sheet[0][0, m + 1] = statMeasures[m];
                    feature_sheet[0][1, m + 1] = GetUnitString(fov, statMeasures[m]);
                }

                for (int i = 0; i < objectIDs.Length; i++)
                {
                    int id = objectIDs[i];
                    var obj = DataManager.Instance.GetObject(id);

                    feature_sheet[0][i + 2, 0] = obj.Label.ToString();

                    for (int m = 0; m < statMeasures.Length; m++)
                    {
                        // Stat measures are read with time index 0, giving one value per track for
                        // the whole trajectory.
                        double measure = DataManager.Instance.GetValueAt(statMeasures[m], id, obj.Z, 0);

                        measure = ScaleConverter.Scale(measure, fov.BaseRes.XRes, fov.BaseRes.TRes, DataManager.Instance.GetDegree(statMeasures[m]));

                        if (!double.IsNaN(measure))
                        {
                            feature_sheet[0][i + 2, m + 1] = measure.ToString();
                        }
                    }
                }
                for (int t = 0; t < fov.BaseSpan; t++)
                {
                    // A track is listed on a time sheet only if its trajectory has a point at that
                    // time, so row counts can differ between sheets.
                    var t_objs = new HashSet<Feature>(objects.Where(obj => obj.GetTrajectoryPointAt(t) != null));

                    int[] t_objectIDs = DataManager.Instance.GetSampleIDs(t_objs);

                    sheet_names.Add(string.Format("T={0}", t));
                    feature_sheet.Add(new string[t_objectIDs.Length + 2, seriesMeasures.Length + 1]);
                    feature_sheet[t + 1][0, 0] = "Track ID";
                    feature_sheet[t + 1][1, 0] = "Unit";
                    for (int m = 0; m < seriesMeasures.Length; m++)
                    {
                        feature_sheet[t + 1][0, m + 1] = seriesMeasures[m];
                        feature_sheet[t + 1][1, m + 1] = GetUnitString(fov, seriesMeasures[m]);
                    }

                    for (int i = 0; i < t_objectIDs.Length; i++)
                    {
                        int id = t_objectIDs[i];
                        var obj = DataManager.Instance.GetObject(id);

                        feature_sheet[t + 1][i + 2, 0] = obj.Label.ToString();

                        for (int m = 0; m < seriesMeasures.Length; m++)
                        {
                            // Unlike the summary, series values are read at the sheet's time t,
                            // still using the head object's Z.
                            double measure = DataManager.Instance.GetValueAt(seriesMeasures[m], id, obj.Z, t);

                            measure = ScaleConverter.Scale(measure, fov.BaseRes.XRes, fov.BaseRes.TRes, DataManager.Instance.GetDegree(seriesMeasures[m]));

                            if (!double.IsNaN(measure))
                            {
                                feature_sheet[t + 1][i + 2, m + 1] = measure.ToString();
                            }
                        }
                    }
                }
                ExportUtility.ExportExcelWorkbook(savePath, feature_sheet, sheet_names);
            }
        }

        /// <summary>
        /// Gets the unit string for a measure depending on its distance and time degrees
        /// </summary>
        public static string GetUnitString(Field fov, string measure)
        {
            // "N/A" is returned when neither branch below applies.
            string ret = "N/A";
            DegreeCombo dc = DataManager.Instance.GetDegree(measure);
            
            string base_x = fov.BaseRes.AbbreviatedUnit(Axis.X);
            string base_t = fov.BaseRes.AbbreviatedUnit(Axis.T);
            // A degree type of 0 means the measure does not depend on that axis.
            bool distance = dc.Distance.DegreeType != 0;
            bool time = dc.Time.DegreeType != 0;

            // A unit is built when the field has a distance unit and the measure uses distance, or
            // whenever the field has a time unit. In the second case a measure with neither degree
            // returns an empty string instead of "N/A".
            if ((!string.IsNullOrEmpty(base_x) && distance) || !string.IsNullOrEmpty(base_t))
            {
                // "/" is used when the time degree is inverse; otherwise the distance and time
                // parts are joined with a separator character.
                string overUnder = dc.Time.InverseUnit ? "/" : "\u00B7";
                ret = string.Empty;
                if (distance)
                {
                    // For example, with abbreviated units "um" and "s", distance exponent 1 and an
                    // inverse time exponent of 1, this yields "um" and then "um/s" after the time
                    // part is added.
                    ret += string.Format("{0}{1}", base_x, FormatExponent(dc.Distance.Exponent, true));
                    if (time)
                    {
                        ret += overUnder;
                    }
                }
                if (time)
                {
                    // A time-only measure yields just the time unit with its exponent, with no
                    // leading separator.
                    ret += string.Format("{0}{1}", base_t, FormatExponent(dc.Time.Exponent, true));
                }
            }

            return ret;
        }

        /// <summary>
        /// Gives the exponent suffix for a unit string.
        /// </summary>
        public static string FormatExponent(int exponent, bool allowSup = true)
        {
            // Exponents 0 and 1 need no suffix. int.MinValue is also mapped to no suffix.
            if (exponent == 1 || exponent == 0 || exponent == int.MinValue)
            {
                return "";
            }
            else if (allowSup)
            {
                // Only -3, -2, 2 and 3 have dedicated character strings. Any other exponent, or
                // any exponent when allowSup is false, falls through to plain digits; for example
                // -1 gives "-1" and 4 gives "4".
                switch (exponent)
                {
                    case -3:
                        return "\u02C9\u00B3";
                    case -2:
                        return "\u02C9\u00B2";
                    case 2:
                        return "\u00B2";
                    case 3:
                        return "\u00B3";
                    default:
                        break;
                }
            }
            return exponent.ToString();
        }

        #endregion
    }
}
