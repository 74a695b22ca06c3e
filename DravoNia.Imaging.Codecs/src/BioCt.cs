/*
 * Loads microscopy fields of view into Field and FieldList objects from three kinds of input:
 * scope JSON metadata, image-list CSVs that are loose or packed in zip archives named by a
 * zipfiles.txt, and tile-grid stitching CSVs. JSON loading groups FOV scopes by serial number,
 * attaches vessel and sample tags, and fills each channel through a StitchingReader. Image-list
 * CSVs have every path resolved, their channels and z planes inferred from two folder levels, and
 * the reordered list passed to FsImageReader. Stitching CSVs are checked against their header
 * counts through caller-supplied prompts before tile offsets are computed. Time stamps and
 * measurement columns go to the DataManager singleton.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using FENDEVO;
using DravoNia.Imaging.Codecs.CtJson;
using DravoNia.Imaging.Readers;
using DravoNia.Modeling;
using DravoNia.Utility;
using AlgInterface_m;

namespace DravoNia.Imaging.Codecs
{
    // Load BioCT FOVs
    public static class BioCt
    {
        /// <summary>
        /// Shared logger for the whole class: the zip, CSV and stitching loaders send their notes,
        /// warnings and debug traces through it under the "BioCT" tag.
        /// </summary>
        internal static DravoNia.Utility.LogMessenger Msg = new DravoNia.Utility.LogMessenger("BioCT");

        /// <summary>
        /// GetExperimentID accepts a digit run of exactly this length. A run of any other length,
        /// shorter or longer, yields an empty ID rather than a truncated one.
        /// </summary>
        private const int EXP_ID_LENGTH = 13;
        /// <summary>
        /// LoadZip packs several error-correction archive paths into one tuple string with this
        /// separator and splits them again before calling LoadCsvFov. A path that itself contains
        /// this character would therefore be split into two bogus archive paths.
        /// </summary>
        private const char TMP_SPLIT_CHAR = '|';

        // UI prompter for CSV whack-a-mole
        public delegate bool YesNoPrompt(string title, string message);

        // UI prompter for Stitching loader
        // ref params let the prompter override the values
        // callers who aren't UI can merely pass the values through
        // Returns false if user cancels
        public delegate bool StitchingOverridesPrompt(int pathsPerFrame, ref bool checks, ref int overlapPixels, ref ZTRange Range);

        // file is a stitching csv when its first non-empty line is the frame header
        public static bool IsStitchingCsv(string filePath)
        {
            // FileShare.ReadWrite lets the check open a CSV that another process still holds open
            // for writing. The stream is disposed when the using block ends, including on the
            // early return inside the loop.
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var sr = new StreamReader(stream);
                // Reads line by line until the first non-empty line. Only that one line decides
                // the result, so the rest of a large CSV is never read.
                while (!sr.EndOfStream)
                {
                    var line = sr.ReadLine();
                    // Only truly empty lines are skipped. A line holding just spaces counts as the
                    // first line, and it returns false because it lacks the marker.
                    if (line != "")
                    {
                        // The exact text "Frame :" with a space before the colon is required. For
                        // example "Total Frame :51" gives true, while "Total Frame:51" gives false
                        // and the file goes to the plain CSV loader instead.
                        return line.Contains("Frame :");
                    }
                }
            }

            // Reached only for an empty file or one made entirely of empty lines.
            return false;
        }

        // file is a BioCT JSON formatted (08/2020) microscopy metadata file
        public static FieldList[] LoadJson(string path, bool delayLoading)
        {
            try
            {
                // GetScopeMetadata runs before any GetScopeField call because, besides returning
                // the vessel and sample lookup, it writes PositionLabel onto FOV scopes under each
                // dataset, and GetScopeField later copies that label into the "fov position" tag.
                var scope = Scope.Load(path);
                var refs = GetScopeMetadata(scope);
                // Key is serial#, all fovs with the same serial number are one FieldList
                var experiments = new Dictionary<string, FieldList>();
                // Taken from the JSON file name, not from its content; it is an empty string when
                // no run of exactly 13 digits precedes the extension.
                var id = GetExperimentID(path);

                // Turn the flat list of scopes into a list of fields, the same scope may appear more than once
                foreach (var fov in scope.GetScopes(node => node.Index != -1))
                {
                    // Search for a matching experiment in the list of results
                    var fieldKey = fov.SerialNumber ?? fov.Index.ToString();// for backward compatibility
                    FieldList field;
                    // The first FOV seen for a key creates the FieldList and sets its tags, and
                    // later FOVs with the same key only add fields. The group tags therefore come
                    // from the first FOV of each group. For example, two FOVs with serial "A" and
                    // one with a null serial and Index 3 produce two lists, keyed "A" and "3".
                    if (!experiments.TryGetValue(fieldKey, out field))
                    {
                        // not found create a new one
                        field = new FieldList(fov.ExpName);
                        field.Tags["Uri"] = path;
                        field.Tags["serial number"] = fov.SerialNumber;
                        field.Tags["experiment id"] = id;
                        field.Tags["user"] = fov.User;
                        field.Tags["published"] = fov.Published;
                        field.Tags["macro path"] = fov.MacroPath;
                        // The stage mode tag is written only when present, so consumers see a
                        // missing key rather than a null value.
                        if (fov.StageMode != null)
                        {
                            field.Tags["stage mode"] = fov.StageMode;
                        }
                        experiments[fieldKey] = field;
                    }

                    // Each FOV becomes its own Field and is appended in enumeration order. A scope
                    // that appears more than once in the tree is added once per appearance.
                    var channel = GetScopeField(fov, refs, path, id, delayLoading);
                    field.Fields.Add(channel);
                }

                // An input with no indexed FOV scopes is turned into an error here. The catch
                // below then wraps it like any other failure.
                if (experiments.Values.Count == 0)
                {
                    throw new Exception("No positions found");
                }

                // The array follows the dictionary's value order. Callers should not rely on it
                // matching serial-number order.
                var result = new FieldList[experiments.Values.Count];
                experiments.Values.CopyTo(result, 0);

                return result;
            }
            catch (Exception ex)
            {
                // Every failure, including "No positions found", reaches the caller wrapped in the
                // same DravoNiaException.
                throw new DravoNiaException("Unable to load from BioCT JSON file", true, ex);
            }
        }

        // BIO-128
        // file is a BioCT JSON formatted (08/2020) microscopy metadata file
        // It should've already been checked against serialID, plateID, sampleID, fovType
        public static Field LoadJsonFrame(string path, string serialID, string plateID, string sampleID, string fovType, DateTimeOffset timeStamp, bool delayLoading)
        {
            try
            {
                Field result = null;
                var scope = Scope.Load(path);
                var refs = GetScopeMetadata(scope);
                var id = GetExperimentID(path);

                // We get only 1 because they all should get cropped to a 1-frame field anyway.
                var matchedFOV = scope.GetScopes(node =>
                                    node.Index != -1
                                    && node.SerialNumber == serialID
                                    && node.PlateID == plateID
                                    && node.SampleID == sampleID
                                    && node.FovType == fovType
                                    && (CollUtil.FindIndex(node.T, offset => offset == timeStamp) != -1));
                // A scope qualifies only if all four identifiers are equal and at least one entry
                // of its T list equals timeStamp. When several scopes qualify, only the first is
                // loaded.
                if (matchedFOV.Count > 0)
                {
                    // The full multi-frame field is built first. The crop below then reduces it to
                    // the requested time point.
                    result = GetScopeField(matchedFOV[0], refs, path, id, delayLoading);

                    // Crop away the (N-1) frames: We find the matching timestamp and crop from there
                    var frameIndex = -1;
                    // Only channel 0's frame list is searched. GetT turns each stored frame number
                    // into a time value to compare with timeStamp, so every channel is cropped at
                    // the frame found in channel 0.
                    for (int i = 0; i < matchedFOV[0].C[0].T.Length; i++)
                    {
                        var time = matchedFOV[0].C[0].GetT(matchedFOV[0].C[0].T[i]);
                        if (timeStamp == time)
                        {
                            // The stored T entry, not the loop position i, becomes the frame
                            // index. For example, if T is {4, 7, 9} and the second time matches,
                            // the frame index is 7 rather than 1.
                            frameIndex = matchedFOV[0].C[0].T[i];
                            break;
                        }
                    }
                    if (frameIndex != -1)
                    {
                        // frameIndex is passed as both bounds of one axis of the crop range, which
                        // leaves a one-frame field. The uncropped original is disposed once the
                        // cropped copy exists, so only the copy is returned.
                        var cropped = result.Crop(new ZTRange(0, frameIndex, 0, frameIndex), false) as Field;
                        result.Dispose();
                        result = cropped;
                    }
                    else
                    {
                        // Reached when the scope matched on a T offset but channel 0's converted
                        // times do not contain timeStamp. The catch below wraps this like every
                        // other failure.
                        throw new Exception("Time frame not found");
                    }
                }
                else
                {
                    throw new Exception("No matching FOV found");
                }

                return result;
            }
            catch (Exception ex)
            {
                // Matches LoadJson: any failure, including the two "not found" cases above,
                // reaches the caller as the same wrapped DravoNiaException.
                throw new DravoNiaException("Unable to load from BioCT JSON file", true, ex);
            }
        }

        /// <summary>
        /// Returns tag dictionaries keyed two ways: by vessel id for vessel-wide tags, and by
        /// "vesselId&lt;TAB&gt;samplePos" for per-sample tags. As a side effect it labels every FOV
        /// under each dataset with a 1-based position number.
        /// </summary>
        private static Dictionary<string, Dictionary<string, object>> GetScopeMetadata(Scope scope)
        {
            var result = new Dictionary<string, Dictionary<string, object>>();

            // Vessels lacking both VesselType and a local "id" are skipped entirely, and so are
            // their samples.
            foreach (var vessel in scope.GetScopes(node => node.Type == ScopeType.Vessel))
            {
                var id = vessel.VesselType ?? vessel.LocalLookup("id");
                if (id != null)
                {
                    // Only Sample-type nodes in the vessel's Enclosed list count. Their count
                    // feeds "vessel position count" and the fallback sample numbering below.
                    var samples = vessel.Enclosed.FindAll(node => (node.Type == ScopeType.Sample));

                    var vesselInfo = new Dictionary<string, object>();
                    // Each vessel tag falls back to a fixed default. The name falls back to the
                    // id, product id and vessel id to "0000", and product name to "Standard".
                    // Position type becomes "None" when the vessel has no samples and "Unknown"
                    // otherwise.
                    vesselInfo["vessel type name"] = vessel.LocalLookup("name") ?? id;
                    vesselInfo["vessel product id"] = vessel.LocalLookup("product id") ?? "0000";
                    vesselInfo["vessel id"] = vessel.LocalLookup("id") ?? "0000";
                    vesselInfo["vessel product name"] = vessel.LocalLookup("product name") ?? "Standard";
                    vesselInfo["vessel position type"] = vessel.LocalLookup("type") ?? ((samples.Count == 0) ? "None" : "Unknown");
                    vesselInfo["vessel position count"] = samples.Count;
                    int width;
                    int height;
                    // The size tag is written only when both width and height parse as integers.
                    // The width and height variables are reused below as scratch for sample center
                    // and diameter.
                    if (int.TryParse(vessel.LocalLookup("width"), out width) && int.TryParse(vessel.LocalLookup("height"), out height))
                    {
                        vesselInfo["vessel size"] = new Size(width, height);
                    }
                    // A later vessel with the same id replaces the earlier entry.
                    result[id] = vesselInfo;

                    // calculate the dimensions
                    for (int index = 0; index < samples.Count; index++)
                    {
                        var sample = samples[index];

                        var sampleInfo = new Dictionary<string, object>();

                        // Center x and y are parsed into the reused width and height variables;
                        // the center tag is set only when both parse.
                        if (int.TryParse(sample.LocalLookup("center x"), out width) && int.TryParse(sample.LocalLookup("center y"), out height))
                        {
                            sampleInfo["sample position center"] = new Point(width, height);
                        }
                        if (int.TryParse(sample.LocalLookup("diameter"), out width))
                        {
                            sampleInfo["sample position diameter"] = width;
                        }

                        // Samples without SamplePos are numbered by their 1-based order in the
                        // vessel. For example, the third such sample under vessel "V" is stored as
                        // "V<TAB>3". GetScopeField builds the same tab-separated key, defaulting
                        // the position to "1".
                        var sampleKey = sample.SamplePos ?? (index + 1).ToString();
                        result[String.Format("{0}\t{1}", id, sampleKey)] = sampleInfo;
                    }
                }
            }
            // Positions are numbered per dataset, so equal coordinates in different datasets are
            // numbered independently.
            foreach (var dataset in scope.GetScopes(node => node.Type == ScopeType.Dataset))
            {
                // Collect the distinct positions
                var positions = new List<PointD>();
                // First pass: collects each distinct (X, Y) pair once, relying on PointD equality.
                // The Contains check is a linear search, so the pass grows quadratically with the
                // number of distinct positions.
                foreach (var fov in dataset.GetScopes(node => node.Index != -1))
                {
                    var xy = new PointD(fov.X, fov.Y);
                    if (!positions.Contains(xy))
                    {
                        positions.Add(xy);
                    }
                }

                // Enumerate them in scan row-by-row order.
                positions.Sort();

                // Second pass: every FOV, including ones that share coordinates, gets the 1-based
                // index of its coordinates in the sorted list.
                foreach (var fov in dataset.GetScopes(node => node.Index != -1))
                {
                    var xy = new PointD(fov.X, fov.Y);
                    var index = positions.IndexOf(xy);
                    // For example, if a FOV's point sorts second among the distinct positions, it
                    // is labelled "Position 2", and every FOV at that point gets the same label.
                    fov.PositionLabel = string.Format("Position {0}", index + 1);
                }
            }
            return result;
        }

        /// <summary>
        /// Builds one Field for a single FOV scope. It copies identifying tags, merges the vessel
        /// and sample tags from refs, sets resolution and frame rate, and then creates one Image
        /// per channel. Each Image is filled through its own StitchingReader built from that
        /// channel's StitchInfo.
        /// </summary>
        private static Field GetScopeField(Scope scope, Dictionary<string, Dictionary<string, object>> refs, string path, string experimentID, bool delayLoading)
        {
            var field = new Field();
            field.Tags["experiment uri"] = path;
            field.Tags["experiment name"] = scope.ExpName;
            field.Tags["serial number"] = scope.SerialNumber;
            field.Tags["experiment id"] = experimentID;
            // Sample tags are written when either the sample id or the sample position exists, and
            // each falls back on the other. For example, a scope with only SamplePos "B2" gets
            // "B2" as sample id, name and position.
            if (scope.SampleID != null || scope.SamplePos != null)
            { 
                field.Tags["sample id"] = scope.SampleID ?? scope.SamplePos;
                field.Tags["sample name"] = scope.SampleName ?? scope.SampleID ?? scope.SamplePos;
                field.Tags["sample position"] = scope.SamplePos ?? scope.SampleID;
                field.Tags["plate id"] = scope.PlateID;
            }
            if (scope.VesselType != null)
            {
                Dictionary<string, object> info;
                // Vessel-wide tags are copied first and per-sample tags second, so a key present
                // in both takes the per-sample value.
                if (refs.TryGetValue(scope.VesselType, out info))
                {
                    foreach (var kvp in info)
                    {
                        field.Tags[kvp.Key] = kvp.Value;
                    }
                }
                // "1" matches the fallback numbering for the first sample in GetScopeMetadata, so
                // a scope without SamplePos picks up the first sample's tags.
                var key = String.Format("{0}\t{1}", scope.VesselType, scope.SamplePos ?? "1");
                if (refs.TryGetValue(key, out info))
                {
                    foreach (var kvp in info)
                    {
                        field.Tags[kvp.Key] = kvp.Value;
                    }
                }
            }
            // Written after the refs merge, so a product id on the scope overrides the one copied
            // from the vessel, including the "0000" default.
            if (scope.VesselProductId != null)
            {
                field.Tags["vessel product id"] = scope.VesselProductId;
            }
            field.Tags["fov type"] = scope.FovType ?? "Default";
            field.Tags["fov index"] = scope.Index;
            field.Tags["fov position"] = scope.PositionLabel;
            // Magnification is tagged only when positive; zero or negative values leave the tag
            // absent.
            if (scope.Magnification > 0)
            {
                field.Tags["magnification"] = scope.Magnification;
            }

            field.BaseRes = new FourRes(scope.XInterval, scope.YInterval);
            if (!double.IsNaN(scope.FPS))
            {
                field.FPS = scope.FPS;
            }

            // stitched whole-well-survey
            var needsStitching = false;
            // First pass over channels: builds every StitchInfo and settles Z for all channels. It
            // must finish before the image loop because needsStitching depends on every channel.
            var stitchings = new StitchInfo[scope.C.Length];
            for (var index = 0; index < scope.C.Length; ++index)
            {
                Channel channel = scope.C[index];
                stitchings[index] = new StitchInfo(channel, Path.GetDirectoryName(path));
                // Z is cleared on channels whose paths do not require it. needsStitching becomes
                // true when at least one channel still has Z after this check.
                if (channel.ZExists)
                {
                    if (!stitchings[index].Paths.IsZRequired)
                    {
                        channel.ClearZ();
                    }
                    needsStitching |= channel.ZExists;
                }
            }

            for (var index = 0; index < scope.C.Length; ++index)
            {
                Channel channel = scope.C[index];
                // The second argument is true only for a channel that has no Z while some other
                // channel kept its Z.
                var image = new Image(field, needsStitching && !channel.ZExists, false, new FourCoord(scope.X, scope.Y), new FourSpace(scope.Width, scope.Height, channel.ZCount, channel.TCount), field.BaseRes, channel.BitDepth, ImageType.Float);
                image.Name = channel.Name;

                // The offsets tag is set only when the channel has exactly one offset, and then
                // holds that single value.
                if (ArrayUtil.CountElements(channel.Offsets) == 1)
                {
                    image.Tags["offsets"] = channel.Offsets[0];
                }
                // The focus type and focus teaching arrays are tagged only when they hold exactly
                // one entry per time point of the image (its Span); any other length is left out.
                if (ArrayUtil.CountElements(channel.FocusTypes) == image.Span)
                {
                    image.Tags["focus type"] = channel.FocusTypes;
                }
                if (ArrayUtil.CountElements(channel.FocusTeaching) == image.Span)
                {
                    image.Tags["focus teach"] = channel.FocusTeaching;
                }
                if (!ArrayUtil.IsNullOrEmpty(channel.Lights))
                {
                    image.Tags["light sources"] = channel.Lights;
                }

                // The metadata reports the scope's total channel count while the reader is built
                // per channel. The index given to Fill below selects which channel this image
                // reads.
                var info = new ImageMetaData(image.Width, image.Height, image.Depth, image.Span, scope.C.Length, image.Precision);
                var reader = new StitchingReader(info, stitchings[index]);
                // The reader is kept in the transient tags so it stays reachable from the image
                // after loading.
                image.TransientTags["stitching reader"] = reader;
                image.Fill(reader, index, delayLoading, null);

                field.Channels.Add(image);
                // The last argument tells SetChannelColor whether the field has more than one
                // channel.
                ImagingUtility.SetChannelColor(field, index, channel.Color, scope.C.Length > 1);
            }

            return field;
        }

        /// <summary>
        /// For example, "C:\data\run_1234567890123.json" gives "1234567890123". The scan starts
        /// just before the last period, skips back over non-digits, then over the digit run. The
        /// run need not touch the period, so "run_1234567890123_a.json" gives the same ID. A path
        /// without a period gives "".
        /// </summary>
        public static string GetExperimentID(string path)
        {
            // Return the experiment ID (EXP_ID_LENGTH digits preceding the last period)
            string experimentID = string.Empty;

            int i = path.LastIndexOf(".") - 1;
            // Stops at position 0 at the latest, so index 0 is only examined by the digit test
            // below.
            while (i > 0 && !char.IsDigit(path[i]))
            {
                --i;
            }

            if (i >= 0 && char.IsDigit(path[i]))
            {
                int end = i;
                // Walks back while the previous character is a digit; i ends on the first digit of
                // the run and end stays on the last.
                while (i > 0 && char.IsDigit(path[i-1]))
                {
                    --i;
                }

                // end - i is one less than the digit count, so 12 here means exactly 13 digits. A
                // run of 12 or 14 digits leaves the ID empty.
                if ((end - i) == (EXP_ID_LENGTH-1))
                {
                    experimentID = path.Substring(i, end - i + 1);
                }
            }
            return experimentID;
        }

        /// <summary>
        /// Builds a display name. FovName is used as is when present; otherwise the name is the
        /// space-joined list of the optional sample name, the formatted magnification with "x", the
        /// FOV type, and the X and Y values prefixed with "x" and "y".
        /// </summary>
        private static string GetName(Scope fov)
        {
            // BIO-128 change to use FovName
            if (fov.FovName != null)
            {
                return fov.FovName;
            }

            var parts = new List<string>();
            if (fov.SampleName != null)
            {
                parts.Add(fov.SampleName);
            }
            parts.Add(Template.Format(fov.Magnification, 2) + "x");
            parts.Add(fov.FovType);
            parts.Add("x" + Template.Format(fov.X, 6));
            parts.Add("y" + Template.Format(fov.Y, 6));

            // string.Join treats a null FovType as an empty element, which leaves two adjacent
            // spaces in the name.
            return string.Join(" ", parts);
        }

        /// <summary>
        /// Routes a CSV to one of two loaders by its first non-empty line. The stitching path
        /// ignores quellUppercase, and the plain path ignores the stitching mode and the prompters.
        /// Either way a single Field is wrapped in a new FieldList.
        /// </summary>
        public static FieldList LoadCsv(string filePath, StitchAlignment StitchingMode, bool delayLoading, bool quellUppercase, bool allData, YesNoPrompt ignorePrompt, YesNoPrompt ignoreAllPrompt, StitchingOverridesPrompt stitchPrompt, IJobController pv)
        {
            Field fov = null;
            // IsStitchingCsv opens the file a first time here; the chosen loader then reads it
            // again from the start.
            if (IsStitchingCsv(filePath))
            {
                fov = LoadStitchingFov(filePath, StitchingMode, delayLoading, allData, ignorePrompt, ignoreAllPrompt, stitchPrompt, pv);
            }
            else
            {
                // A null zipBase tells LoadCsvFov the CSV is a loose file on disk, not an entry
                // inside an archive.
                fov = LoadCsvFov(filePath, null, delayLoading, quellUppercase, allData, pv);
            }

            if (fov != null)
            {
                // A null Field yields a null list rather than an empty one.
                return new FieldList(fov);
            }
            return null;
        }

        /// <summary>
        /// Reads zipfiles.txt from the archive and groups its rows into FOV entries, each an image
        /// folder with one or more error-correction archives. It then loads every entry through
        /// LoadCsvFov into one FieldList named after the archive file.
        /// </summary>
        public static FieldList LoadZip(string filePath, bool delayLoading, bool quellUppercase, bool allData, IJobController pv)
        {
            // A null controller is replaced by DummyJob so the using block always has a job to
            // dispose.
            using (pv == null ? (IJob)new DummyJob() : pv.StartJob("Reading archive..."))
            {
                try
                {
                    // Get zipfiles.txt to find the other experiments stitched together
                    string[] allRows;
                    ZipEntry zipfile;
                    // The archive is opened only to read the text list; it is disposed before any
                    // image data is loaded.
                    using (ZipFile archive = new ZipFile(filePath))
                    {
                        // Look for zipfiles.txt
                        zipfile = archive.GetEntry("zipfiles.txt");
                        // A missing zipfiles.txt returns null with a note instead of throwing.
                        if (zipfile == null)
                        {
                            Msg.Note("Zip archive does not contain a zipfiles.txt.");
                            return null;
                        }

                        // Every line of the list is read into memory here, before any row is
                        // interpreted.
                        allRows = FileUtil.ReadList(archive.GetInputStream(zipfile));
                    }

                    // Import archives in the text file
                    {
                        // Item1 holds the image folder token as written in the list; Item2 holds
                        // one or more full error-correction archive paths joined by
                        // TMP_SPLIT_CHAR.
                        var archivesInFOV = new List<Tuple<string, string>>(); //key (imageArchivePath), value (errorCorrectionArchivePath)
                        string root = Path.GetDirectoryName(filePath);
                        // These two hold the previous accepted row's paths, so consecutive rows
                        // can be merged or skipped as repeats.
                        string lastImageArchivePath = null;
                        string lastErrorCorrectionPath = null;
                        string missing = null;
                        // Declared outside the loop so the warning at the end can report how many
                        // rows were processed before a missing archive stopped the scan.
                        int i = 0;
                        for (; i < allRows.Length; i++)
                        {
                            // Rows mentioning "macro" in any letter case are skipped before
                            // tokenising.
                            if (allRows[i].ToUpper().Contains("MACRO"))
                                continue;//skip a bonus column of data which is present sometimes

                            // Splits on colon, capital F and space with empty parts removed. For
                            // example, "Detail\x.zip Sub\y.zip" becomes ["Detail\x.zip",
                            // "Sub\y.zip"]. Capital F inside a path also splits it, which usually
                            // produces a token count other than two.
                            var tokens = allRows[i].Split(new string[] { ":", "F", " " }, StringSplitOptions.RemoveEmptyEntries);

                            // Only rows with exactly two tokens, the second ending in ".zip" in
                            // any case, are used; every other row is silently skipped.
                            if (tokens.Length != 2 || !tokens[1].ToUpper().EndsWith(".ZIP"))
                                continue;//skip the stuff we're not sure about. It's a guess that any hits in this context are a legitimate files to import.

                            // The first token stays relative, while the second is joined to the
                            // folder of the outer zip file.
                            var imageArchivePath = tokens[0];
                            var errorCorrectionArchivePath = Path.Combine(root, tokens[1]);
                            // A new image token starts a new FOV entry. Rows repeating the
                            // previous image token extend the last entry with more
                            // error-correction archives instead.
                            if (imageArchivePath != lastImageArchivePath)
                            {//new imagery
                                // The existence check is skipped when the archive equals the
                                // previous row's archive. The first missing archive stops the
                                // scan, and entries added before it are kept.
                                if (errorCorrectionArchivePath != lastErrorCorrectionPath && !File.Exists(errorCorrectionArchivePath))
                                {
                                    missing = errorCorrectionArchivePath;
                                    break;
                                }
                                archivesInFOV.Add(new Tuple<string, string>(imageArchivePath, errorCorrectionArchivePath));
                                lastImageArchivePath = imageArchivePath;
                            }
                            else
                            {//extended stitch with same imagery
                                // A repeat of the previous row's archive under the same image
                                // token is ignored, so no duplicate lands in the joined list.
                                if (errorCorrectionArchivePath == lastErrorCorrectionPath)
                                    continue;

                                // When an extending archive is missing, the whole entry being
                                // extended is dropped before the scan stops, so no FOV is loaded
                                // with only part of its archives.
                                if (!File.Exists(errorCorrectionArchivePath))
                                {
                                    missing = errorCorrectionArchivePath;
                                    archivesInFOV.RemoveAt(archivesInFOV.Count - 1);// we were merging these with following lines, we need to pull the last one back out
                                    break;
                                }

                                // Appends the archive to the entry's joined string, so the entry
                                // grows as "a.zip|b.zip|c.zip" with one path per merged row.
                                var item = archivesInFOV[archivesInFOV.Count - 1];
                                archivesInFOV[archivesInFOV.Count - 1] = new Tuple<string, string>(
                                    item.Item1,
                                    item.Item2 + TMP_SPLIT_CHAR + errorCorrectionArchivePath
                                    );
                            }
                            // Updated only for rows that reach the end of the loop body, so the
                            // skipped rows above do not change what counts as the previous
                            // archive.
                            lastErrorCorrectionPath = errorCorrectionArchivePath;
                        }

                        var fov = new FieldList();
                        fov.Name = Path.GetFileNameWithoutExtension(filePath);
                        // Archive names ending in "_01" are shortened before being used as the
                        // list name.
                        if (fov.Name.EndsWith("_01"))
                        {
                            fov.Name = fov.Name.Slice(-3);// take off the bonus file number
                        }

                        foreach (var item in archivesInFOV)
                        {
                            string filesExpected;

                            string imageArchivePath = item.Item1;
                            // The CSV's address inside the archives uses forward slashes. For
                            // example, image token "Run\Detail" gives "Run/Detail/micro.csv".
                            string imageListPath = imageArchivePath.Replace(@"\", "/") + "/"; //forward slashes because the path is sought within ZIP files
                            filesExpected = @"micro.csv";
                            imageListPath += filesExpected;

                            // One nested job per entry, weighted by the entry count, so progress
                            // advances evenly across entries.
                            var jobItem = pv == null ? (IJob)new DummyJob() : pv.StartNestedJob((double)archivesInFOV.Count, imageListPath);
                            try
                            {
                                // The joined string is split back into the list LoadCsvFov treats
                                // as zipBase. That method searches these archives for the CSV and
                                // for each image it lists.
                                string[] imageAndErrorCorrectionPaths = item.Item2.Split(new char[] { TMP_SPLIT_CHAR }); //eg [20190701\Detail\Detail_0001__Pos0000_01.zip, SystemData\RefocusInfo\20190701\0001\Detail\Detail_0001__Pos0000_01.csv]

                                try
                                {
                                    fov.Add(LoadCsvFov(imageListPath,
                                        imageAndErrorCorrectionPaths,
                                        delayLoading,
                                        quellUppercase,
                                        allData,
                                        pv
                                    ));
                                }
                                catch (Exception ex) //some archives were sporadically missing a tile or two, most likely a data collection error; keep the partial dataset
                                {
                                    // Failures are sorted by message text: one containing "not
                                    // found" ends loading and returns the FOVs gathered so far,
                                    // and anything else propagates.
                                    if (ex.Message.Contains("not found"))
                                    {
                                        Msg.Warning("Unable to find FOV data: {0}.  Imported {1} of {2} FOVs.", imageListPath, fov.Fields.Count, archivesInFOV.Count);
                                        // This early return skips the missing-archive warning at
                                        // the end of the method, so that warning only appears when
                                        // every listed entry loaded.
                                        return fov;
                                    }
                                    else throw;
                                }
                            }
                            finally
                            {
                                // Disposed in finally so the nested job also closes on the early
                                // return and on rethrown errors.
                                jobItem?.Dispose();
                            }
                        }

                        // i is the row where the scan stopped. For example, a missing archive on
                        // the fifth of twenty rows reports "Processed 4 of 20 entries".
                        if (missing != null)
                        {
                            Msg.Warning("Unable to find referenced archive: {0}.  Processed {1} of {2} entries.", missing, i, allRows.Length);
                        }
                        return fov;
                    }
                }
                catch (ZipException exc)
                {
                    // Only zip library errors are wrapped; other exceptions reach the caller
                    // unchanged.
                    throw new DravoNiaException("Error reading zip file.", true, exc);
                }
            }
        }//end LoadZip()

        /// <summary>
        /// Imports a standalone folder of shot images or a folder containing *\*.zip files with 1st-level in nested \micro.csv for full paths to imagery
        /// </summary>
        /// <param name="filePath">Path to "micro.csv"; or, "zipMicro\micro.csv" if nested within a "zipfiles.txt"</param>
        /// <param name="zipBase">Sequential list of paths to archives that could not be located via filePath; could be null</param>
        /// <param name="delayLoading"></param>
        /// <param name="quellUppercase">Change image files with uppercase extension to lowercase</param>
        /// <param name="allData"></param>
        /// <param name="pv"></param>
        /// <returns></returns>
        private static Field LoadCsvFov(string filePath, IList<string> zipBase, bool delayLoading, bool quellUppercase, bool allData, IJobController pv)
        {
            // Load the data csv
            using (IJob job = pv == null ? new DummyJob() : pv.StartJob("Reading..."))
            {
                // The whole load sits inside this try so argument errors from path handling can be
                // rethrown as IOException at the end.
                try
                {
                    // Image paths in the CSV are resolved relative to this folder. For archive
                    // entries it is a folder name inside the archive rather than on disk.
                    var containingDirectoryPath = Path.GetDirectoryName(filePath);
                    // An empty archive list is treated the same as null. Any other list switches
                    // the folder to forward slashes because files inside archives are addressed
                    // that way.
                    if (null != zipBase)
                    {
                        if (zipBase.Count == 0)
                            zipBase = null;
                        else
                        {
                            containingDirectoryPath = containingDirectoryPath.Replace('\\', '/');
                            //not dealing with OS-specific file system path to file within an archive. it uses forward slashes "e.g.C:/dataFromPLM/Archives/20190701/1/Detail/Detail1_0001__Pos0000_01.zip/Detail/Detail1_0001__Pos0000_01.csv" 
                        }
                    }
                    // micro.csv - header for the experiment, one line per image set (ie the 4 different lightpaths for that channel)
                    string[,] table = null;

                    // File might be a loose DemoPLM micro.csv, or one inside a PLM archive
                    if (null == zipBase)
                        table = TableUtil.ReadCsv(filePath);
                    else
                    {
                        // The search for the CSV starts at the second archive. If no archive holds
                        // it the index wraps back to 0, so a list of three archives that finds the
                        // CSV only in the third reads from the third.
                        int i = 1;
                        for (; i < zipBase.Count; i++)//start at [1] because [0] was just proven to not have it, else we'd be in this else
                        {
                            if (FileUtil.Exists(zipBase[i], filePath))
                                break;//found where the file lives
                        }
                        if (i == zipBase.Count)
                            i = 0;
                        // The CSV text is extracted from the chosen archive and parsed as a table;
                        // row 0 is the header row.
                        table = TableUtil.ReadCsv(FileUtil.ReadUnpacked(zipBase[i], filePath));
                    }
                    job.Advance();

                    // Get images meta-info
                    List<string> ctwList = new List<string>();
                    // Defaults describe a flat list: one image per slot, one z plane, axis order
                    // "XYCZT", and a null ordering meaning rows stay in file order.
                    int spans = 1;
                    int zDims = 1;
                    string labelList = "XYCZT";
                    // ordering maps each data row to its slot in the reordered list, and sponiards
                    // maps each slot back to its row, with -1 marking an empty slot.
                    int[] ordering = null;
                    int[] sponiards = null;
                    // Holds the archive each image lives in, row by row; it stays null for loose
                    // files.
                    string[] wretched = null;
                    string[] legs = null;
                    int fileNameColumn = -1;
                    int timeStampColumn = -1;
                    int magnificationColumn = -1;
                    int calibrationColumn = -1;
                    using (pv == null ? (IJob)new DummyJob() : pv.StartJob("Parsing..."))
                    {
                        // Metadata from micro.csv
                        if (table.GetLength(0) < 2)//should have at least 1 line with our keys and another line of image path to import
                            throw new DravoNiaException("Too few lines in input file for import.");

                        // First pass matches exact header text; the last column bearing a given
                        // header wins.
                        for (int J = 0; J < table.GetLength(1); J++)
                        {
                            if ("File Name" == table[0, J])
                                fileNameColumn = J;
                            else if ("Time Stamp" == table[0, J]) //may not exist
                                timeStampColumn = J;
                            else if ("Magnification" == table[0, J])
                                magnificationColumn = J;
                            else if ("XYcalibration" == table[0, J])
                                calibrationColumn = J;
                        }
                        // Fallback: the first column whose first data row resolves to an existing
                        // file, tested relative to the containing folder.
                        if (-1 == fileNameColumn)
                        {//need to choose a column that has image files, since label has been observed to change from "File List" to "File Name"
                            for (int J = 0; J < table.GetLength(1); J++)
                            {
                                var fullPath = FileUtil.GetFullPath(table[1, J], containingDirectoryPath);
                                if (null != fullPath)
                                {
                                    fileNameColumn = J;
                                    break;
                                }
                            }
                        }
                        // Fallback: the first column whose first data value parses as a date after
                        // prefixing "20" and turning underscores into "T", accepted only when its
                        // year is above 1977. Parse errors are swallowed so each column can be
                        // tried.
                        if (-1 == timeStampColumn)
                        {//need to choose a column that has time stamp (if it exists), since label could change
                            for (int J = 0; J < table.GetLength(1); J++)
                            {
                                try
                                {
                                    var time = DateTime.Parse("20" + table[1, J].Replace('_', 'T'));
                                    if (time.Year > 1977)//a valid time
                                    {
                                        timeStampColumn = J;
                                        break;
                                    }
                                }
                                catch { }
                            }
                        }
                        // Without a file column nothing can be loaded, so this throws; a missing
                        // time column only disables time stamps later.
                        if (-1 == fileNameColumn)
                        {
                            throw new DravoNiaException("Unable to find valid images.", true);
                        }

                        // Resolve the image paths of the file column
                        var missed = 0;
                        // Set when an unresolved path involves a mapped drive according to
                        // FileUtil.AnyMapped. It only adds a retry hint to the error text.
                        bool madless = false;
                        try
                        {
                            // One entry per data row, since the header row is excluded.
                            legs = new string[table.GetLength(0) - 1];
                            if (null == zipBase)
                            {
                                for (int L = 0; L < legs.Length; L++)
                                {
                                    // GetFullPath returns null for a path that does not resolve;
                                    // each null is counted as missed.
                                    legs[L] = FileUtil.GetFullPath(table[L + 1, fileNameColumn], containingDirectoryPath);

                                    if (null == legs[L])
                                    {
                                        missed++;
                                        madless |= FileUtil.AnyMapped(new string[2] { table[L + 1, fileNameColumn].ToString(), containingDirectoryPath });
                                    }
                                }
                            }
                            else
                            {
                                // x is a cursor into zipBase that only moves forward. Each image
                                // is looked up in the current archive, then in the next one, which
                                // advances the cursor. With archives [A, B], rows 1–3 found in A
                                // and rows 4–5 in B, row 4 misses A, is found in B and moves the
                                // cursor to B. An image found in neither is counted as missed.
                                wretched = new string[legs.Length];
                                int x = 0;
                                for (int L = 0; L < legs.Length; L++)
                                {//legs[L] starts out generally as "Detail\Detail_1_1_1_1.jpg"
                                    // The archive-internal path joins the CSV's folder with the
                                    // listed name, converting backslashes; for example
                                    // "Detail\a_1.jpg" under "Run" becomes "Run/Detail/a_1.jpg".
                                    legs[L] = containingDirectoryPath + "/" + table[L + 1, fileNameColumn].Replace('\\', '/');//use forward slash to remain cross-platform
                                    if (x < zipBase.Count)
                                    {
                                        if (FileUtil.Exists(zipBase[x], legs[L]))
                                            wretched[L] = zipBase[x];
                                        else if (x + 1 < zipBase.Count && FileUtil.Exists(zipBase[x + 1], legs[L]))
                                        {
                                            x++;
                                            wretched[L] = zipBase[x];
                                        }
                                    }

                                    if (null == wretched[L])
                                    {
                                        missed++;
                                    }
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            throw new DravoNiaException("Unable to find valid images.", true, exc);
                        }
                        // All images missing gives one message and only some missing gives
                        // another. Both throw, so an image list with gaps is never loaded partly
                        // here.
                        if (missed == legs.Length)
                        {
                            throw new DravoNiaException("Unable to find any images." + (madless ? "  With networked drives it may be worth a second try." : ""), true);
                        }
                        else if (missed > 0)
                        {
                            throw new DravoNiaException(string.Format("Unable to find {0} out of {1} images." + (madless ? "  With networked drives it may be worth a second try." : ""), missed, legs.Length));
                        }

                        // Uppercase extensions are changed only for loose files; paths inside
                        // archives are left as they are.
                        if (null == zipBase && quellUppercase)
                        {
                            legs = FileUtil.QuellUppercaseExtension(legs);
                        }

                        try
                        {
                            // The first image's parent folder (leaf) and grandparent folder (nest)
                            // decide the layout. IdentifyDim returns 3, 4 or -1 for each.
                            var leaf = Path.GetFileName(Path.GetDirectoryName(legs[0])) ?? "";
                            var nest = Path.GetFileName(Path.GetDirectoryName(Path.GetDirectoryName(legs[0]))) ?? "";
                            var leafDim = IdentifyDim(leaf);
                            var nestDim = IdentifyDim(nest);

                            // If neither level is recognised the list stays flat and no grouping
                            // is attempted.
                            if (leafDim != -1 || nestDim != -1)//otherwise it's just a flat folder of files
                            {
                                // The lists are seeded with the first image's folder names so
                                // those names get index 0.
                                List<string> leaves = new List<string> { leaf };
                                List<string> nests = new List<string> { nest };
                                var leafVals = new int[legs.Length];//leaf folder "Position0000" etc. containing images
                                var nestVals = new int[legs.Length];//associated parent folder "Zoom10x"

                                // Each image must classify at both folder levels exactly as the
                                // first image did. A single mismatch abandons grouping and keeps
                                // the flat order.
                                var consistent = true;
                                for (int i = 0; i < legs.Length; i++)
                                {
                                    if (!GetValidatedLevelNames(legs[i], leafDim, nestDim, out leaf, out nest))
                                    {
                                        Msg.Warning(Path.GetFileName(filePath) + "contains paths with an unrecognizable or inconsistent folder naming pattern.\n\nIt will be loaded as a single channel FOV.");
                                        consistent = false;
                                        break;
                                    }

                                    // Folder names are indexed in order of first appearance, and
                                    // an unseen name is appended to its list.
                                    var lx = leaves.LastIndexOf(leaf);
                                    var nx = nests.LastIndexOf(nest);
                                    if (lx == -1)
                                    {
                                        lx = leaves.Count;
                                        leaves.Add(leaf);
                                    }
                                    if (nx == -1)
                                    {
                                        nx = nests.Count;
                                        nests.Add(nest);
                                    }
                                    leafVals[i] = lx;
                                    nestVals[i] = nx;
                                }

                                if (consistent)
                                {
                                    // Sorts the index arrays by folder name, with "Ph" always
                                    // first and the rest ordered by string.CompareTo. The inverse
                                    // map then turns each original name index into its sorted
                                    // position. For example, leaves [Fl1, Ph, Fl2] sort to [Ph,
                                    // Fl1, Fl2], giving index array [1, 0, 2], whose inverse [1,
                                    // 0, 2] sends Fl1 to 1, Ph to 0 and Fl2 to 2.
                                    var ol = ArrayUtil.GetIndexes(leaves.Count);
                                    var on = ArrayUtil.GetIndexes(nests.Count);
                                    var comparison = new ComparisonComparer<string>((s1, s2) => s1 == "Ph" ? -1 : (s2 == "Ph" ? 1 : s1.CompareTo(s2)));
                                    Array.Sort(leaves.ToArray(), ol, comparison);
                                    Array.Sort(nests.ToArray(), on, comparison);
                                    ol = ArrayUtil.GetInverseMap(ol, false, -1);
                                    on = ArrayUtil.GetInverseMap(on, false, -1);

                                    // After this loop every image refers to its folders by sorted
                                    // position instead of first-appearance order.
                                    for (int i = 0; i < legs.Length; i++)
                                    {
                                        leafVals[i] = ol[leafVals[i]];
                                        nestVals[i] = on[nestVals[i]];
                                    }

                                    // Counts images per (leaf, nest) pair. The largest count
                                    // becomes the number of images sharing one folder pair.
                                    var tally = new int[leaves.Count, nests.Count];

                                    for (int i = 0; i < legs.Length; i++)
                                    {
                                        tally[leafVals[i], nestVals[i]]++;
                                    }

                                    // max starts at 1, so a layout with one image per pair still
                                    // gives one slot per group. tally is zeroed here so it can be
                                    // reused as a running counter when slots are assigned.
                                    var max = 1;
                                    for (int l = 0; l < leaves.Count; l++)
                                    {
                                        for (int n = 0; n < nests.Count; n++)
                                        {
                                            max = Math.Max(max, tally[l, n]);
                                            tally[l, n] = 0;//resetting
                                        }
                                    }

                                    // Which folder is the inner loop: "Zoom40x" or "Position0001"
                                    spans = max;
                                    // The branches choose which folder level names the channels
                                    // (ctwList), how many z planes there are, and the axis label.
                                    // For example, leaf folders named like "Ph" or "Fl1" under a
                                    // single unrecognised nest become channels, with each folder's
                                    // images as z planes.
                                    if (nestDim == 3)
                                    {
                                        labelList = "XYZCT";
                                        zDims = nests.Count;
                                        ctwList = leaves;
                                    }
                                    else if (nestDim == 4)
                                    {
                                        labelList = "XYZTC";
                                        zDims = leaves.Count;
                                        ctwList = nests;
                                    }
                                    else if (leafDim == 3)
                                    {
                                        labelList = "XYZTC";//the input csv may have a column called "Channel" with folder names "Position0000" (notably for a real TimeLapse experiment) and within particular folders channel1-4C.tif
                                        zDims = leaves.Count;
                                        ctwList = nests;
                                    }
                                    else if (leafDim == 4)
                                    {
                                        // With channel-like leaves and several nests, the nests
                                        // become z planes and each folder's image count stays as
                                        // spans.
                                        if (nests.Count > 1)
                                        {//a multi-channel experiment, or a single channel z-stack
                                            labelList = "XYZCT";
                                            zDims = nests.Count;
                                        }
                                        else
                                        {
                                            labelList = "XYZTC";
                                            spans = 1;
                                            zDims = max;
                                        }
                                        ctwList = leaves;
                                    }
                                    else if (nests.Count > 1)
                                    {
                                        // Unrecognised folders with several nests: archive data
                                        // treats nests as channels and leaves as z planes, while
                                        // loose data does the reverse.
                                        if (null != zipBase)//zip csv
                                        {
                                            labelList = "XYZTC";
                                            zDims = leaves.Count;
                                            ctwList = nests;
                                        }
                                        else//typical csv
                                        {
                                            labelList = "XYZCT";
                                            zDims = nests.Count;
                                            ctwList = leaves;
                                        }
                                    }
                                    else
                                    {
                                        // Fallback when nothing else applies: a single nest with
                                        // unrecognised leaves. Leaves become channels and each
                                        // folder's images become z planes.
                                        labelList = "XYZTC";
                                        spans = 1;
                                        zDims = max;
                                        ctwList = leaves;
                                    }

                                    // ctwList is the same list object as leaves or nests, so this
                                    // sort reorders that list too. It now matches the sorted
                                    // positions already stored in leafVals and nestVals.
                                    ctwList.Sort(comparison);

                                    // Builds a table from (nest, leaf, counter) positions to
                                    // slots. The identity sequence over spans × zDims × channels
                                    // is reordered by the axis mapping FsImageReader gives for
                                    // labelList.
                                    int[] rehash = ArrayUtil.Reorder(ArrayUtil.GetIndexes(spans * zDims * ctwList.Count), new int[] { spans, zDims, ctwList.Count }, FsImageReader.GetOrderMapping(labelList));

                                    ordering = new int[legs.Length];
                                    for (int i = 0; i < legs.Length; i++)
                                    {
                                        // Position = nest × leaves × max + leaf × max + counter,
                                        // with the counter innermost. For example, with 2 leaves
                                        // and max 3, the second image in nest 1, leaf 0 lands at
                                        // 1×2×3 + 0×3 + 1 = 7 and takes slot rehash[7].
                                        var N = nestVals[i] * leaves.Count * max;
                                        var L = leafVals[i] * max;
                                        // The post-increment numbers images within the same folder
                                        // pair 0, 1, 2 in CSV order.
                                        var Z = tally[leafVals[i], nestVals[i]]++;
                                        ordering[i] = rehash[N + L + Z];
                                    }
                                    // Slots with no image get no row. The later lookups treat a
                                    // value of -1 from this map as an empty slot.
                                    sponiards = ArrayUtil.GetInverseMap(ordering, false, rehash.Length);

                                    // Slots are sized for the full grid, so a folder pair with
                                    // fewer images than max leaves null slots.
                                    var slots = new string[spans * zDims * ctwList.Count];
                                    var zipSlots = null == wretched ? null : new string[slots.Length];
                                    for (int i = 0; i < legs.Length; i++)
                                    {
                                        slots[ordering[i]] = legs[i];
                                        if (null != zipSlots)
                                            zipSlots[ordering[i]] = wretched[i];
                                    }
                                    // legs (and the archive of each file, if any) is now in slot
                                    // order, with null where no file exists; because of that
                                    // reorder, the label becomes XYZTC for every branch.
                                    legs = slots;
                                    wretched = zipSlots;
                                    labelList = "XYZTC";
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure while grouping is only logged at debug level. The load
                            // falls back to one image per slot with no channel names.
                            Msg.Debug(ex);
                            spans = 1;
                            ctwList.Clear();
                        }
                    }

                    // At least one channel even when no names were found. For example, 12 images,
                    // 3 channels and spans 2 give 12 / (3 × 2) = 2 z planes; integer division
                    // drops any remainder.
                    var dims = Math.Max(ctwList.Count, 1);
                    zDims = legs.Length / (dims * spans);

                    // With no reordering the maps are the identity, so slot i is row i.
                    if ((null == sponiards) || (null == ordering))//optional "id map" signals no-op mapping because files were already in order
                    {
                        sponiards = ArrayUtil.GetIndexes(legs.Length);//0, 1, 2, 3
                        ordering = sponiards;
                    }

                    // Generate field and fill it with as many images as we found for satellite channels
                    // ctwList is the list of satellite channel "names"
                    Field fov = null;
                    using (IJob ffjob = pv == null ? (IJob)new DummyJob() : pv.StartNestedJob((double)dims, "Loading FOV..."))
                    {
                        {//scope for destroying masks when things go sideways
                            // Holds every image filled so far, so an abort can delete them all.
                            var createdMasks = new List<Image>();
                            try
                            {
                                // Create the Field
                                fov = new Field();
                                fov.LoadPath = filePath;
                                // Loose CSVs are named from their folder via GetFovName; archive
                                // entries are named from the slash-separated tokens of the
                                // internal path.
                                if (null == zipBase)
                                {
                                    fov.Name = GetFovName(filePath);
                                }
                                else
                                {
                                    var tokens = filePath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                                    if (tokens.Length < 2)
                                    {
                                        fov.Name = tokens[0];// Detail1_0001__Pos0000_01.zip
                                    }
                                    else
                                    {
                                        fov.Name = string.Join("_", tokens.Slice(-1));// Detail1_0001__Pos0000_01.zip_micro.csv, classify as satellites
                                    }
                                }
                                fov.ID = Guid.NewGuid();

                                // Create the image reader
                                var reader = new FsImageReader(wretched, legs, labelList, spans, zDims, dims);

                                // Add satellite images to the new Field
                                for (int i = 0; i < dims; i++)
                                {
                                    // Every channel gets an Image of the reader's size, and all of
                                    // them share one reader. The index passed to Fill selects the
                                    // channel.
                                    var mask = new Image(fov, reader.Info.Width, reader.Info.Height, reader.Info.Depth, reader.Info.Span, reader.Info.Precision);
                                    createdMasks.Add(mask.Fill(reader, i, delayLoading, pv));
                                    if (ctwList.Count > i)
                                    {
                                        mask.Name = ctwList[i];
                                    }
                                    mask.Tags["source"] = reader;   // this is required for custom reader tracing and rebinding

                                    fov.Channels.Add(mask);
                                    // Extent and precision are overwritten on every pass, so the
                                    // field ends with the last channel's values.
                                    fov.Extent = mask.Extent;
                                    fov.BasePrecision = mask.Precision;

                                    // Progress and cancellation are checked once per channel.
                                    // Cancelling throws AbortException, which the catch below
                                    // handles by deleting the created images.
                                    ffjob.Advance();
                                    ffjob.AbortThrow();
                                }
                            }
                            catch (AbortException)
                            {
                                // Only an abort deletes the images; other failures are wrapped
                                // without deleting them.
                                foreach (var mask in createdMasks)
                                {
                                    mask.Delete();
                                }
                                throw;
                            }
                            catch (Exception exc)
                            {
                                throw new DravoNiaException("Unable to load images.", true, exc);
                            }
                        }
                    }

                    // Resolution comes from the first data row only: the calibration value if
                    // present, otherwise magnification through GetRes. For example, Magnification
                    // "20" gives 0.4, stored in micrometres. A parse failure leaves NaN and the
                    // default resolution.
                    double res = double.NaN;
                    try
                    {
                        if (-1 != calibrationColumn)
                        {
                            res = double.Parse(table[1, calibrationColumn]);
                        }
                        else if (-1 != magnificationColumn)
                        {
                            res = GetRes(int.Parse(table[1, magnificationColumn]));
                        }
                    }
                    catch { }
                    if (!double.IsNaN(res))
                    {
                        fov.BaseRes = new FourRes(res, res, fov.BaseRes.ZRes, fov.BaseRes.TRes, DistanceUnit.Micrometer, fov.BaseRes.ZUnit, fov.BaseRes.TUnit);
                    }

                    // Start by loading aspects that are uniform for all dims
                    // Time
                    DateTime[] times = null;
                    // Builds one time stamp per z plane. All of them are discarded if any plane
                    // lacks a row or has an unparseable stamp.
                    if (timeStampColumn != -1)
                    {
                        try
                        {
                            times = new DateTime[zDims];
                            for (int z = 0; z < zDims; z++)
                            {
                                var found = -1;
                                for (int c = 0; c < dims; c++)
                                {
                                    // The slot index is channel × zDims × spans + plane × spans +
                                    // span. For example, with 2 channels, 3 planes and spans 1,
                                    // plane 1 checks slot 1 and then slot 4.
                                    int zcIndex = c * zDims * spans + z * spans;
                                    for (int p = 0; p < spans; p++)
                                    {
                                        found = sponiards[zcIndex + p];
                                        if (found != -1)
                                        {
                                            // Setting c to dims ends the channel loop after the
                                            // break, so the first filled slot of the plane is
                                            // used.
                                            c = dims;
                                            break;
                                        }
                                    }
                                }
                                // The stamp is read from the data row behind the slot; +1 skips
                                // the header row.
                                if (found != -1 && DateTime.TryParse("20" + table[found + 1, timeStampColumn].Replace('_', 'T'), out DateTime time))
                                {
                                    times[z] = time;
                                    continue;
                                }
                                times = null;
                                break;
                            }
                        }
                        catch { times = null; }
                    }
                    DataManager dm = DataManager.Instance;
                    // Stamps are attached to the field only when every plane received one.
                    if (null != times)
                    {
                        dm.AddTimeStamps(dm.AcquireSampleID(fov), times);
                    }

                    if (allData)
                    {
                        // Remaining fields
                        using (var jAll = pv == null ? (IJob)new DummyJob() : pv.StartNestedJob((double)table.GetLength(1), "Loading measurements..."))
                        {
                            // Span and z-plane range attached as the satellite range of "position
                            // z" series.
                            var range = new ZTRange(0, 0, spans - 1, zDims - 1);

                            for (int c = 0; c < table.GetLength(1); c++)
                            {
                                // Only the file, time and magnification columns are skipped; the
                                // calibration column is still offered as a measurement series.
                                if (c == fileNameColumn || c == timeStampColumn || c == magnificationColumn)
                                    continue;//already used those

                                try
                                {
                                    var name = table[0, c];

                                    var step = spans;
                                    ZTRange satellite = null;
                                    // A "position z" column with several spans is read at every
                                    // slot. Other columns take one value per group of spans (step
                                    // = spans).
                                    if (spans > 1 && name.ToLower().StartsWith("position z"))
                                    {
                                        step = 1;
                                        satellite = range;
                                    }

                                    // Holds zDims values, or zDims × spans values when every slot
                                    // is read.
                                    var values = new double[zDims * spans / step];
                                    double[] best = null;
                                    var bestSum = 0;
                                    // Each channel's slots are tried in turn, and the channel
                                    // yielding the most parsed values supplies the series.
                                    for (int c2 = 0; c2 < dims; c2++)
                                    {
                                        // When the current buffer was kept as best, a fresh one is
                                        // allocated so the next channel cannot overwrite it.
                                        if (values == best)
                                            values = new double[values.Length];
                                        var sum = 0;
                                        var numberOfZeros = 0;
                                        int i = 0;
                                        for (int s = 0; s < zDims * spans; s += step, i++)
                                        {
                                            var zcsIndex = c2 * zDims * spans + s;
                                            int k = sponiards[zcsIndex];
                                            if (-1 != k)
                                            {
                                                // The first non-numeric cell zeroes this channel's
                                                // count and ends the scan of the column. A best
                                                // taken from an earlier channel is still added.
                                                if (double.TryParse(table[k + 1, c], out double v))
                                                {
                                                    values[i] = v;
                                                    ++sum;
                                                    if (0.0 == v)
                                                        ++numberOfZeros;
                                                }
                                                else
                                                {
                                                    sum = 0;
                                                    c2 = dims;
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                // Slots without an image are stored as NaN.
                                                values[i] = double.NaN;
                                            }
                                        }
                                        // Strict comparisons keep the earlier channel on a tie.
                                        if (sum > numberOfZeros && sum > bestSum)
                                        {//sum > numberOfZeros condition prevents the search from counting all 0's across whole experiment as a best effort
                                            bestSum = sum;
                                            best = values;
                                        }
                                    }
                                    if (best != null)
                                    {
                                        // The series is named after the column header and stored
                                        // with the range or with null.
                                        dm.AddSeries(name, dm.AcquireSampleID(fov), satellite, best, true);
                                    }
                                }
                                catch { }

                                // Progress and cancellation are checked once per column, after the
                                // column has been handled.
                                jAll.Advance();
                                jAll.AbortThrow();
                            }
                        }
                    }

                    // Perform overrides based on Channel names
                    AssignBioCtColors(fov);

                    return fov;
                }
                catch (ArgumentException exc)
                {
                    // Argument errors from path handling reach the caller as IOException, carrying
                    // the argument exception's own inner exception.
                    throw new IOException(exc.Message, exc.InnerException);
                }
            }
        }

        /// <summary>
        /// Determines whether a folder is nested at Level 3 for "Channels" or Level 4 for "Positions"
        /// </summary>
        /// <param name="dirName">
        ///  BioCT sample: Channels are \Ph, \Fl1, \Fl2, \Fl3,
        ///  BioCT samples: Positions are \Position0000 \Position0001, ..., \Zoom20x, \Zoom40x,
        ///  66 sample: SampleLeafs are \Xoom10x \Xoom20x
        ///  leaf folders are named \C01R001S01_1_1_1, C01R001S01_1_1_2C etc.
        ///  nest folders are named \Row00Col00, \Row001Col001
        /// </param>
        private static int IdentifyDim(string dirName)
        {
            // The length rule is checked first: any 11-character name with '_' at position 6 gives
            // 3, for example "ABCDEF_1234", even one starting with "CH".
            if (11 == dirName.Length && dirName[6] == '_')
                return 3;

            // Otherwise names starting with "CH", "PH" or "FL" in any case give 4, for example
            // "Ph", "fl2" or "Channel1". Anything else, such as "Position0000", gives -1.
            dirName = dirName.ToUpper();
            if (dirName.StartsWith("CH") || dirName.StartsWith("PH") || dirName.StartsWith("FL"))
                return 4;

            return -1;
        }

        /// <summary>
        /// Tells whether a file name path is syntactially valid with optional innerDim and outerDim hints
        /// </summary>
        /// <param name="path">The full path to validate</param>
        /// <param name="innerDim">The inner containing folder to validate; null implies other mandatory folder</param>
        /// <param name="outerDim">The outer containing folder to validate; null implies other mandatory folder</param>
        /// <param name="inner">The inner containing folder name, no matter whether it was validated</param>
        /// <param name="outer">The outer containing folder name, no matter whether it was validated</param>
        private static bool GetValidatedLevelNames(string path, int innerDim, int outerDim, out string inner, out string outer)
        {
            // Both folder names are returned whatever the outcome, since the caller needs them for
            // indexing.
            inner = Path.GetFileName(Path.GetDirectoryName(path)) ?? "";
            outer = Path.GetFileName(Path.GetDirectoryName(Path.GetDirectoryName(path))) ?? "";

            var innerId = IdentifyDim(inner);
            var outerId = IdentifyDim(outer);

            // True only when both levels classify exactly as expected. For example, expecting (4,
            // -1), "Run/Fl1/a.tif" passes while "Run/Position1/a.tif" fails.
            return (innerId == innerDim && outerId == outerDim);
        }


        /// <summary>
        /// Loads a tile-grid CSV in stages. It parses the four header counts, asks for the range
        /// and options, finds the columns, and parses every path into a (frame, channel, column,
        /// row) slot. It then reports gaps and clashes, compacts the chosen frames, sizes the
        /// stitched image, and fills each channel through one StitchingReader.
        /// </summary>
        private static Field LoadStitchingFov(string filePath, StitchAlignment StitchingMode, bool delayLoading, bool allData, YesNoPrompt ignorePrompt, YesNoPrompt ignoreAllPrompt, StitchingOverridesPrompt stitchPrompt, IJobController pv)
        {
            int frameCount = 0, chanCount = 0, colCount = 0, rowCount = 0, overlapPixels = 0;

            // Load the data csv
            using (IJob job = pv == null ? (IJob) new DummyJob() : pv.StartNestedJob(3.0, "Reading..."))
            { 
                try
                {

                    // 0. Discover the dataset and get information about it
                    // Historical conventions for whitespace in the header are very inconsistent.
                    // Examples: "Total Frame:51", "Total Channel: 1", " Total Column :15", "Total ColumnColumn :5"
                    string[,] paramTable = null;
                    // Stays false unless the header marker is found, which produces a clear error
                    // below.
                    bool isStitchCsv = false;
                    using (var sr = File.OpenText(filePath))
                    {
                        var firstLine = "";
                        string line;
                        // Blank lines are skipped. At end of file firstLine keeps the last line
                        // read, or "" if none was read.
                        do
                        {
                            if (sr.EndOfStream)
                            {
                                break;
                            }
                            line = sr.ReadLine();
                            firstLine = line;
                        } while (line == "");
                        // The four header lines must come in this exact order: frames, columns,
                        // rows, overlap. The rest of the file is read as a tab-separated table
                        // whose first row is the column header.
                        if (firstLine.Contains("Frame :"))
                        {
                            frameCount = ParseStitchHeader(firstLine);
                            firstLine = sr.ReadLine();
                            colCount = ParseStitchHeader(firstLine);
                            firstLine = sr.ReadLine();
                            rowCount = ParseStitchHeader(firstLine);
                            firstLine = sr.ReadLine();
                            overlapPixels = ParseStitchHeader(firstLine);
                            paramTable = TableUtil.ReadCsv(sr, '\t');
                            isStitchCsv = true;
                        }
                        sr.Close();
                    }
                    // Pumps pending Windows Forms messages so the interface keeps responding
                    // between the file read and the prompts below.
                    System.Windows.Forms.Application.DoEvents();

                    if (!isStitchCsv)
                    {
                        throw new DravoNiaException("Not a stitching csv file.");
                    }
                    // Zero counts also cover header values that failed to parse, since
                    // ParseStitchHeader returns 0 then.
                    if (0 == colCount)
                    {
                        throw new DravoNiaException("Number of column for stitching is 0.");
                    }
                    if (0 == rowCount)
                    {
                        throw new DravoNiaException("Number of row for stitching is 0.");
                    }
                    if (0 == frameCount)
                    {
                        throw new DravoNiaException("Number of frame for stitching is 0.");
                    }

                    // 1. Seek user's desired range of interest
                    var total = (paramTable.GetLength(0) - 1);
                    // The starting range covers every declared frame, built from the last frame
                    // index.
                    ZTRange Range = new ZTRange(frameCount - 1);
                    // Path checking starts on only in automatic mode; the prompter may change it.
                    var checks = StitchingMode == StitchAlignment.Auto;
                    // The prompter gets the number of paths per frame, using integer division: 300
                    // rows and 3 frames give 100. It may change checks, overlap and range, and
                    // returning false cancels the load.
                    if (!stitchPrompt(total / frameCount, ref checks, ref overlapPixels, ref Range))
                        throw new AbortException("Load canceled.");

                    // Automatic stitching needs resolved paths. If checking was turned off, the
                    // user must accept turning it back on or the load is cancelled.
                    if (!checks && StitchingMode == StitchAlignment.Auto)
                    {
                        if (!ignorePrompt(
                                    @"Auto Mode",
                                    "Automatic stitching requires checking all frame paths.\n\nProceed?"))
                        {
                            System.Threading.Thread.Sleep(1000);
                            throw new AbortException("Load canceled.");
                        }
                        checks = true;
                    }
                    else if (checks && (((total / frameCount) * Range.Count) > 1000))
                    {
                        // With checking on, a range of more than 1000 paths asks first; for
                        // example 100 paths per frame × 11 frames = 1100.
                        if (!ignorePrompt(
                                    @"Large Image Set",
                                    string.Format("The range of interest includes approximately {0:0,0} paths.\n\nProceed?", (total / frameCount) * Range.Count)))
                        {
                            System.Threading.Thread.Sleep(1000);
                            throw new AbortException("Load canceled.");
                        }
                    }

                    Msg.Debug("Loading stitched FOV {0}...", filePath);
                    var path = Path.GetDirectoryName(filePath);

                    // The file column is found by exact header first, then by the first column
                    // whose first data value resolves to a file.
                    int fileColId = -1;
                    for (int i = 0; i < paramTable.GetLength(1); i++)
                    {
                        if (paramTable[0, i] == "File Name")
                        {
                            fileColId = i;
                            break;
                        }
                    }
                    if (fileColId == -1)
                    {
                        for (int i = 0; i < paramTable.GetLength(1); i++)
                        {
                            var target = FileUtil.GetFullPath(paramTable[1, i], path);
                            if (target != null)
                            {
                                fileColId = i;
                                break;
                            }
                        }
                    }
                    if (fileColId == -1)
                    {
                        throw new DravoNiaException("Unable to find valid images.", true);
                    }

                    int xCalibColumnId = -1, yCalibColumnId = -1;
                    var unit = default(DistanceUnit);
                    for (int j = 0; j < paramTable.GetLength(1); j++)
                    {
                        bool xPos = false, yPos = false;
                        // Position columns are matched by substring, and a header containing both
                        // "Position X" and "Position Y" counts as X.
                        if (paramTable[0, j].Contains("Position X"))
                        {
                            xCalibColumnId = j;
                            xPos = true;
                        }
                        else if (paramTable[0, j].Contains("Position Y"))
                        {
                            yCalibColumnId = j;
                            yPos = true;
                        }
                        // The unit comes from the parentheses of the first position header that
                        // yields a non-default unit. For example, "Position X (um)" passes "um" to
                        // DistanceUnitFromString. Parse errors are swallowed and the next position
                        // header is tried.
                        if ((xPos || yPos) && unit == default(DistanceUnit))
                        {
                            try
                            {
                                int first = paramTable[0, j].IndexOf('(');
                                int last = paramTable[0, j].IndexOf(')');
                                if (last > first + 1)
                                {
                                    unit = FourRes.DistanceUnitFromString(paramTable[0, j].Substring(first + 1, last - first - 1));
                                }
                            }
                            catch { }
                        }
                    }

                    int magnificationColumnId = -1, calibrationColumnId = -1;
                    // Magnification matches by substring and calibration by exact text. A later
                    // matching column replaces an earlier one.
                    for (int i = 0; i < paramTable.GetLength(1); i++)
                    {
                        if (paramTable[0, i].Contains("Magnification"))
                        {
                            magnificationColumnId = i;
                        }
                        else if (paramTable[0, i] == "XYcalibration")
                        {
                            calibrationColumnId = i;
                        }
                    }

                    var frames = new List<string>();
                    var channels = new List<string>();
                    var pathDelimiters = new char[] { '\\', '/' };
                    var nameDelimiters = new char[] { '_', '.' };
                    try
                    {
                        // Collects channel and frame folder names in first-appearance order. The
                        // channel is always the second-to-last path part; a frame is recorded only
                        // when the path has exactly three parts. For example, "F1/Ph/01_02.tif"
                        // gives frame "F1" and channel "Ph", while "Ph/01_02.tif" gives only a
                        // channel.
                        for (int i = 0; i < total; i++)
                        {//should be something like "20190622/1/Detail/Position0000/C01R001S01_1_1_2C.tif"
                            try
                            {
                                var pathsComponents = paramTable[i + 1, fileColId].Split(pathDelimiters);
                                if (!channels.Contains(pathsComponents[pathsComponents.Length - 2]))
                                    channels.Add(pathsComponents[pathsComponents.Length - 2]);

                                if (pathsComponents.Length == 3)
                                {
                                    if (!frames.Contains(pathsComponents[pathsComponents.Length - 3]))
                                        frames.Add(pathsComponents[pathsComponents.Length - 3]);
                                }
                            }
                            catch (Exception ex)
                            {
                                Msg.Debug(ex);
                                throw new DravoNiaException("Unable to parse path \"" + paramTable[i + 1, fileColId] + "\" as FRAME\\CHANNEL\\file.ext (FRAME directory is optional).");
                            }
                        }
                        // With no frame folders a single frame named "" is used; ParseImagePath
                        // then puts every tile in frame 0.
                        if (frames.Count == 0)
                        {
                            frames.Add("");
                        }
                    }
                    catch (Exception exc)
                    {
                        throw new DravoNiaException("Unable to find valid images.", true, exc);
                    }

                    // 3. Assemble a list of path filename formatted to a 5D image structure (T, C, τ, col, row)
                    var irregular = false;
                    chanCount = channels.Count;
                    if (chanCount == 0)
                    {
                        throw new DravoNiaException("Number of channel for stitching is 0.");
                    }
                    else
                    {
                        // 3.1 Validate the image count (should be FxTxColxRow)
                        System.Windows.Forms.Application.DoEvents();
                        // time to cope with sporadic failing images

                        // Determine where the first problem is
                        if (total != (frameCount * chanCount * colCount * rowCount))
                        {
                            // Number of complete tile grids in the file, that is rows divided by
                            // the tiles of one grid.
                            var rows = total / (colCount * rowCount);
                            // The total matches the frame folders actually found, so only the
                            // header's frame count is off.
                            if (total == (frames.Count * chanCount * colCount * rowCount))
                            {
                                if (!ignorePrompt(
                                                @"Incorrect Header",
                                                string.Format("The CSV declares {0} frames, however the image paths actually consist of {1} frames.\n\nProceed?", frameCount, frames.Count)))
                                {
                                    System.Threading.Thread.Sleep(1000);
                                    throw new AbortException("Load canceled.");
                                }
                            }
                            else if ((frameCount == frames.Count) && ((rows * colCount * rowCount) == total))
                            {
                                // Frames agree and the total is a whole number of grids, so
                                // channels must vary per frame. For example, 2 frames, 3 channels
                                // and 4 tiles per grid expect 24 rows, but 20 rows make 5 grids.
                                // Such files skip the gap count and metadata import later.
                                irregular = true;
                                if (!ignorePrompt(
                                        "Irregular CSV",
                                        "The CSV appears to contain varying channels per frame.\n\nProceed?"))
                                {
                                    System.Threading.Thread.Sleep(1000);
                                    throw new AbortException("Load canceled.");
                                }
                            }
                            else if (!ignorePrompt(
                                "Irregular CSV",
                                string.Format("The CSV declares {0}×{1}×{2}×{3} paths (Frames×Chans×Rows×Cols), or {4}.  However it actually contains {5}.\n\nProceed?", frameCount, chanCount, rowCount, colCount, (rowCount * colCount * chanCount * frameCount), total)))
                            {
                                System.Threading.Thread.Sleep(1000);
                                throw new AbortException("Load canceled.");
                            }
                        }
                        else if (frames.Count < frameCount)
                        {
                            System.Threading.Thread.Sleep(1000);
                            if (!ignorePrompt(
                                    "Irregular CSV",
                                    string.Format("The CSV declares {0} frames, however the image paths express only {1}.  There may be duplicate paths, or other structural damage.\n\nProceed?", frameCount, frames.Count)))
                            {
                                System.Threading.Thread.Sleep(1000);
                                throw new AbortException("Load canceled.");
                            }
                        }
                        else if (frames.Count > frameCount)
                        {
                            System.Threading.Thread.Sleep(1000);
                            if (!ignorePrompt(
                                    "Irregular CSV",
                                    string.Format("The CSV declares {0} frames, however the image paths express {1}.  There may be paths out of order, or other structural damage.\n\nProceed?", frameCount, frames.Count)))
                            {
                                System.Threading.Thread.Sleep(1000);
                                throw new AbortException("Load canceled.");
                            }
                        }

                        frameCount = frames.Count;//do this AFTER the above checks. It resets frameCount to the actual amount so the bad actor can continue to be detected

                        // 3.2. Collect components and note where the missing bits are
                        Range = Range.GetIntersection(new ZTRange(frameCount - 1));

                        // Name-to-index maps in the same first-appearance order as the lists, so
                        // the indices match the names used in messages and channel naming.
                        var chanHash = new Dictionary<string, int>(channels.Count);
                        for (int i = 0; i < channels.Count; i++)
                            chanHash[channels[i]] = i;
                        var frameHash = new Dictionary<string, int>(frames.Count);
                        for (int i = 0; i < frames.Count; i++)
                            frameHash[frames[i]] = i;
                        // Slots are indexed [0, frame, channel, column, row]; a null entry means
                        // no usable path.
                        var filePaths = new string[1, frameCount, chanCount, colCount, rowCount];
                        // Cursors shared with ParseImagePath through ref parameters.
                        // magnificationValue keeps its last value when a file name lacks a
                        // magnification code.
                        int frameIndex = -1, chanIndex = -1, colIndex = -1, rowIndex = -1, magnificationValue = -1;
                        // pixWidth stays NaN until some row yields a width. The stage readings
                        // stay -1 until their tile is seen.
                        double pixWidth = double.NaN, pixWidthX = -1, pixWidthxMinus = -1, pixHeightY = -1, pixHeightyMinus = -1;

                        // Each flag is null until the user has been asked to ignore all, then
                        // holds the answer. True suppresses further prompts of that kind.
                        bool? ignoreMissing = null;
                        bool? ignoreDupes = null;

                        var pathCoords = new[] { -1, -1, -1, -1 };
                        var dimspace = new[] { colCount, rowCount, chanCount, frameCount };
                        var dimspaceoffsets = ArrayUtil.SpacesToOffsets(dimspace);
                        // Copies the current cursors into pathCoords in (column, row, channel,
                        // frame) order and returns their flat index. It is also called just for
                        // that copy, with the index discarded.
                        Func<int> pathCoordsTo1dIndex = () =>
                        {
                            pathCoords[0] = colIndex;
                            pathCoords[1] = rowIndex;
                            pathCoords[2] = chanIndex;
                            pathCoords[3] = frameIndex;
                            return ArrayUtil.CoordinatesToIndex(pathCoords, dimspace, dimspaceoffsets);
                        };

                        for (int i = 0; i < total; i++)
                        {
                            ParseImagePath(paramTable[i + 1, fileColId], pathDelimiters, nameDelimiters, frameHash, chanHash, ref frameIndex, ref chanIndex, ref colIndex, ref rowIndex, ref magnificationValue);
                            // The first row yielding a width sets it, preferring calibration
                            // column, then magnification in the file name, then the magnification
                            // column. A parse failure leaves NaN so the next row tries again.
                            if (double.IsNaN(pixWidth))
                            {
                                try
                                {
                                    if (calibrationColumnId != -1)
                                    {
                                        pixWidth = double.Parse(paramTable[i + 1, calibrationColumnId]);
                                    }
                                    else if (magnificationValue >= 1)
                                    {
                                        pixWidth = GetRes(magnificationValue);
                                    }
                                    else if (magnificationColumnId != -1)
                                    {
                                        pixWidth = GetRes(int.Parse(paramTable[i + 1, magnificationColumnId]));
                                    }
                                }
                                catch { }
                            }
                            // With a unit from the header, stage readings are kept from three
                            // tiles of frame 0, channel 0: the origin, column 1 of row 0, and row
                            // 1 of column 0. A failed TryParse stores 0, not -1.
                            if (unit != default(DistanceUnit))
                            {
                                if (frameIndex == 0 && chanIndex == 0 && rowIndex == 0 && colIndex == 0)
                                {
                                    if (xCalibColumnId != -1)
                                    {
                                        double.TryParse(paramTable[i + 1, xCalibColumnId], out pixWidthxMinus);
                                    }
                                    if (yCalibColumnId != -1)
                                    {
                                        double.TryParse(paramTable[i + 1, yCalibColumnId], out pixHeightyMinus);
                                    }
                                }
                                else if (frameIndex == 0 && chanIndex == 0 && rowIndex == 0 && colIndex == 1 && xCalibColumnId != -1)
                                {
                                    double.TryParse(paramTable[i + 1, xCalibColumnId], out pixWidthX);
                                }
                                else if (frameIndex == 0 && chanIndex == 0 && rowIndex == 1 && colIndex == 0 && yCalibColumnId != -1)
                                {
                                    double.TryParse(paramTable[i + 1, yCalibColumnId], out pixHeightY);
                                }
                            }

                            // Rows outside the chosen frames are neither checked nor stored.
                            if (Range.T.Intersects(frameIndex))
                            {
                                var outOfBounds = false;
                                // Indexes beyond the declared grid stop the load, since they would
                                // fall outside the slot array.
                                var dims = new[] { colCount, rowCount, chanCount, frameCount };
                                var indexes = new[] { colIndex, rowIndex, chanIndex, frameIndex };
                                for (int ü = 0; ü < dims.Length; ü++)
                                {
                                    if (indexes[ü] >= dims[ü])
                                    {
                                        outOfBounds = true;
                                        break;
                                    }
                                }
                                if (outOfBounds)
                                {
                                    throw new DravoNiaException("Failed image stitching.  Unexpected component image name indexes.");
                                }

                                // Without checking, the raw relative path is stored and resolved
                                // later when sizing.
                                if (!checks)
                                {
                                    filePaths[0, frameIndex, chanIndex, colIndex, rowIndex] = paramTable[i + 1, fileColId];
                                }
                                else
                                {
                                    var target = FileUtil.GetFullPath(paramTable[i + 1, fileColId], path);
                                    // An unresolved path prompts unless the user chose to ignore
                                    // all missing paths; either way the slot stays null and the
                                    // row is skipped.
                                    if (target == null && (ignoreMissing ?? false) == false)
                                    {
                                        System.Threading.Thread.Sleep(1000);
                                        if (!ignorePrompt(
                                                @"Missing Data",
                                                string.Format("The path \"{0}\" (t={1}) from line {2} (not counting headers) cannot be resolved.  This path is " + (Range.T.Intersects(frameIndex) ? "in" : "out") + "side the range of interest.\n\nProceed?", paramTable[i + 1, fileColId], frameIndex, i)))
                                        {
                                            System.Threading.Thread.Sleep(1000);
                                            throw new AbortException("Load canceled.");
                                        }

                                        // After the first accepted gap the user is asked once
                                        // whether to ignore all further ones.
                                        if (ignoreMissing == null)
                                        {
                                            ignoreMissing = ignoreAllPrompt(
                                                                @"Missing Data",
                                                                @"Ignore all missing paths until CSV analysis is complete?");
                                        }
                                        continue;
                                    }

                                    // An occupied slot is a clash. With ignoreDupes true this
                                    // block is skipped and the later row overwrites the slot
                                    // below.
                                    if (filePaths[0, frameIndex, chanIndex, colIndex, rowIndex] != null && (ignoreDupes ?? false) == false)
                                    {
                                        // Find the earlier line that claimed this position
                                        var previousEqualIndex = i - 1;
                                        // Searches back for the row whose resolved path equals the
                                        // stored one. It ends at -1 when none matches.
                                        for (; previousEqualIndex >= 0; previousEqualIndex--)
                                        {
                                            if (FileUtil.GetFullPath(paramTable[previousEqualIndex + 1, fileColId], path) == filePaths[0, frameIndex, chanIndex, colIndex, rowIndex])
                                            {
                                                break;
                                            }
                                        }

                                        // The same file listed twice is told apart from two
                                        // different files claiming one slot.
                                        if (filePaths[0, frameIndex, chanIndex, colIndex, rowIndex] == target)
                                        {
                                            var wholeChannel = false;
                                            // A repeated whole channel is assumed when the clash
                                            // is at tile (0,0), the gap between the rows is a
                                            // whole number of grids, and the following tiles
                                            // repeat as text. For a 2×2 grid with an earlier match
                                            // at row 4 and the current row 8, rows 5–7 are
                                            // compared with rows 9–11.
                                            if (colIndex == 0 && rowIndex == 0 && (i - previousEqualIndex) % (rowCount * colCount) == 0 && i + rowCount * colCount <= total)
                                            {
                                                wholeChannel = true;
                                                for (int j = 1; j < rowCount * colCount; j++)
                                                {
                                                    if (paramTable[previousEqualIndex + 1 + j, fileColId] != paramTable[i + 1 + j, fileColId])
                                                    {
                                                        wholeChannel = false;
                                                        break;
                                                    }
                                                }
                                            }

                                            if (!ignorePrompt(
                                                    "Irregular CSV",
                                                    string.Format("The path \"{0}\" (t={1}) appears at both lines {2} and {3} (not counting headers)." + (wholeChannel ? "  An entire channel is duplicated." : "") + "\n\nProceed?", paramTable[i + 1, fileColId], frameIndex, previousEqualIndex, i)))
                                            {
                                                System.Threading.Thread.Sleep(1000);
                                                throw new AbortException("Load canceled.");
                                            }

                                            if (wholeChannel)
                                            {
                                                // skip the already iterated row/col tiles of the duplicated channel
                                                i += rowCount * colCount - 1;
                                                // i has already skipped the other tiles of the
                                                // repeated grid; moving the cursors to the last tile
                                                // and copying them into pathCoords keeps the cursor
                                                // state matched to that skip.
                                                colIndex = colCount - 1;
                                                rowIndex = rowCount - 1;
                                                pathCoordsTo1dIndex();
                                            }
                                        }
                                        else
                                        {
                                            if (!ignorePrompt(
                                                    "Irregular CSV",
                                                    string.Format("More than one path maps to the same offset (Frame×Chan×Row×Col : {0}×{1}×{2}×{3}).  Proceed?\n\nentry {4}: {5}\nentry {6}: {7}", frameIndex, chanIndex, rowIndex, colIndex, previousEqualIndex, paramTable[previousEqualIndex + 1, fileColId], i, paramTable[i + 1, fileColId])))
                                            {
                                                System.Threading.Thread.Sleep(1000);
                                                throw new AbortException("Load canceled.");
                                            }
                                        }

                                        // The ignore-all question is asked once, after the first
                                        // clash the user accepts.
                                        if (ignoreDupes == null)
                                        {
                                            ignoreDupes = ignoreAllPrompt(
                                                                "Irregular CSV",
                                                                @"Ignore all position clashes until CSV analysis is complete?");
                                        }
                                        continue;
                                    }

                                    filePaths[0, frameIndex, chanIndex, colIndex, rowIndex] = target;
                                }
                            }
                        }

                        // For regular files, counts empty slots across the chosen frames and keeps
                        // the first empty slot's coordinates for the message.
                        var numAbsentFiles = 0;
                        if (!irregular)
                        {
                            frameIndex = Range.T.Min;
                            while (frameIndex <= Range.T.Max)
                            {
                                chanIndex = 0;
                                while (chanIndex < chanCount)
                                {
                                    rowIndex = 0;
                                    while (rowIndex < rowCount)
                                    {
                                        colIndex = 0;
                                        while (colIndex < colCount)
                                        {
                                            if (filePaths[0, frameIndex, chanIndex, colIndex, rowIndex] == null)
                                            {
                                                numAbsentFiles++;
                                                if (numAbsentFiles == 1)
                                                {
                                                    pathCoords[0] = colIndex;
                                                    pathCoords[1] = rowIndex;
                                                    pathCoords[2] = chanIndex;
                                                    pathCoords[3] = frameIndex;
                                                }
                                            }
                                            colIndex++;
                                        }
                                        rowIndex++;
                                    }
                                    chanIndex++;
                                }
                                frameIndex += Range.T.Interval;
                            }
                        }
                        // The example path prints row and column 1-based and four digits wide; row
                        // index 1 and column index 0 appear as "0002_0001".
                        if (numAbsentFiles > 0)
                        {
                            if (!ignorePrompt(
                                    "Missing Data",
                                    String.Format(
                                        (ignoreDupes != null ? "In addition to positional irregularities, t" : "T") +
                                        "here were {0} missing paths within t={1}{2}{3}, for example: {4}\\{5}\\{6:0000}_{7:0000}.png{8}, which may indicate damaged file structure.\n\nProceed with loading?", numAbsentFiles, Range.T.Min,
                                        Range.T.Count > 1 ? "-" + Range.T.Max : "",
                                        Range.T.Interval != 1 ? " (interval " + Range.T.Interval + ")" : "",
                                        frames[pathCoords[3]], channels[pathCoords[2]],
                                        pathCoords[1] + 1, pathCoords[0] + 1,
                                        Range.T.Count > 1 ? " in frame " + pathCoords[3] : "")))
                            {
                                System.Threading.Thread.Sleep(1000);
                                throw new AbortException("Load canceled.");
                            }
                        }
                        else if (ignoreDupes != null || ignoreMissing != null)
                        {
                            // No gaps remain, but earlier clashes or gaps were accepted, so the
                            // user confirms once more.
                            if (!ignorePrompt(
                                    "Irregular CSV",
                                    String.Format("All paths within t={0}{1}{2} are accounted for.  However irregularities exist which may indicate damaged file structure.\n\nProceed with loading?",
                                        Range.T.Min,
                                        Range.T.Count > 1 ? "-" + Range.T.Max : "",
                                        Range.T.Interval != 1 ? " (interval " + Range.T.Interval + ")" : "")))
                            {
                                System.Threading.Thread.Sleep(1000);
                                throw new AbortException("Load canceled.");
                            }
                        }


                        // 3.3. Compress space to align with t=0
                        var duration = Range.T.Count;
                        // Compaction only runs when the range is not already 0..duration-1. Frames
                        // Min, Min+Interval, ... are moved to 0, 1, 2; for example frames 2, 5, 8
                        // become 0, 1, 2. Copying forward in place is possible because the target
                        // index never exceeds the source index.
                        if (Range.T != new Range(duration - 1))
                        {
                            var index = 0;
                            frameIndex = Range.T.Min;
                            while (frameIndex <= Range.T.Max)
                            {
                                chanIndex = 0;
                                while (chanIndex < chanCount)
                                {
                                    colIndex = 0;
                                    while (colIndex < colCount)
                                    {
                                        rowIndex = 0;
                                        while (rowIndex < rowCount)
                                        {
                                            filePaths[0, index, chanIndex, colIndex, rowIndex] = filePaths[0, frameIndex, chanIndex, colIndex, rowIndex];
                                            rowIndex++;
                                        }
                                        colIndex++;
                                    }
                                    chanIndex++;
                                }
                                frameIndex += Range.T.Interval;
                                index += 1;
                            }
                        }
                        // Now range is not used any more. Index is the new range count.

                        // 4. Determine the shot and stitched sizes of each channel
                        var dimensions = new SizeDepth[chanCount];
                        // Per channel, the stitched size from its first loadable tile. maxTile,
                        // the largest over channels, sizes the field.
                        var tiles = new SizeDepth[chanCount];
                        var maxTile = SizeDepth.Empty;
                        string firstTile = null;
                        // Determine the size of stitched field from the first loadable shot of each channel
                        chanIndex = 0;
                        // Scans frames, columns and rows for each channel's first tile that exists
                        // on disk; a channel with none keeps an empty size.
                        while (chanIndex < chanCount)
                        {
                            frameIndex = 0;
                            while (frameIndex < duration)
                            {
                                colIndex = 0;
                                while (colIndex < colCount)
                                {
                                    rowIndex = 0;
                                    while (rowIndex < rowCount)
                                    {
                                        firstTile = filePaths[0, frameIndex, chanIndex, colIndex, rowIndex];
                                        if (!checks)
                                        {
                                            firstTile = FileUtil.GetFullPath(firstTile, path);
                                        }
                                        if (firstTile != null && System.IO.File.Exists(firstTile))
                                        {
                                            try
                                            {
                                                using (var image = ImagingUtility.Load(firstTile))
                                                {
                                                    var size = image.Info.DimsXY;
                                                    dimensions[chanIndex] = size;
                                                    // Stitched size is tiles minus overlaps, rounded
                                                    // down to a multiple of the tile count. For example,
                                                    // 512-pixel tiles, 3 columns and overlap 32 give
                                                    // 3×512 − 2×32 = 1472, rounded to 1470; 2 rows give
                                                    // 992.
                                                    tiles[chanIndex] = new SizeDepth((size.Width * colCount - overlapPixels * (colCount - 1)), (size.Height * rowCount - overlapPixels * (rowCount - 1)), size.Bits);
                                                    tiles[chanIndex].Width = (tiles[chanIndex].Width / colCount) * colCount;
                                                    tiles[chanIndex].Height = (tiles[chanIndex].Height / rowCount) * rowCount;
                                                    maxTile = SizeDepth.Max(maxTile, tiles[chanIndex]);
                                                }
                                            }
                                            catch (Exception exc)
                                            {
                                                throw new DravoNiaException(StringUtil.With("Failed stitching size calculation.  Unable to load shot image {}.", firstTile ?? ""), true, exc);
                                            }
                                            // break all
                                            frameIndex = int.MaxValue - 1;
                                            // Setting the cursors one below int.MaxValue makes the
                                            // increments reach MaxValue without overflow. Every
                                            // inner loop test then fails and the scan moves to the
                                            // next channel.
                                            colIndex = int.MaxValue - 1;
                                            rowIndex = int.MaxValue - 1;
                                        }
                                        rowIndex++;
                                    }
                                    colIndex++;
                                }
                                frameIndex++;
                            }
                            chanIndex++;
                        }

                        // Only fails when no channel had any loadable tile.
                        if (maxTile.IsEmpty)
                        {
                            throw new DravoNiaException("Failed stitching size calculation.  Unable to load any shot images.");
                        }
                        // Check the file format width and height range
                        long maxEdge = 20000L * 20000L;
                        int tempSize;
                        // A positive MaxImageDimension global property replaces the default 20000
                        // edge. The limit is its square, for example 30000 gives 900,000,000.
                        if (Int32.TryParse(Runtime.GetGlobalProp("MaxImageDimension"), out tempSize) && tempSize > 0 && tempSize < Int32.MaxValue)
                        {
                            maxEdge = (long)tempSize * tempSize;
                        }
                        if (maxTile.AreaInBytes > maxEdge)
                        {
                            throw new DravoNiaException(string.Format("The stitched image size is not supported ({0:0,0} > {1:0,0}).", maxTile.SizeInBytes, maxEdge), true);
                        }
                        job.Advance();
                        job.AbortThrow();

                        Field fov = new Field();
                        fov.LoadPath = filePath;
                        fov.ID = Guid.NewGuid();
                        // The field spans the largest channel size, one z plane and one time point
                        // per chosen frame.
                        fov.Extent = new FourSpace(maxTile.Width, maxTile.Height, 1, duration);
                        fov.BasePrecision = maxTile.Bits;
                        fov.Name = GetFovName(filePath);
                        chanIndex = 0;
                        // ConstructMask
                        while (chanIndex < chanCount)
                        {
                            Image shot = null;
                            // A channel without a loadable tile gets a null placeholder. It is
                            // replaced further down by an empty image of the field's extent.
                            if (!tiles[chanIndex].IsEmpty)
                            {
                                shot = new Image(fov, false, false, FourCoord.Origin, new FourSpace(tiles[chanIndex].Width, tiles[chanIndex].Height, 1, duration), FourRes.Default, tiles[chanIndex].Bits, ImageType.Float);
                            }
                            fov.Channels.Add(shot);
                            chanIndex++;
                        }

                        // Fill each mask and add the mask to the list
                        job.Advance();
                        try
                        {
                            Point[,,,,] resolutions = null;
                            // Automatic mode measures offsets from the images using channel 0's
                            // tile size; other modes place tiles on a fixed grid.
                            if (StitchingMode == StitchAlignment.Auto)
                            {
                                GetStitchFit(filePaths, duration, dimensions[0], overlapPixels, out resolutions, pv);
                            }
                            else
                            {
                                resolutions = new Point[1, duration, chanCount, colCount, rowCount];
                                chanIndex = 0;
                                while (chanIndex < chanCount)
                                {
                                    frameIndex = 0;
                                    while (frameIndex < duration)
                                    {
                                        colIndex = 0;
                                        while (colIndex < colCount)
                                        {
                                            rowIndex = 0;
                                            while (rowIndex < rowCount)
                                            {
                                                // Fixed grid offset is index × (tile size −
                                                // overlap). For example, with 512-pixel tiles and
                                                // overlap 32, column 2 starts at x = 960.
                                                resolutions[0, frameIndex, chanIndex, colIndex, rowIndex] = new Point(colIndex * (dimensions[chanIndex].Width - overlapPixels), rowIndex * (dimensions[chanIndex].Height - overlapPixels));
                                                rowIndex++;
                                            }
                                            colIndex++;
                                        }
                                        frameIndex++;
                                    }
                                    chanIndex++;
                                }
                            }

                            // A width from calibration or magnification wins. Otherwise, with a
                            // unit from the header, stage distance over pixel distance between
                            // neighbouring tiles gives the scale. For example, stage X 100 and 580
                            // with a 480-pixel offset give 1.0 per pixel.
                            if (!double.IsNaN(pixWidth))
                            {
                                fov.BaseRes = new FourRes(pixWidth, pixWidth, fov.BaseRes.ZRes, fov.BaseRes.TRes, DistanceUnit.Micrometer, fov.BaseRes.ZUnit, fov.BaseRes.TUnit);
                            }
                            else if (unit != default(DistanceUnit))
                            {
                                double calibX = -1, calibY = -1;
                                if (pixWidthxMinus != -1 && pixWidthX != -1)
                                {
                                    calibX = Math.Abs(pixWidthX - pixWidthxMinus) / Math.Abs(resolutions[0, 0, 0, 1, 0].X - resolutions[0, 0, 0, 0, 0].X);
                                }
                                if (pixHeightyMinus != -1 && pixHeightY != -1)
                                {
                                    calibY = Math.Abs(pixHeightY - pixHeightyMinus) / Math.Abs(resolutions[0, 0, 0, 0, 1].Y - resolutions[0, 0, 0, 0, 0].Y);
                                }
                                if (calibX > 0 || calibY > 0)
                                {
                                    fov.BaseRes = new FourRes(calibX > 0 ? calibX : fov.BaseRes.XRes, calibY > 0 ? calibY : fov.BaseRes.YRes, fov.BaseRes.ZRes, fov.BaseRes.TRes, unit, fov.BaseRes.ZUnit, fov.BaseRes.TUnit);
                                }
                            }
                            job.Advance();
                            job.AbortThrow();

                            // One reader serves every channel. The base folder is passed only when
                            // paths were stored unresolved, that is when checking was off.
                            var info = new ImageMetaData(maxTile.Width, maxTile.Height, 1, duration, chanCount, maxTile.Bits);
                            var reader = new StitchingReader(info, new SimpleShotInfo(resolutions, filePaths, checks ? null : path, overlapPixels, dimensions[0].Width, dimensions[0].Height, maxTile.Width, maxTile.Height));
                            chanIndex = 0;
                            while (chanIndex < chanCount)
                            {
                                var mask = (fov.Channels[chanIndex] as Image);
                                // Placeholder channels become empty, unfilled images named after
                                // their channel folder.
                                if (mask == null)
                                {
                                    fov.Channels[chanIndex] = new Image(fov, false, false, FourCoord.Origin, fov.Extent, FourRes.Default, maxTile.Bits, ImageType.Float) { Name = channels[chanIndex] };
                                }
                                else
                                {
                                    mask.Name = channels[chanIndex];
                                    mask.TransientTags["stitching reader"] = reader;
                                    mask.Fill(reader, chanIndex, delayLoading, pv);
                                }
                                chanIndex += 1;
                            }
                        }
                        catch (AbortException)
                        {
                            // Cancellation passes through without being wrapped as a stitching
                            // failure.
                            throw;
                        }
                        catch (Exception exc)
                        {
                            throw new DravoNiaException("Failed image stitching.", true, exc);
                        }

                        // Metadata is imported only when the grid was regular and no clash prompt
                        // was ever answered. The original frame range is passed, so rows are read
                        // by their original frame numbers.
                        if (!irregular && !ignoreDupes.HasValue)
                        {
                            ImportMetaDataForStitchedFov(fov, paramTable, chanCount, colCount, rowCount, fileColId, Range.T, allData);
                        }

                        // Perform overrides based on Channel names
                        AssignBioCtColors(fov);
                        return fov;
                    }


                }
                catch (ArgumentException exc)
                {
                    // Argument errors become IOException, errors already of the project type pass
                    // through unchanged, and anything else is wrapped as a stitching failure.
                    throw new IOException(exc.Message, exc);
                }
                catch (DravoNiaException exceptionOfVision)
                {
                    throw exceptionOfVision;
                }
                catch (Exception exc)
                {
                    throw new DravoNiaException("Failed image stitching.", true, exc);
                }
                finally
                {
                    // Logged on every exit, including cancellation and errors.
                    Msg.Debug("Done loading stitched FOV {0}.", filePath);
                }
            }
        }

        /// <summary>
        /// Maps a magnification to the resolution the callers store in micrometres: 2→4, 4→2,
        /// 10→0.8, 20→0.4, 40→0.2, so magnification × resolution is always 8. Any other
        /// magnification gives NaN, which callers treat as unknown.
        /// </summary>
        private static double GetRes(int mag)
        {
            switch (mag)
            {
                case 2:
                    return 4;
                case 4:
                    return 2;
                case 10:
                    return 0.8;
                case 20:
                    return 0.4;
                case 40:
                    return 0.2;
            }
            return double.NaN;
        }

        private static int ParseStitchHeader(string line)
        {
            var value = 0;
            // Splits on spaces, tabs and quotes, and parses the token after the first token
            // containing a colon. For example, "Total Frame : 51" gives 51 and "Total Channel: 1"
            // gives 1. Any failure, including no colon token or no following number, gives 0.
            var tokens = line.Split(new char[] { ' ', '\t', '\"' });
            var i = 0;
            for (var index = 0; index < tokens.Length; ++index)
            {
                if (tokens[index].Contains(":"))
                {
                    i = index + 1;
                    break;
                }
            }
            try
            {
                value = Convert.ToInt32(tokens[i]);
            }
            catch
            {
            }
            return value;
        }

        /// <summary>
        /// Get the base name for a folder based on its file path, generally the parent directory but sometimes two levels up, eg for BioCT stitched FOVs
        /// </summary>
        /// <returns></returns>
        private static string GetFovName(string path)//202Photobleaching_*_20x_1_White_Stitching\20x_1_White_Stitching\micro.csv
        {
            // A path ending in micro.csv in any case takes its folder name, for example
            // "…\Run\micro.csv" gives "Run". It falls back to "micro" when there is no folder
            // name.
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            else if (path.ToUpper().EndsWith("MICRO.CSV"))
            {
                // derive FOV name from containing folder
                string containingFolder = Path.GetFileName(Path.GetDirectoryName(path));
                if (!string.IsNullOrEmpty(containingFolder))
                {
                    return containingFolder;
                }
                return @"micro";
            }
            return Path.GetFileNameWithoutExtension(path);//for path to "LayerX_W1-W3_s1.tif," this would go to "LayerX_W1-W3_s1"
        }

        private static void ParseImagePath(string path, char[] pathDelims, char[] nameDelims, Dictionary<string, int> frmMap, Dictionary<string, int> chMap, ref int t, ref int c, ref int col, ref int row, ref int mag)
        {
            // Expecting FRAME/CHANNEL/COL_ROW.ext or FRAME/CHANNEL/..._TileROW-COL_..._MAGx_...
            var tokens = path.Split(pathDelims);
            try
            {
                // The frame is 0 unless the path has exactly three parts, in which case the frame
                // folder's index is looked up.
                t = 0;
                if (tokens.Length == 3)
                {
                    t = frmMap[tokens[tokens.Length - 3]];
                }

                // An unknown channel or frame name throws a KeyNotFoundException, which the catch
                // below turns into the format error.
                c = chMap[tokens[tokens.Length - 2]];
                string file = tokens[tokens.Length - 1];
                int codeIndex = file.IndexOf("_Tile");
                // Plain names give column then row, 1-based in the name and 0-based here; for
                // example "03_02.tif" gives column 2, row 1.
                if (codeIndex == -1)
                {
                    // Expected underscore format
                    tokens = file.Split(nameDelims);
                    col = Int32.Parse(tokens[0]) - 1;
                    row = Int32.Parse(tokens[1]) - 1;
                }
                else
                {
                    // Look for tile numbers
                    codeIndex += 5;
                    int dashIndex = file.IndexOf("-", codeIndex);
                    if (dashIndex == -1)
                    {
                        throw new FormatException("Found '_Tile' but not the dash, eg '_Tile00-00'.");
                    }
                    int subscriptIndex = file.IndexOf("_", dashIndex);
                    if (subscriptIndex == -1)
                    {
                        throw new FormatException("Found '_Tile00-00' but no trailing underscore.");
                    }

                    // Tile names give row then column. For example, "scan_Tile02-05_a_20x_b.tif"
                    // gives row 1 and column 4.
                    row = Int32.Parse(file.Slice(codeIndex, dashIndex)) - 1;
                    col = Int32.Parse(file.Slice(dashIndex + 1, subscriptIndex)) - 1;

                    // Magnification code, eg "_20x_"
                    codeIndex = file.IndexOf("_", subscriptIndex + 1) + 1;
                    if (codeIndex == 0)
                    {
                        return;
                    }
                    dashIndex = file.IndexOf("x_", codeIndex);
                    if (dashIndex - codeIndex != 2)
                    {
                        return;
                    }

                    int.TryParse(file.Slice(codeIndex, dashIndex), out mag);
                }
            }
            catch (Exception exc)
            {
                Msg.Debug(exc);
                throw new DravoNiaException("Unable to parse path \"" + path + "\" as FRAME\\CHANNEL\\COL#_ROW#.ext or ..TileROW#-COL#_.. (FRAME directory is optional).");
            }
        }

        // Try to find the correct (col, row) extents for the tiles
        // Each channel has it own table by (T, col, row) of component Mask origins
        private static void GetStitchFit(string[,,,,] compositeImagePaths, int numFrames, SizeDepth shot, int overlapPixels, out Point[,,,,] offsets, IJobController pv)
        {
            // Offsets are computed per frame and channel. The tile buffers are allocated once and
            // reused for every frame and channel, and progress advances twice per frame and
            // channel to match the job size.
            int numChannels = compositeImagePaths.GetLength(2), numCols = compositeImagePaths.GetLength(3), numRows = compositeImagePaths.GetLength(4);
            offsets = new Point[1, numFrames, numChannels, numCols, numRows];

            var numSeats = numCols * numRows;
            var xCoords = new int[numSeats];
            var yCoords = new int[numSeats];

            // First fill out the matrix of shots that we will represent as a rectangle
            var images = new SVImage[numSeats];
            for (int i = 0; i < numSeats; i++)
            {
                images[i] = new SVImage(shot.Width, shot.Height, shot.Bits);
            }

            using (IJob ffjob = pv == null ? (IJob)new DummyJob() : pv.StartJob(numFrames * numChannels * 2, "Reading"))
            {
                for (int c = 0; c < numChannels; c++)
                {
                    for (int t = 0; t < numFrames; ++t)
                    {
                        ffjob.Advance();
                        ffjob.AbortThrow();
                        int n = 0;
                        for (int col = 0; col < numCols; ++col)
                        {
                            for (int row = 0; row < numRows; ++row, ++n)
                            {
                                var path = compositeImagePaths[0, t, c, col, row];
                                // A missing tile is zero-filled. A present tile must match the
                                // reference size and precision exactly.
                                if (path != null)
                                {
                                    using (var source = ImagingUtility.Load(path))
                                    {
                                        if (source.Info.Width != shot.Width || source.Info.Height != shot.Height || source.Info.Precision != shot.Bits)
                                        {
                                            throw new DravoNiaException("Automatic stitching requires that all shot images share exact dimensions.", true);
                                        }
                                        // Tiles are packed column by column, so n = column × rows
                                        // + row; with 2 rows, column 1 row 1 is n = 3.
                                        images[n].SetData(source.GetFrame(0, 0, 0));
                                    }
                                }
                                else
                                {
                                    images[n].ConstFill(0);
                                }
                            }
                        }

                        ffjob.Advance();
                        ffjob.AbortThrow();
                        // The stitching routine writes one x,y origin per tile into the coordinate
                        // arrays in the same column-major order.
                        if (!SVCellAlgInterfaceWrapper.AutoImageStitching(images, numCols, numRows, overlapPixels, overlapPixels, xCoords, yCoords))
                        {
                            throw new DravoNiaException("Error during automatic stitching.", true);
                        }

                        // Form the layout of tiles as a big picture 
                        n = 0;
                        for (int i = 0; i < numCols; ++i)
                        {
                            for (int j = 0; j < numRows; ++j, ++n)
                            {
                                // Offsets are read back in the same column-by-column order the
                                // tiles were packed in.
                                offsets[0, t, c, i, j] = new Point(xCoords[n], yCoords[n]);
                            }
                        }
                    }
                }
                // Cleanup
                for (int i = 0; i < images.Length; ++i)
                {
                    // The buffers are released once every frame and channel has been stitched.
                    images[i].Deallocate();
                    images[i].Dispose();
                }
            }
        }

        /// <summary>
        /// Adds time stamps and, when allData is set, one value per frame for each other column.
        /// Frame i starts at data row numShots × i + 1, where numShots is tiles × channels; 2
        /// channels of a 3×2 grid put frame 2 at row 25. The method always returns true.
        /// </summary>
        internal static bool ImportMetaDataForStitchedFov(Field fov, string[,] table, int numChannels, int numCols, int numRows, int filesCol, Range tRange, bool allData)
        {
            // First find the time stamps
            int timeCol = -1;
            for (int j = 0; j < table.GetLength(1); j++)
            {
                if (table[0, j] == "Time Stamp")
                {
                    timeCol = j;
                    break;
                }
            }
            // Same fallback as the plain CSV loader: the first column whose first value parses as
            // a post-1977 date after prefixing "20" and turning underscores into "T".
            if (timeCol == -1)
            {
                for (int j = 0; j < table.GetLength(1); j++)
                {
                    try
                    {
                        var time = DateTime.Parse("20" + table[1, j].Replace('_', 'T'));
                        if (time.Year > 1977)
                        {
                            timeCol = j;
                            break;
                        }
                    }
                    catch { }
                }
            }
            var numFrames = tRange.Count;
            var f = 0;
            var numShots = numCols * numRows * numChannels;
            var index = 0;
            var numDataRows = table.GetLength(0) - 1;
            var times = new DateTime[numFrames];
            if (timeCol != -1)
            {
                try
                {
                    for (int i = tRange.Min; i <= tRange.Max && f < numFrames; i += tRange.Interval)
                    {
                        index = numShots * i + 1;
                        // A frame whose row lies past the table is skipped without counting, so
                        // the stamps are not attached.
                        if (index < numDataRows)
                        {
                            times[f] = DateTime.Parse("20" + table[index, timeCol].Replace('_', 'T'));
                            f++;
                        }
                    }
                }
                catch { }
            }
            DataManager dm = DataManager.Instance;
            // Stamps are attached only when every frame got one.
            if (f == numFrames)
            {
                dm.AddTimeStamps(dm.AcquireSampleID(fov), times);
            }

            if (!allData)
            {
                return true;
            }

            var numCoords = numCols * numRows;

            for (int c = 0; c < table.GetLength(1); c++)
            {
                if (c == filesCol || c == timeCol)
                    continue;
                // Load as analog data anything not in the file list

                try
                {
                    bool isXPosition = false;
                    if (table[0, c].Contains("Position X"))
                    {
                        isXPosition = true;
                    }
                    bool isYPosition = false;
                    if (table[0, c].Contains("Position Y"))
                    {
                        isYPosition = true;
                    }
                    var series = new double[numFrames];
                    var scratch = 0.0;
                    var result = 0.0;
                    f = 0;
                    // Each frame reads the first numCoords rows of its block, which are the first
                    // channel's tiles.
                    for (int i = tRange.Min; i <= tRange.Max && f < numFrames; ++f, i += tRange.Interval)
                    {
                        index = numShots * i + 1;
                        if (isYPosition)
                        {
                            // Y position columns keep the largest value among those tiles and X
                            // position columns the smallest; any unparseable cell abandons the
                            // column.
                            result = Double.MinValue;
                            for (int j = 0; j < numCoords; j++)
                            {
                                scratch = Double.Parse(table[index, c]);
                                if (scratch > result)
                                {
                                    result = scratch;
                                }
                                index++;
                            }
                        }
                        else if (isXPosition)
                        {
                            result = Double.MaxValue;
                            for (int j = 0; j < numCoords; j++)
                            {
                                scratch = Double.Parse(table[index, c]);
                                if (scratch < result)
                                {
                                    result = scratch;
                                }
                                index++;
                            }
                        }
                        else
                        {
                            // Other columns must hold the same value on every tile of the frame or
                            // become NaN. A first value that does not parse ends the column,
                            // leaving it unadded.
                            if (!Double.TryParse(table[index, c], out result))
                            {
                                break;
                            }
                            for (int j = 0; j < numCoords; j++)
                            {
                                scratch = Double.Parse(table[index, c]);
                                if (scratch != result)
                                {
                                    result = Double.NaN;
                                    break;
                                }
                                index++;
                            }
                        }
                        series[f] = result;
                    }
                    // The series is added only when every frame produced a value, and it is
                    // flagged as belonging to FOVs.
                    if (f == numFrames)
                    {
                        var curve = dm.AddSeries(table[0, c], dm.AcquireSampleID(fov), null, series, true);
                        curve.ForFovs = true;
                    }
                }
                catch { }
            }
            return true;
        }

        // Apply special colors for known channels, if appropriate
        internal static void AssignBioCtColors(Field fov)
        {
            // A null field is ignored so callers can pass a loader's result straight through.
            if (fov == null)
            {
                return;
            }

            var overrides = new Dictionary<string, Color>
            {
                { @"PH", Color.White },
                { @"CH1", Color.Blue },
                { @"CH2", Color.Lime },
                { @"CH3", Color.Red },
                { @"CH4", Color.FromArgb(0xFF, 0x80, 0x00) },
                { @"CH5", Color.FromArgb(0x80, 0x00, 0x00) }
            };
            for (int i = 0; i < fov.Channels.Count; ++i)
            {
                Color overriden;
                // Channel names are matched case-insensitively, so "Ph" or "ch2" match. A match
                // sets the overlay colour, stores it as a tag and marks the channel as a member of
                // the combined view; channels not in the table keep their existing colours.
                if (overrides.TryGetValue(fov.Channels[i].Name.ToUpper(), out overriden))
                {
                    ImagingUtility.GetChannelMaskOverlaySettings(fov, i).Color = overriden;
                    ImagingUtility.SetChannelMaskTagObject(fov, i, -1, "Color", overriden);
                    ImagingUtility.SetCombinedChannelMemberStatus(fov, i, true);
                }
            }
        }
    }
}
