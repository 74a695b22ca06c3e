/*
 * Turns import recipes into loaded field models and writes field images back out according to
 * export recipes. Import starts at the import ApplyRecipe, which picks a builder by the recipe's
 * ListType (FOV list, time series, Z stack or 3D), runs any child action recipe on the result, and
 * then restores the event-suppression flag it changed. Every builder gets its file lists from
 * ResolvePaths, which turns the recipe's stored paths into image files, uses getRootPath for
 * relative paths and can take a subset by the range stored in the recipe's "Recipe Apply Range"
 * tag. Export walks the recipe's channels and masks and writes one file per selected frame through
 * exportImage, or through exportCombinedImage when both indices are negative. Errors reach the
 * user through the shared Msg logger and, on import, through the CancelEventArgs flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Linq;
using System.ComponentModel;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Views.Imaging;
using DravoNia.Modeling;
using ValbeVio.SVInterface;
using ValbeVio.SVInterface.Recipes;
using DravoNia.Imaging;
using DravoNia.Imaging.Codecs;
using System.Xml.Serialization;
using DravoNia.Recipe;
using DravoNia.Utility;
using DravoNia.Imaging.Readers;
using Image = DravoNia.Imaging.Image;

namespace ValbeVio.SVInterface.Utility
{
    /// Imports and exports images per recipe.
    public class FovImporterExporter
    {
        /// <summary>Applies an import recipe.</summary>
        /// <param name="recipe">Import recipe.</param>
        /// <param name="display">Not used.</param>
        /// <param name="jobController">Job controller.</param>
        /// <param name="cea">Set to cancelled when the import fails.</param>
        /// <returns>The imported model, or null.</returns>
        public static IModel ApplyRecipe(FovImportRecipe recipe, bool display, IJobController jobController, CancelEventArgs cea)
        {
                        // The caller's SuppressEvents value is captured before the try so that the
                        // finally block can put it back on every exit path, including the early
                        // returns and any exception that escapes.
                        bool suppressEvents = ObjectManager.Instance.SuppressEvents;
            try
            {
            // These two flags hold for the whole import; only SuppressEvents is restored to its
            // earlier value afterwards, while PromptForStitchParams ends as true either way.
            SVInterface.PromptForStitchParams = true;
            ObjectManager.Instance.SuppressEvents = false;
            // ret holds the built model for the T, Z and 3D branches so the shared merge and
            // Update steps after the branch chain can run on it; the FOV branch returns directly
            // and never reaches them.
            IModel ret = null;

            // A missing ListType is treated as "FOV". Any other value not matched below (for
            // example "XY") falls to the final else, which returns null without setting
            // cea.Cancel.
            if (recipe[FovIOParam.ListType] == null || recipe[FovIOParam.ListType].ToString() == "FOV")
            {
                // The flag is read only when present, so a recipe without IsAllChannelsMasks
                // imports channel by channel.
                bool importAllChannels = recipe[FovIOParam.IsAllChannelsMasks] != null && (bool) recipe[FovIOParam.IsAllChannelsMasks];
                FieldList list = null;
                try
                {
                    // In all-channels mode the files are handed to ObjectManager.Load as one
                    // batch; otherwise each FOV is assembled from per-channel and per-mask path
                    // lists. A null return means the user declined the mismatch prompt.
                    list = ImportAsImageList(recipe, importAllChannels, cea, jobController);
                }
                catch (Exception ex)
                {
                    // Only exceptions for which IsWithinUserContext is true are reported here and
                    // cancel at once; any other exception is dropped, list stays null, and the
                    // empty-list warning below then cancels instead.
                    if (MainForm.IsWithinUserContext(ex))
                    {
                        Msg.Error(ex.Message);
                        cea.Cancel = true;
                        return null;
                    }
                }
                ret = list;

                // An empty list is handled like a failed load, so a recipe whose paths all resolve
                // to non-image files also ends here with cea.Cancel set.
                if (list == null || list.Fields.Count == 0)
                {
                    Msg.WarningWithDialog("Failed to import list specified in procedure.  Please check image paths and load options.");
                    cea.Cancel = true;
                    return null;
                }

                // Handle child recipe.
                IRecipe actionRecipe = recipe[FovIOParam.ActionRecipe] as IRecipe;
                // The child recipe runs once per field, each time with that field's own ZTRange,
                // and the tag is cleared before every call rather than once before the loop.
                // Fields are processed one at a time in list order.
                if (actionRecipe != null)
                    foreach (Field field in list.Fields)
                    {
                        // Clear the recipe Tags to prevent the first image displayed from being used as a z-reference for the whole rest of the FOV list:
                        actionRecipe.Tags["Recipe Apply Range"] = null;
                        SVInterface.Instance.ApplyRecipeTopLevel(new IRecipe[] { actionRecipe }, new Field[] { field }, ZTRange.GetRange(field), false, jobController);
                    }

                // Returning here skips the MergeFov~ merge and the final ObjectManager.Update,
                // which therefore apply only to the single-Field results of the other branches.
                return list;
            }
            else if (recipe[FovIOParam.ListType].ToString() == "T")
            {
                // Time series: files are laid out along T. The same user-context rule as in the
                // FOV branch decides whether an exception cancels at once or shows up as the
                // empty-movie warning.
                bool importAllChannels = recipe[FovIOParam.IsAllChannelsMasks] != null && (bool)recipe[FovIOParam.IsAllChannelsMasks];
                Field movie = null;
                try
                {
                    movie = ImportAsMovie(recipe, importAllChannels, jobController);
                }
                catch (Exception ex)
                {
                    if (MainForm.IsWithinUserContext(ex))
                    {
                        Msg.Error(ex.Message);
                        cea.Cancel = true;
                        return null;
                    }
                }

                // Bypass detector pipeline in the case where movie is invalid (ex. due to wrong delimiter).
                if (movie == null || movie.Channels.Count == 0)
                {
                    Msg.WarningWithDialog("Failed to import time series specified in procedure.  Please check image paths and load options.");
                    cea.Cancel = true;
                    return null;
                }

                // An unnamed result gets a numbered name from the current Field count; for
                // example, with 4 Fields already registered the movie becomes "Imported FOV 4".
                if (movie.Name == null || movie.Name.Length == 0)
                    movie.Name = string.Format("Imported FOV {0}", ObjectManager.Instance.GetObjectCount(typeof(Field)));

                ret = movie;

                // Handle child recipe.
                IRecipe actionRecipe = recipe[FovIOParam.ActionRecipe] as IRecipe;
                // Unlike the FOV branch, one ApplyRecipeTopLevel call covers the whole movie with
                // its full ZTRange, and the Recipe Apply Range tag is left as it is.
                if (actionRecipe != null)
                    SVInterface.Instance.ApplyRecipeTopLevel(new IRecipe[] { actionRecipe }, new Field[] { movie }, ZTRange.GetRange(movie), false, jobController);
            }
            else if (recipe[FovIOParam.ListType].ToString() == "Z")
            {
                // Z stack: files are laid out along Z, and ImportAsMovieOverZ filters them by the
                // Z part of the range tag rather than the T part.
                bool importAllChannels = (recipe[FovIOParam.IsAllChannelsMasks] != null) && ((bool)recipe[FovIOParam.IsAllChannelsMasks]);
                Field zStack = null;
                try
                {
                    zStack = ImportAsMovieOverZ(recipe, importAllChannels, jobController);
                }
                catch (Exception ex)
                {
                    if (MainForm.IsWithinUserContext(ex))
                    {
                        Msg.Error(ex.Message);
                        cea.Cancel = true;
                        return null;
                    }
                }

                // Bypass detector pipeline in the case where movie is invalid (ex. due to wrong delimiter).
                if (zStack == null || zStack.Channels.Count == 0)
                {
                    Msg.WarningWithDialog("Failed to import z stack specified in procedure.  Please check image paths and load options.");
                    cea.Cancel = true;
                    return null;
                }

                // Same naming rule as the time-series branch, counted from the Fields registered
                // at this moment.
                if (zStack.Name == null || zStack.Name.Length == 0)
                    zStack.Name = string.Format("Imported FOV {0}", ObjectManager.Instance.GetObjectCount(typeof(Field)));

                ret = zStack;

                // Handle child recipe.
                IRecipe actionRecipe = recipe[FovIOParam.ActionRecipe] as IRecipe;
                if (actionRecipe != null)
                    SVInterface.Instance.ApplyRecipeTopLevel(new IRecipe[] { actionRecipe }, new Field[] { zStack }, ZTRange.GetRange(zStack), false, jobController);
            }
                // Import option supporting 3D movies over z and T, for importing a time series from 3D dataset.
            else if (recipe[FovIOParam.ListType].ToString() == "3D")
            {
                // For 3D the recipe's IsAllChannelsMasks value is not read; the flag is fixed at
                // true here.
                bool importAllChannels = true;
                Field movie = null;
                try
                {
                    // ImportAs3DMovie splits each channel's flat file list into Z and T sizes
                    // using the recipe's DataFor3D setting.
                    movie = ImportAs3DMovie(recipe, importAllChannels, jobController);
                }
                catch (Exception ex)
                {
                    if (MainForm.IsWithinUserContext(ex))
                    {
                        Msg.Error(ex.Message);
                        cea.Cancel = true;
                        return null;
                    }
                }

                // Bypass detector pipeline in the case where movie is invalid (ex. due to wrong delimiter).
                if (movie == null || movie.Channels.Count == 0)
                {
                    Msg.WarningWithDialog("Failed to import time series specified in procedure.  Please check image paths and load options.");
                    cea.Cancel = true;
                    return null;
                }

                // Same naming and single child-recipe call as the time-series branch.
                if (movie.Name == null || movie.Name.Length == 0)
                    movie.Name = string.Format("Imported FOV {0}", ObjectManager.Instance.GetObjectCount(typeof(Field)));

                ret = movie;

                // Handle child recipe.
                IRecipe actionRecipe = recipe[FovIOParam.ActionRecipe] as IRecipe;
                if (actionRecipe != null)
                    SVInterface.Instance.ApplyRecipeTopLevel(new IRecipe[] { actionRecipe }, new Field[] { movie }, ZTRange.GetRange(movie), false, jobController);
            }

            else
            {
                // Unknown list types return null with cea.Cancel left untouched, so the caller
                // gets no model but also no cancellation.
                return null;
            }

            if (ret == null)
            {
                // Reached only if a branch above leaves ret null without returning itself.
                Msg.Error("Internal error applying import recipe.");
                cea.Cancel = true;
                return null;
            }

            // Merge this FOV list into an existing one (e.g. after split).
            Field mergeTarget = recipe.Tags["MergeFov~"] as Field;
            // The merge target comes from the recipe's Tags. When set, RecognitionFrame.MergeFov
            // is called with the target first and the new Field second, and the target then
            // replaces ret, so callers must not assume the returned object was just created.
            if (mergeTarget != null && ret is Field)
            {
                RecognitionFrame.MergeFov(mergeTarget, ret as Field, mergeTarget.BaseSpan, jobController, false);
                ret = mergeTarget;
            }

            // Update runs on the final object, which is the merge target when a merge happened.
            ObjectManager.Instance.Update(ret);

            return ret;
            }
            finally
            {
                SVInterface.PromptForStitchParams=true;
                ObjectManager.Instance.SuppressEvents = suppressEvents;
            }
        }

        /// <summary>Applies an export recipe to a Field.</summary>
        /// <param name="recipe">Export recipe.</param>
        /// <param name="field">Field.</param>
        /// <returns>Success.</returns>
        public static bool ApplyRecipe(FovExportRecipe recipe, Field field)
        {
            // Only the most recent result is kept. A null from exportImage means an unknown file
            // format and aborts the whole export with false; an empty string (no source image or
            // no stored paths) lets the loop carry on.
            string pathsOfImagesToSave = null;
            // numSkipped and numMissed are passed into exportImage's zIndex and tIndex slots and
            // never change, so the exported plane is z index 0 and the tIndex value is replaced by
            // exportImage's own frame loop.
            int numSkipped = 0;
            int numMissed = 0;

            // If GetChannelIndices yields a negative index whose channel entry has stored paths,
            // exportImage takes its combined three-channel path for that entry.
            foreach (int channelIndex in recipe.GetChannelIndices())
            {
                // Apply recipe to channel.
                if (recipe[channelIndex, -1, FovIOParam.UserSpecifiedPaths] != null)
                {
                    // A channel itself is written only when paths are stored for it, but its masks
                    // are visited regardless.
                    pathsOfImagesToSave = exportImage(recipe, field, channelIndex, -1, numSkipped, numMissed);
                    if (pathsOfImagesToSave == null)
                        return false;
                }

                // Apply recipe to each mask.
                foreach (int maskIndex in recipe.GetMaskIndices(channelIndex))
                    if (maskIndex >= 0 && recipe[channelIndex, maskIndex, FovIOParam.UserSpecifiedPaths] != null)
                    {
                        // Negative mask indices are skipped, as everywhere in this class, and each
                        // mask needs its own stored paths to be written.
                        pathsOfImagesToSave = exportImage(recipe, field, channelIndex, maskIndex, numSkipped, numMissed);
                        if (pathsOfImagesToSave == null)
                            return false;
                    }
            }
            // Channels and masks with nothing to write still count as success.
            return true;
        }

        /// <summary>Gets the name of the parent folder of a file</summary>
        /// <param name="fileName">file name including the complete path</param>
        /// <param name="pathSeparator">Separator string use for separating folder names in a path string</param>
        /// <param name="includeSeparatorAtEnd">Determines if a separator string should be added at the end of the parent folder name in output</param>
        /// <returns>Directory (folder) name (including full path)</returns>
        public static string GetNameOfParentFolder(string fileName, string pathSeparator, bool includeSeparatorAtEnd)
        {
            // Worked example for C:\data\plate1\img.tif with separator \ and includeSeparatorAtEnd
            // false: jj points at the \ before img.tif, subString is C:\data\plate1, the second
            // search finds the \ before plate1, and plate1 is returned. With no separator at all
            // jj is -1 and Substring(0, -1) throws ArgumentOutOfRangeException, which some callers
            // catch.
            int jj = fileName.LastIndexOf(pathSeparator);                   // locates the last character of the sub string containing parent directory + <<pathSeparator>>+ filename
            // With includeSeparatorAtEnd true the kept text ends in the separator, so the second
            // LastIndexOf finds that trailing separator and the result is an empty string; for the
            // example above it returns "". Every caller in this class passes false.
            string subString = fileName.Substring(0, includeSeparatorAtEnd ? jj + 1 : jj);  // extracts the subString until the last <<pathSeparator>> string
            jj = subString.LastIndexOf(pathSeparator);                      // find last instance<<pathSeparator>> on the subString
            // When the remaining text holds no further separator (for C:\img.tif the text is just
            // C:), jj is -1 and the whole subString is returned.
            return subString.Substring(jj + 1);                             // extract the parentfolder name
        }

        /// Imports specification as FOV list.
        /// Imports uri as fovlist, renames list based on folder name for batch import, adds fovs to list.
        protected static FieldList ImportAsImageList(FovImportRecipe recipe, bool importAllChannels, CancelEventArgs cea, IJobController controller)
        {
            // ResolvePaths resets this counter on each call, so it only ever holds the skip count
            // of the last list resolved.
            int numMissed = 0;
            string[] paths = null;
            ImageReader reader = null;
            // A list object is returned even when nothing loads, so callers test Fields.Count;
            // null is returned only when the user declines the mismatch prompt.
            FieldList list = new FieldList();

            // All-channels mode resolves only channel 0's paths, with CSV files allowed, and lets
            // ObjectManager.Load decide how the files become models; the per-channel branch below
            // builds each Field itself.
            if (importAllChannels)
            {
                IRecipe actionRecipe = recipe[FovIOParam.ActionRecipe] as IRecipe;
                string jobName = string.Format("Running {0}...", recipe.Name);

                // Import Fovs.
                using (controller.StartNestedJob(1, jobName))
                {
                    // The frame range is null here, so every resolved file is loaded. ResolvePaths
                    // returns null if the root-path prompt is cancelled.
                    paths = ResolvePaths(recipe, 0, -1, ref numMissed, null, true);
                    int current = 0;
                    float timeShare = 1.0f / paths.Length;
                    if (actionRecipe != null) // Progress bar adjusted if action recipe in use because images will be processed twice.
                        timeShare /= 2;
                    // current is pre-incremented once, so the job label always reads "Importing 1
                    // of N..." for the single batch load.
                    string importJobName = string.Format("Importing {0} of {1}...", ++current, paths.Length);

                    IModel[] models;

                    using (controller.StartNestedJob(1, importJobName))
                    {
                        GlobalInfo.PrintMemUsage(Msg, importJobName);
                        // All paths are loaded in one call; a null or empty result returns the
                        // still-empty list, which ApplyRecipe reports as a failed import.
                        models = ObjectManager.Instance.Load(paths);

                        if (ArrayUtil.IsNullOrEmpty(models))
                            return list;
                    }
                    // A single FieldList result is adopted as the list itself; otherwise
                    // FieldLists are flattened and loose Fields appended, and any other model type
                    // is ignored. For example, models {FieldList of 3, Field} give a list of 4
                    // fields.
                    if (models.Length == 1 && models[0] is FieldList)
                        list = models[0] as FieldList;
                    else
                        foreach (IModel model in models)
                        {
                            if (model is FieldList)
                                list.Fields.AddRange((model as FieldList).Fields);
                            else if (model is Field)
                                list.Add(model as Field);
                        }

                    // Use the last location of the file as the probe name instead of defaulting to the file name.
                    if (recipe[FovIOParam.IsUseFolderName] != null && (bool)recipe[FovIOParam.IsUseFolderName])
                    {
                        // Renaming happens after loading, so both the model (through Update) and
                        // its node in the object explorer tree are renamed; fields without a Uri
                        // tag keep the names they were loaded with.
                        foreach (Field field in list.Fields)
                        {
                            // use folder names
                            if (field != null && field.Tags["Uri"] != null)
                            {
                                var fullPath = field.Tags["Uri"].ToString();
                                var path = FileUtil.UrlToPath(fullPath);
                                // The Uri tag is turned into a file path first, and the folder
                                // directly holding the file becomes the name; D:\run7\well3\a.tif
                                // names the field well3.
                                string nameFolder = GetNameOfParentFolder(path, "\\", false);
                                if (nameFolder.Length > 0)
                                {
                                    field.Name = nameFolder;
                                    ObjectManager.Instance.Update(field);
                                    // The tree lookup can return null when the field has no node,
                                    // and then only the model is renamed.
                                    var ObjectViewNode = MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView[field];
                                    if (ObjectViewNode != null)
                                        MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.RenameNode(ObjectViewNode, nameFolder);
                                }
                            }                           
                        }
                    }

                    // Handle new FovList.
                    list.Name = string.Format("Imported FOV List {0}", ObjectManager.Instance.GetObjectCount(typeof(FieldList)));                    
                }

                return list;
            }
            else
            {
                // Per-channel mode: only the T part of the range tag filters the lists, and since
                // it picks by position, the same index subset is taken from every channel and mask
                // list.
                ZTRange actionOpsRecipeApplyRange = recipe.Tags["Recipe Apply Range"] as ZTRange;
                Range tRange = actionOpsRecipeApplyRange == null ? null : actionOpsRecipeApplyRange.T;

                int[] channelIndices = recipe.GetChannelIndices();
                // numFOVsToImport ends as the shortest length over all non-null channel and mask
                // lists; int.MaxValue marks that no list has been seen yet.
                int numFOVsToImport = int.MaxValue;

                // Arrays to store path strings for each image, so that all paths are known before importing.
                string[][] channelPaths = new string[channelIndices.Length][];
                // maskPaths is indexed [position in channelIndices][position in maskIndices][FOV],
                // and the import loop below reads the same positions back.
                string[][][] maskPaths = new string[channelIndices.Length][][];

                // Keep track of whether any channel has fewer valid paths for us to work on than the others.
                // If so, we need to prompt the user, since the results won't make sense.
                bool mismatch = false;

                // This first pass only resolves paths and counts them; nothing is loaded until the
                // user has had the chance to reject a mismatch.
                for (int chanIndex = 0; chanIndex < channelIndices.Length; chanIndex++)
                {
                    int channelIndex = channelIndices[chanIndex];
                    if (channelIndex >= 0)
                    {
                        channelPaths[chanIndex] = ResolvePaths(recipe, channelIndex, -1, ref numMissed, tRange, false);
                        
                        // The first channel position only sets the baseline; later channels flag a
                        // mismatch when their count differs from the smallest seen so far.
                        // Example: channels with 5, 5 and 3 files give numFOVsToImport 3 and
                        // mismatch true.
                        if (channelPaths[chanIndex] != null && chanIndex > 0 && channelPaths[chanIndex].Length != numFOVsToImport)
                            mismatch = true;
                        
                        if (channelPaths[chanIndex] != null && channelPaths[chanIndex].Length < numFOVsToImport)
                            numFOVsToImport = channelPaths[chanIndex].Length;

                        int[] maskIndices = recipe.GetMaskIndices(channelIndex);
                        maskPaths[chanIndex] = new string[maskIndices.Length][];
                        for (int maskIndex = 0; maskIndex < maskIndices.Length; maskIndex++)
                        {
                            int index = maskIndices[maskIndex];
                            if (index >= 0)
                            {
                                // A null mask list is replaced by an empty array, so a mask with
                                // no resolved files drives numFOVsToImport to 0 and flags a
                                // mismatch unless its channel list is empty too.
                                maskPaths[chanIndex][maskIndex] = ResolvePaths(recipe, channelIndex, index, ref numMissed, tRange, false) ?? new string[0];
                                if (maskPaths[chanIndex][maskIndex] != null)
                                {
                                    // Masks are compared against the running minimum, which
                                    // already includes their own channel's count.
                                    if (maskPaths[chanIndex][maskIndex].Length != numFOVsToImport)
                                        mismatch = true;
                                    
                                    if (maskPaths[chanIndex][maskIndex].Length < numFOVsToImport)
                                        numFOVsToImport = maskPaths[chanIndex][maskIndex].Length;
                                }
                            }
                                
                        }
                    }
                }

                // With no usable list the sentinel is still in place; resetting it to 0 makes the
                // import loop below run zero times and leaves an empty list.
                if (numFOVsToImport == int.MaxValue)
                    numFOVsToImport = 0;

                // A mismatch occurs only if paths' counts are differrent.  When a mismatch occurs, MC uses fewer paths to import FOVs.
                // So, prompt users to allow or disallow doing it.
                if (mismatch)
                {
                    // Declining returns null, which ApplyRecipe handles like an empty import: a
                    // warning and a cancel.
                    if (!MainForm.AskYesNo("Image lists have mismatched lengths.  Proceed and import matching FOVs only?", "Mismatch"))
                        return null;
                }

                // Import the FOVs.  Each iteration of this loop imports a new FOV.
                for (int imgIndex = 0; imgIndex < numFOVsToImport; imgIndex++)
                {
                    // Memory use is logged before each FOV is built, labelled with its 1-based
                    // number.
                    GlobalInfo.PrintMemUsage(Msg, string.Format("Importing FOV {0} of {1}...", imgIndex + 1, numFOVsToImport));

                    // One Field is built per index; each channel and mask takes the imgIndex-th
                    // entry of its own list, so the lists are paired purely by position.
                    Field field = new Field();
                    Image channel = null;

                    for (int chanIndex = 0; chanIndex < channelIndices.Length; chanIndex++)
                    {
                        int channelIndex = channelIndices[chanIndex];
                        if (channelIndex >= 0)
                        {
                            // Import Channel.
                            paths = channelPaths[chanIndex];
                            if (paths != null && paths.Length > 0)
                            {
                                // While the field's name is still the empty string, the first
                                // channel's file name without extension becomes it (plate1_A01.tif
                                // gives plate1_A01). With IsUseFolderName set, each channel's
                                // parent folder overwrites the name in turn, so the last channel's
                                // folder wins.
                                if (field.Name == "")
                                    field.Name = Path.GetFileNameWithoutExtension(paths[imgIndex]);

                                // use folder names which makes more sense for batch tray ftr's
                                if (recipe[FovIOParam.IsUseFolderName] != null && (bool)recipe[FovIOParam.IsUseFolderName])
                                {
                                    // use folder names
                                    string fullPath = paths[imgIndex];
                                    var path = FileUtil.UrlToPath(fullPath);
                                    string nameFolder = GetNameOfParentFolder(path, "\\", false);
                                    if (nameFolder.Length > 0)
                                        field.Name = nameFolder;
                                }


                                // Every channel after the first must match the field's Extent in
                                // width and height; a mismatch aborts the whole import with a
                                // DravoNiaException that reaches ApplyRecipe's catch.
                                reader = ImagingUtility.Load(paths[imgIndex]);
                                if (field.Channels.Count > 0) // This channel is not the first, so prevent the bug due to mismatched size.
                                    if (reader.Info.Width != field.Extent.Width || reader.Info.Height != field.Extent.Height)
                                        throw new DravoNiaException("Cannot import channels or masks with mismatched dimensions.", true);

                                // The Image takes its width, height, depth and span from the
                                // reader, so one multi-plane or multi-frame file becomes a single
                                // channel of that shape.
                                channel = new Image(field, false, false, FourCoord.Origin, new FourSpace(reader.Info.Width, reader.Info.Height, reader.Info.Depth, reader.Info.Span), FourRes.Default, reader.Info.Precision, ImageType.FieldChannel);
                                // A name stored in the recipe wins; otherwise the recipe's channel
                                // index is used, as in "Channel 2".
                                channel.Name = (string) recipe[channelIndex, -1, FovIOParam.Name] ?? string.Format("Channel {0}", channelIndex);
                                channel.Fill(reader, 0, Settings.DelayLoading, controller);
                                field.Channels.Add(channel);

                                // Import Masks.
                                Image mask = null;
                                int[] maskIndices = recipe.GetMaskIndices(channelIndex);
                                for (int maskIndex = 0; maskIndex < maskIndices.Length; maskIndex++)
                                {
                                    int index = maskIndices[maskIndex];
                                    if (index >= 0)
                                    {
                                        // The channel was added just above, so Channels.Count is
                                        // above zero here and every mask is checked against the
                                        // field extent.
                                        reader = ImagingUtility.Load(maskPaths[chanIndex][maskIndex][imgIndex]);
                                        if (field.Channels.Count > 0) // This channel is not the first, so prevent the bug due to mismatched size.
                                            if (reader.Info.Width != field.Extent.Width || reader.Info.Height != field.Extent.Height)
                                                throw new DravoNiaException("Cannot import channels or masks with mismatched dimensions.", true);

                                        mask = new Image(field, false, false, FourCoord.Origin, new FourSpace(reader.Info.Width, reader.Info.Height, reader.Info.Depth, reader.Info.Span), FourRes.Default, reader.Info.Precision, ImageType.FieldChannel);
                                        // Same rule as for channels: a stored name, or else the
                                        // mask index, as in "Mask 3".
                                        mask.Name = (string) recipe[channelIndex, index, FovIOParam.Name] ?? string.Format("Mask {0}", index);
                                        // Masks are filled without the job controller, so only
                                        // channel loads report to it.
                                        mask.Fill(reader, 0, Settings.DelayLoading, null);
                                        // AddMask is given the recipe's channel index, not the
                                        // channel's position in field.Channels.
                                        ImagingUtility.AddMask(field, mask, channelIndex);
                                    }
                                }
                            }
                        }
                    }
                    // A Field is added for every index, even when some channel positions had no
                    // paths and put nothing into it.
                    list.Add(field);
                }

                // Handle new FovList.                
                if (string.IsNullOrEmpty(list.Name))
                    list.Name = string.Format("Imported FOV List {0}", ObjectManager.Instance.GetObjectCount(typeof(FieldList)));

                // Wait until we're done before displaying the new FOVs
                if (Settings.LoadMultipleImagesAsList && list.Fields.Count > 1)
                    ObjectManager.Instance.Import(list);
                else
                    foreach (var field in list.Fields)
                        ObjectManager.Instance.Import(field);

                // By this point the list is named and its FOVs are registered with ObjectManager,
                // as one list object when LoadMultipleImagesAsList is on and more than one field
                // was built, otherwise field by field; the list is returned in both cases.
                return list;
            }
        }

        /// <summary>Imports specification as Z stack.</summary>
        /// <param name="recipe">Import recipe.</param>
        /// <param name="importAllChannels">Whether to import all channels.  If false, each channel's planes are imported separately.</param>
        /// <param name="controller">Job controller.</param>
        /// <returns>A Field.</returns>
        public static Field ImportAsMovieOverZ(FovImportRecipe recipe, bool importAllChannels, IJobController controller)
        {
            // This empty Field is returned as it is when channel 0 has no files in all-channels
            // mode, and ApplyRecipe then reports it through its Channels.Count check.
            Field movie = new Field();
            int numSkipped = 0;

            // Only the Z part of the apply range filters the file lists here, because files map to
            // planes.
            ZTRange recipeZRange = recipe.Tags["Recipe Apply Range"] as ZTRange;
            Range zRange = recipeZRange == null ? null : recipeZRange.Z;

            using (MainForm.Instance.StartCursor(Cursors.WaitCursor))
            {
                using (controller.StartNestedJob(1, "Reading..."))
                {
                    if (importAllChannels)
                    {
                        // Channel 0.
                        int channelIndex = 0;
                        string[] paths = ResolvePaths(recipe, channelIndex, -1, ref numSkipped, zRange, false);

                        // Uses image loading for faster loading of tiff stacks (for z stacks)
                        if (paths != null && paths.Length > 0)
                        {
                            // The file count goes in the slot that ImportAsMovie fills with 1, and
                            // 1 goes where ImportAsMovie puts the count; that swap is what lays
                            // the files along Z here. The returned Fov replaces the empty Field.
                            movie = ImageReaderFieldLoader.Load(paths, paths.Length, 1, ObjectManager.Instance, controller, Settings.DelayLoading).Fov;

                            // use folder names which makes more sense for batch tray ftr's
                            string nameFolder = GetNameOfParentFolder(paths[0], "\\", false);
                            // The folder holding the first file names the stack, so
                            // ...\stackA\z001.tif names it stackA.
                            if (nameFolder.Length > 0)
                                movie.Name = nameFolder;
                        }
                        else
                        {
                            return movie;
                        }

                        // channel0 is the first channel the loader produced; its depth sizes any
                        // mask flagged to stand for all planes.
                        Image channel0 = movie.Channels[0] as Image;
                        Image mask = null;
                        int numSourceFiles = 0;
                        bool applyToAllTFrames = false;
                        FsImageReader reader = null;

                        // Mask for channel0.
                        int[] maskIndices = recipe.GetMaskIndices(channelIndex);
                        foreach (int maskIndex in maskIndices)
                        {
                            if (maskIndex >= 0)
                            {
                                // A null list becomes empty, and an empty list still goes to
                                // FsImageReader with a file count of 0.
                                paths = ResolvePaths(recipe, channelIndex, maskIndex, ref numSkipped, zRange, false) ?? new string[0];
                                numSourceFiles = paths.Length;

                                if (paths.Length > 0)
                                {
                                    // The flag is stored per mask, and a missing value counts as
                                    // false.
                                    applyToAllTFrames = recipe[channelIndex, maskIndex, FovIOParam.ApplyToAllTFrames] != null &&
                                        (bool)recipe[channelIndex, maskIndex, FovIOParam.ApplyToAllTFrames];
                                    if (applyToAllTFrames)
                                    {
                                        // One file stands for the whole mask, so only the first
                                        // path is read. The Image depth is then taken from channel
                                        // 0's depth instead of the reader.
                                        numSourceFiles = 1;
                                        paths = new string[] { paths[0] }; // use first image
                                    }
                                }

                                // The file count goes in the third argument here and in the fourth
                                // in ImportAsMovie, the same Z-then-T order ImportAs3DMovie uses
                                // with its named counts.
                                reader = new FsImageReader(paths, "XYZCT", numSourceFiles, 1, 1);

                                // Channels.Count is above zero after the load, so each mask is
                                // checked against the movie's extent.
                                if (movie.Channels.Count > 0) // This channel is not the first, so prevent the bug due to mismatched size.
                                    if (reader.Info.Width != movie.Extent.Width || reader.Info.Height != movie.Extent.Height)
                                        throw new DravoNiaException("Cannot import channels or masks with mismatched dimensions.", true);

                                // For Z stacks the all-planes flag goes in the second constructor
                                // argument; ImportAsMovie passes its flag in the third slot
                                // instead.
                                mask = new Image(movie, applyToAllTFrames, false, FourCoord.Origin, new FourSpace(reader.Info.Width, reader.Info.Height, applyToAllTFrames ? channel0.Depth : reader.Info.Depth, reader.Info.Span), FourRes.Default, reader.Info.Precision,
                                                                ImageType.FieldChannel);
                                mask.Name = (string) recipe[channelIndex, maskIndex, FovIOParam.Name] ?? string.Format("Channel {0}", channelIndex);
                                // The reader is kept on the image under the "source" tag, as for
                                // every channel and mask built by the reader-based builders.
                                mask.Tags["source"] = reader;
                                mask.Fill(reader, 0, Settings.DelayLoading, controller);
                                ImagingUtility.AddMask(movie, mask, channelIndex);
                            }
                        }
                    }
                    else
                    {
                        // Gather source file name arrays for all channels, and find max timepoints.
                        string[] paths = null;
                        int numSourceFiles = 0;
                        // maxFrameCount is the length of the longest channel list, and a channel
                        // flagged ApplyToAllTFrames takes it as its depth. Example: channels with
                        // 20, 20 and 1 files, the last flagged, give three channels of depth 20.
                        int maxFrameCount = 0;
                        bool applyToAllTFrames = false;
                        FsImageReader reader = null;
                        int[] channelIndices = recipe.GetChannelIndices();
                        string[][] channelPath = new string[channelIndices.Length][];
                        for (int chanIndex = 0; chanIndex < channelIndices.Length; chanIndex++)
                        {
                            int channelIndex = channelIndices[chanIndex];
                            if (channelIndex >= 0)
                            {
                                channelPath[chanIndex] = ResolvePaths(recipe, channelIndex, -1, ref numSkipped, zRange, false);
                                if (channelPath[chanIndex] != null && channelPath[chanIndex].Length > maxFrameCount)
                                    maxFrameCount = channelPath[chanIndex].Length;
                            }
                        }

                        Image channel = null;
                        // One progress step per entry in channelIndices; entries skipped for a
                        // negative index or for having no paths never advance it.
                        using (IJob progress = controller.StartNestedJob(channelIndices.Length))
                        {
                            for (int chanIndex = 0; chanIndex < channelIndices.Length; chanIndex++)
                            {
                                int channelIndex = channelIndices[chanIndex];
                                if (channelIndex >= 0)
                                {
                                    // Channel.
                                    paths = channelPath[chanIndex];
                                    if (paths != null && paths.Length > 0)
                                    {
                                        numSourceFiles = paths.Length;
                                        applyToAllTFrames = recipe[channelIndex, -1, FovIOParam.ApplyToAllTFrames] != null && (bool)recipe[channelIndex, -1, FovIOParam.ApplyToAllTFrames];
                                        if (applyToAllTFrames)
                                        {
                                            numSourceFiles = 1;
                                            paths = new string[] { channelPath[chanIndex][0] }; // use first image
                                        }

                                        reader = new FsImageReader(paths, "XYZCT", numSourceFiles, 1, 1);

                                        // Channels.Count is zero only for the first channel added,
                                        // so that one is the only load made without the size
                                        // check.
                                        if (movie.Channels.Count > 0) // This channel is not the first, so prevent the bug due to mismatched size.
                                            if (reader.Info.Width != movie.Extent.Width || reader.Info.Height != movie.Extent.Height)
                                                throw new DravoNiaException("Cannot import channels or masks with mismatched dimensions.", true);

                                        channel = new Image(movie, applyToAllTFrames, false, FourCoord.Origin,
                                                                    new FourSpace(reader.Info.Width, reader.Info.Height, applyToAllTFrames ? maxFrameCount : reader.Info.Depth, reader.Info.Span),
                                                                    FourRes.Default, reader.Info.Precision, ImageType.FieldChannel);
                                        channel.Name = (string) recipe[channelIndex, -1, FovIOParam.Name] ?? string.Format("Channel {0}", channelIndex);
                                        channel.Tags["source"] = reader;
                                        channel.Fill(reader, 0, Settings.DelayLoading, controller);
                                        movie.Channels.Add(channel);

                                        // Only the first channel added names the movie. A first
                                        // path with no separator makes GetNameOfParentFolder
                                        // throw, and the name importedFov is used instead.
                                        if (movie.Name.Length == 0)
                                        {
                                            string nameFolder;
                                            try
                                            {
                                                nameFolder = GetNameOfParentFolder(paths[0], "\\", false);
                                            }
                                            catch (Exception)
                                            {
                                                nameFolder = "importedFov";
                                            }
                                            if (nameFolder.Length > 0)
                                                movie.Name = nameFolder;
                                        }

                                        // Masks for channel.
                                        Image mask = null;
                                        // A flagged mask takes its depth from the channel just
                                        // loaded, not from its reader.
                                        int[] maskIndices = recipe.GetMaskIndices(channelIndex);
                                        foreach (int maskIndex in maskIndices)
                                        {
                                            if (maskIndex >= 0)
                                            {
                                                // paths is reused for the mask list; the channel's
                                                // own list stays in channelPath.
                                                paths = ResolvePaths(recipe, channelIndex, maskIndex, ref numSkipped, zRange, false) ?? new string[0];
                                                numSourceFiles = paths.Length;

                                                if (paths.Length > 0)
                                                {
                                                    applyToAllTFrames = recipe[channelIndex, maskIndex, FovIOParam.ApplyToAllTFrames] != null &&
                                                        (bool)recipe[channelIndex, maskIndex, FovIOParam.ApplyToAllTFrames];
                                                    if (applyToAllTFrames)
                                                    {
                                                        numSourceFiles = 1;
                                                        paths = new string[] { paths[0] }; // use first image
                                                    }
                                                }

                                                reader = new FsImageReader(paths, "XYZCT", numSourceFiles, 1, 1);

                                                if (movie.Channels.Count > 0) // This channel is not the first, so prevent the bug due to mismatched size.
                                                    if (reader.Info.Width != movie.Extent.Width || reader.Info.Height != movie.Extent.Height)
                                                        throw new DravoNiaException("Cannot import channels or masks with mismatched dimensions.", true);

                                                mask = new Image(movie, applyToAllTFrames, false, FourCoord.Origin,
                                                                                new FourSpace(reader.Info.Width, reader.Info.Height, applyToAllTFrames ? channel.Depth : reader.Info.Depth, reader.Info.Span),
                                                                                FourRes.Default, reader.Info.Precision, ImageType.FieldChannel);
                                                mask.Name = (string) recipe[channelIndex, maskIndex, FovIOParam.Name] ?? string.Format("Channel {0}", channelIndex);
                                                mask.Tags["source"] = reader;
                                                mask.Fill(reader, 0, Settings.DelayLoading, controller);
                                                ImagingUtility.AddMask(movie, mask, channelIndex);
                                            }
                                        }

                                        // Advance and AbortThrow are called once a channel and all
                                        // its masks are loaded.
                                        progress.Advance();
                                        progress.AbortThrow();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return movie;
        }

        /// Imports specification as movie.
        public static Field ImportAsMovie(FovImportRecipe recipe, bool importAllChannels, IJobController controller)
        {
            // Same structure as ImportAsMovieOverZ with Z and T swapped: files map to frames, the
            // T part of the range tag filters them, and the single-file flag fixes the span
            // instead of the depth.
            Field movie = new Field();
            int numSkipped = 0;

            ZTRange recipeTRange = recipe.Tags["Recipe Apply Range"] as ZTRange;
            Range tRange = recipeTRange == null ? null : recipeTRange.T;

            using (MainForm.Instance.StartCursor(Cursors.WaitCursor))
            {
                using (controller.StartNestedJob(1, "Reading..."))
                {
                    if (importAllChannels)
                    {
                        // Channel 0.
                        int channelIndex = 0;
                        string[] paths = ResolvePaths(recipe, channelIndex, -1, ref numSkipped, tRange, false);
                        // Uses image loading for faster loading of tiff stacks
                        if (paths!=null && paths.Length > 0)
                        {
                            // Here the file count is the later size argument, so N files become N
                            // frames of the planes each file holds.
                            movie = ImageReaderFieldLoader.Load(paths, 1, paths.Length, ObjectManager.Instance, controller, Settings.DelayLoading).Fov;

                            // use folder names which makes more sense for batch tray ftr's
                            string nameFolder = GetNameOfParentFolder(paths[0], "\\", false);
                            if (nameFolder.Length > 0)
                                movie.Name = nameFolder;
                        }
                        else
                        {
                            return movie;
                        }

                        Image channel0 = movie.Channels[0] as Image;
                        Image mask = null;
                        int numSourceFiles = 0;
                        bool applyToAllTFrames = false;
                        FsImageReader reader = null;

                        // Mask for channel0.
                        int[] maskIndices = recipe.GetMaskIndices(channelIndex);
                        foreach (int maskIndex in maskIndices)
                        {
                            if (maskIndex >= 0)
                            {
                                paths = ResolvePaths(recipe, channelIndex, maskIndex, ref numSkipped, tRange, false) ?? new string[0];
                                numSourceFiles = paths.Length;

                                if (paths.Length > 0)
                                {
                                    applyToAllTFrames = recipe[channelIndex, maskIndex, FovIOParam.ApplyToAllTFrames] != null &&
                                        (bool)recipe[channelIndex, maskIndex, FovIOParam.ApplyToAllTFrames];
                                    if (applyToAllTFrames)
                                    {
                                        numSourceFiles = 1;
                                        paths = new string[] { paths[0] }; // use first image
                                    }
                                }

                                // Mask files fill the fourth argument, the T count; with the flag
                                // set only one file is read and the mask's span is copied from
                                // channel0.
                                reader = new FsImageReader(paths, "XYZCT", 1, numSourceFiles, 1);

                                if (movie.Channels.Count > 0) // This channel is not the first, so prevent the bug due to mismatched size.
                                    if (reader.Info.Width != movie.Extent.Width || reader.Info.Height != movie.Extent.Height)
                                      throw new DravoNiaException("Cannot import channels or masks with mismatched dimensions.", true);

                                // The single-file flag goes into the third constructor argument,
                                // the slot ImportAsMovieOverZ leaves false.
                                mask = new Image(movie, false, applyToAllTFrames, FourCoord.Origin, new FourSpace(reader.Info.Width, reader.Info.Height, reader.Info.Depth, applyToAllTFrames ? channel0.Span : reader.Info.Span), FourRes.Default, reader.Info.Precision,
                                                                ImageType.FieldChannel);
                                mask.Name = (string) recipe[channelIndex, maskIndex, FovIOParam.Name] ?? string.Format("Channel {0}", channelIndex);
                                mask.Tags["source"] = reader;
                                mask.Fill(reader, 0, Settings.DelayLoading, controller);
                                ImagingUtility.AddMask(movie, mask, channelIndex);
                            }
                        }
                    }
                    else
                    {
                        // Gather source file name arrays for all channels, and find max timepoints.
                        string[] paths = null;
                        int numSourceFiles = 0;
                        int maxFrameCount = 0;
                        // applyToAllZPlanes holds the recipe's ApplyToAllTFrames value; with it
                        // set a channel reads one file and takes maxFrameCount as its span.
                        bool applyToAllZPlanes = false;
                        FsImageReader reader = null;
                        int[] channelIndices = recipe.GetChannelIndices();
                        string[][] channelPath = new string[channelIndices.Length][];
                        for (int chanIndex = 0; chanIndex < channelIndices.Length; chanIndex++)
                        {
                            int channelIndex = channelIndices[chanIndex];
                            if (channelIndex >= 0)
                            {
                                channelPath[chanIndex] = ResolvePaths(recipe, channelIndex, -1, ref numSkipped, tRange, false);
                                if (channelPath[chanIndex] != null && channelPath[chanIndex].Length > maxFrameCount)
                                    maxFrameCount = channelPath[chanIndex].Length;
                            }
                        }

                        Image channel = null;
                        using (IJob progress = controller.StartNestedJob(channelIndices.Length))
                        {
                            for (int chanIndex = 0; chanIndex < channelIndices.Length; chanIndex++)
                            {
                                int channelIndex = channelIndices[chanIndex];
                                if (channelIndex >= 0)
                                {
                                    // Channel.
                                    paths = channelPath[chanIndex];
                                    if (paths != null && paths.Length > 0)
                                    {
                                        numSourceFiles = paths.Length;
                                        applyToAllZPlanes = recipe[channelIndex, -1, FovIOParam.ApplyToAllTFrames] != null && (bool)recipe[channelIndex, -1, FovIOParam.ApplyToAllTFrames];
                                        if (applyToAllZPlanes)
                                        {
                                            numSourceFiles = 1;
                                            paths = new string[] { channelPath[chanIndex][0] }; // use first image
                                        }

                                        reader = new FsImageReader(paths, "XYZCT", 1, numSourceFiles, 1);

                                        if (movie.Channels.Count > 0) // This channel is not the first, so prevent the bug due to mismatched size.
                                            if (reader.Info.Width != movie.Extent.Width || reader.Info.Height != movie.Extent.Height)
                                                throw new DravoNiaException("Cannot import channels or masks with mismatched dimensions.", true);

                                        channel = new Image(movie, false, applyToAllZPlanes, FourCoord.Origin,
                                                                    new FourSpace(reader.Info.Width, reader.Info.Height, reader.Info.Depth, applyToAllZPlanes ? maxFrameCount : reader.Info.Span),
                                                                    FourRes.Default, reader.Info.Precision, ImageType.FieldChannel);
                                        channel.Name = (string) recipe[channelIndex, -1, FovIOParam.Name] ?? string.Format("Channel {0}", channelIndex);
                                        channel.Tags["source"] = reader;
                                        channel.Fill(reader, 0, Settings.DelayLoading, controller);
                                        movie.Channels.Add(channel);
                                        
                                        // Unlike the Z-stack builder, a per-channel time series is
                                        // named from its folder only when IsUseFolderName is set;
                                        // otherwise the name stays empty and ApplyRecipe gives it
                                        // a numbered one.
                                        if (movie.Name.Length == 0)
                                        {

                                            if (recipe[FovIOParam.IsUseFolderName] != null && (bool)recipe[FovIOParam.IsUseFolderName])
                                            {
                                                string nameFolder;
                                                try
                                                {
                                                    nameFolder = GetNameOfParentFolder(paths[0],"\\", false);
                                                }
                                                catch (Exception)
                                                {
                                                    nameFolder = "importedFov";
                                                }
                                                if (nameFolder.Length > 0)
                                                    movie.Name = nameFolder;

                                            }
                                        }

                                        // Masks for channel.
                                        Image mask = null;
                                        int[] maskIndices = recipe.GetMaskIndices(channelIndex);
                                        foreach (int maskIndex in maskIndices)
                                        {
                                            if (maskIndex >= 0)
                                            {
                                                paths = ResolvePaths(recipe, channelIndex, maskIndex, ref numSkipped, tRange, false) ?? new string[0];
                                                numSourceFiles = paths.Length;
                                                if (paths.Length > 0)
                                                {
                                                    applyToAllZPlanes = recipe[channelIndex, maskIndex, FovIOParam.ApplyToAllTFrames] != null &&
                                                        (bool)recipe[channelIndex, maskIndex, FovIOParam.ApplyToAllTFrames];
                                                    if (applyToAllZPlanes)
                                                    {
                                                        numSourceFiles = 1;
                                                        paths = new string[] { paths[0] }; // use first image
                                                    }
                                                }

                                                reader = new FsImageReader(paths, "XYZCT", 1, numSourceFiles, 1);

                                                if (movie.Channels.Count > 0) // This channel is not the first, so prevent the bug due to mismatched size.
                                                    if (reader.Info.Width != movie.Extent.Width || reader.Info.Height != movie.Extent.Height)
                                                        throw new DravoNiaException("Cannot import channels or masks with mismatched dimensions.", true);

                                                mask = new Image(movie, false, applyToAllZPlanes, FourCoord.Origin,
                                                                                new FourSpace(reader.Info.Width, reader.Info.Height, reader.Info.Depth, applyToAllZPlanes ? channel.Span : reader.Info.Span),
                                                                                FourRes.Default, reader.Info.Precision, ImageType.FieldChannel);
                                                mask.Name = (string) recipe[channelIndex, maskIndex, FovIOParam.Name] ?? string.Format("Channel {0}", channelIndex);
                                                mask.Tags["source"] = reader;
                                                mask.Fill(reader, 0, Settings.DelayLoading, controller);
                                                ImagingUtility.AddMask(movie, mask, channelIndex);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return movie;
        }

        
        /// <summary>
        /// Builds one Field whose channels each span both Z and T from a flat file list per
        /// channel, with the split between Z and T taken from the recipe's DataFor3D pair.
        /// </summary>
        protected static Field ImportAs3DMovie(FovImportRecipe recipe, bool importAllChannels, IJobController controller)
        {
            Field movie = new Field();
            int numSkipped = 0;

            // Only the T part of the range tag is used, and ResolvePaths applies it to the flat
            // per-channel list that holds Z and T files together.
            ZTRange recipeTRange = recipe.Tags["Recipe Apply Range"] as ZTRange;
            Range tRange = recipeTRange == null ? null : recipeTRange.T;

            using (MainForm.Instance.StartCursor(Cursors.WaitCursor))
            {
                using (controller.StartJob(1, "Reading..."))
                {
                        string[] paths = null;
                        // zDimensionEntry and tDimensionEntry are recomputed for each channel, and
                        // the values of the current channel also size its masks.
                        int zDimensionEntry = 1;
                        int tDimensionEntry = 1;
                        bool applyToAllZPlanes = false;
                        FsImageReader reader = null;
                        int[] channelIndices = recipe.GetChannelIndices();
                        int maxFrameCount = 0;
                        string[][] channelPath = new string[channelIndices.Length][];
                        for (int chanIndex = 0; chanIndex < channelIndices.Length; chanIndex++)
                        {
                            int channelIndex = channelIndices[chanIndex];
                            if (channelIndex >= 0)
                            {
                                channelPath[chanIndex] = ResolvePaths(recipe, channelIndex, -1, ref numSkipped, tRange, false);
                                if (channelPath[chanIndex] != null && channelPath[chanIndex].Length > maxFrameCount)
                                    maxFrameCount = channelPath[chanIndex].Length;
                            }
                        }

                        Image channel = null;
                        using (IJob progress = controller.StartNestedJob(channelIndices.Length))
                        {
                            for (int chanIndex = 0; chanIndex < channelIndices.Length; chanIndex++)
                            {
                                int channelIndex = channelIndices[chanIndex];
                                if (channelIndex >= 0)
                                {
                                    // Channel.
                                    paths = channelPath[chanIndex];
                                    if (paths != null && paths.Length > 0)
                                    {
                                        int numSourceFiles = paths.Length;
                                        // DataFor3D is read as an int array; anything else stored
                                        // under that key is treated as absent.
                                        int[] dataTFor3D= recipe[FovIOParam.DataFor3D] as Int32[];
                                        if (dataTFor3D==null)
                                        {
                                            // Without a stored pair every file is taken as a Z
                                            // plane of a single frame.
                                            dataTFor3D = new Int32[2];
                                            dataTFor3D[0] = 0; // i.e. z dimension first
                                            dataTFor3D[1] = 1; // default size of the second dimension
                                        }
                                        // parse the directory structure for sample images
                                        int indexValueAtFirstDirReportedByDialog = dataTFor3D[0];
                                        bool zIsAtFirstDirReportedByDialog = (indexValueAtFirstDirReportedByDialog == 0 ? true : false);  // i.e. z dimension first
                                            // Example: 12 files with DataFor3D {0, 3} give T = 3
                                            // and Z = 12 / 3 = 4; with {1, 5}, Z = 5 and T = 12 /
                                            // 5 = 2 by integer division. A second entry of 0
                                            // throws DivideByZeroException.
                                            if (zIsAtFirstDirReportedByDialog)
                                            {
                                                tDimensionEntry = dataTFor3D[1];
                                                zDimensionEntry = numSourceFiles / tDimensionEntry;
                                            }
                                            else
                                            {
                                                zDimensionEntry = dataTFor3D[1];
                                                tDimensionEntry = numSourceFiles / zDimensionEntry;
                                            }

                                        // A product that differs from the file count, as in the
                                        // {1, 5} case (10 against 12), only logs a warning; the
                                        // reader is still built with the computed sizes.
                                        if (zDimensionEntry*tDimensionEntry!=numSourceFiles)
                                            Msg.Warning("Specified files list does not match Z & T dimensions.");
                                        // The Z count comes before the T count, matching the XYZCT
                                        // order given to the reader.
                                        reader = new FsImageReader(paths, "XYZCT", zDimensionEntry, tDimensionEntry, 1);

                                        if (movie.Channels.Count > 0) // This channel is not the first, so prevent the bug due to mismatched size.
                                            if (reader.Info.Width != movie.Extent.Width || reader.Info.Height != movie.Extent.Height)
                                                throw new DravoNiaException("Cannot import channels or masks with mismatched dimensions.", true);

                                        channel = new Image(movie, false, false, FourCoord.Origin,
                                                                    new FourSpace(reader.Info.Width, reader.Info.Height, reader.Info.Depth, reader.Info.Span),
                                                                    FourRes.Default, reader.Info.Precision, ImageType.FieldChannel);
                                        channel.Name = (string) recipe[channelIndex, -1, FovIOParam.Name] ?? string.Format("Channel {0}", channelIndex);
                                        channel.Tags["source"] = reader;
                                        channel.Fill(reader, 0, Settings.DelayLoading, controller);
                                        movie.Channels.Add(channel);
                                        
                                        // The first channel loaded names the movie after the
                                        // folder holding its first file.
                                        if (movie.Name.Length == 0)
                                        {                                     

                                            string nameFolder;
                                            nameFolder = GetNameOfParentFolder(paths[0], "\\", false);
                                            if (nameFolder.Length > 0)
                                                movie.Name = nameFolder;

                                        }
                                        
                                        // Masks for channel.
                                        Image mask = null;
                                        int[] maskIndices = recipe.GetMaskIndices(channelIndex);
                                        foreach (int maskIndex in maskIndices)
                                        {
                                            if (maskIndex >= 0)
                                            {
                                                // Masks go through the same T range filter as the
                                                // channel and reuse its Z and T sizes; files beyond
                                                // Z × T are still handed to the reader.
                                                paths = ResolvePaths(recipe, channelIndex, maskIndex, ref numSkipped, tRange, false) ?? new string[0];
                                                int numMaskSourceFiles = paths.Length;

                                                // A mask with fewer files than Z × T is reported and
                                                // skipped, while the channel stays loaded.
                                                if (numMaskSourceFiles < (zDimensionEntry * tDimensionEntry))
                                                {
                                                    Msg.Error("Specified mask images is fewer than Z/T dimensions.");
                                                    continue;
                                                }

                                                reader = new FsImageReader(paths, "XYZCT", zDimensionEntry, tDimensionEntry, 1);

                                                if (movie.Channels.Count > 0) // This channel is not the first, so prevent the bug due to mismatched size.
                                                    if (reader.Info.Width != movie.Extent.Width || reader.Info.Height != movie.Extent.Height)
                                                        throw new DravoNiaException("Cannot import channels or masks with mismatched dimensions.", true);

                                                mask = new Image(movie, false, applyToAllZPlanes, FourCoord.Origin,
                                                                                new FourSpace(reader.Info.Width, reader.Info.Height, reader.Info.Depth, reader.Info.Span),
                                                                                FourRes.Default, reader.Info.Precision, ImageType.FieldChannel);
                                                mask.Name = (string) recipe[channelIndex, maskIndex, FovIOParam.Name] ?? string.Format("Channel {0}", channelIndex);
                                                mask.Tags["source"] = reader;
                                                mask.Fill(reader, 0, Settings.DelayLoading, controller);
                                                ImagingUtility.AddMask(movie, mask, channelIndex);
                                            }
                                        }

                                        // Progress advances once per loaded channel, after its
                                        // masks.
                                        progress.Advance();
                                        progress.AbortThrow();
                                    }
                                }
                            }
                        }
                }
            }

            return movie;
        }

        /// Exports a combined image.
        protected static string exportCombinedImage(FovExportRecipe recipe, Field field, int channelIndex, int maskIndex, int zIndex, int tIndex)
        {
            // Channels 0, 1 and 2 are combined as red, green and blue; with fewer than three
            // channels nothing is written and an empty string is returned, which ApplyRecipe
            // treats as success.
            if (field.Channels.Count < 3)
                return string.Empty;

            // This method reads its range from the "recipeTRange" tag, while exportImage reads
            // "Recipe Apply Range".
            ZTRange recipeTRange = recipe.Tags["recipeTRange"] as ZTRange;
            int tRangeStart = 0;
            // Frames run from 0 to BaseSpan - 1 by default; a finite range narrows them, so
            // BaseSpan 10 with range 2..20 step 4 gives end 9 and frames 2 and 6.
            int tRangeEnd = field.BaseSpan - 1;
            int tRangeStep = 1;

            if (recipeTRange != null)
                if (!recipeTRange.T.IsInfinite)
                {
                    tRangeStart = Math.Max(tRangeStart, recipeTRange.T.Min);
                    tRangeEnd = Math.Min(tRangeEnd, recipeTRange.T.Max);
                    tRangeStep = recipeTRange.T.Interval;
                }

            // Each item in this array is a string indicating the path to save an image file.
            ArrayList paths = recipe[channelIndex, maskIndex, FovIOParam.UserSpecifiedPaths] as ArrayList;
            // Only the first stored path is used; it supplies the folder, base name and extension
            // for every frame file.
            if (paths == null || paths.Count == 0)
                return string.Empty;

            string pathOfImageToSave = paths[0].ToString();
            // With QuellUppercaseExtensions on, the path goes through
            // FileUtil.QuellUppercaseExtension before the format lookup.
            pathOfImageToSave = Settings.QuellUppercaseExtensions ? FileUtil.QuellUppercaseExtension(pathOfImageToSave) : pathOfImageToSave;

            // An extension with no known format returns null, which makes ApplyRecipe stop and
            // return false.
            ImageFileFormat format = ImageFormatUtil.FormatOfExtension(FileUtil.GetLastExtension(pathOfImageToSave));
            if (format == ImageFileFormat.Unknown)
            {
                Msg.Error("Uknown file format: {0}", pathOfImageToSave);
                return null;
            }

            Bitmap bitmap = null;
            string dir = FileUtil.GetParentDirectory(pathOfImageToSave);
            string basename = FileUtil.GetBaseName(pathOfImageToSave);
            string ext = FileUtil.GetLastExtension(pathOfImageToSave);
            Image rImage = field.Channels[0] as Image;
            Image gImage = field.Channels[1] as Image;
            Image bImage = field.Channels[2] as Image;
            Histo hist = null;
            // First pass: every selected frame's three planes at zIndex feed one histogram, so one
            // contrast range is shared by all frames. At least one frame must fall in the range,
            // because hist is only created inside this loop.
            for (tIndex = tRangeStart; tIndex <= tRangeEnd; tIndex += tRangeStep)
            {
                byte[] rPixels = rImage.GetPixels(zIndex, tIndex, true);
                byte[] gPixels = gImage.GetPixels(zIndex, tIndex, true);
                byte[] bPixels = bImage.GetPixels(zIndex, tIndex, true);
                double[] rgbVals = ImageUtil.GetRGBValues(rPixels, gPixels, bPixels);

                if (hist == null)
                    hist = new Histo(16777215, rgbVals);
                else
                    hist.AddData(rgbVals);
            }
            int min = hist.GetPercentileBin(0.15, true);
            // max is the bin at the 0.75 percentile of the combined histogram.
            int max = hist.GetPercentileBin(0.75, true);
            // min ends as the lowest bin from 1 upward with a nonzero count, or NumBins when no
            // such bin has a count.
            min = 1;
            for (; min < hist.NumBins; min++)
                if (hist.Count(min) > 0)
                    break;
            // One byte values packed in 4byte unsigned integers.
            for (tIndex = tRangeStart; tIndex <= tRangeEnd; tIndex += tRangeStep)
            {
                byte[] pixelA = rImage.GetPixels(zIndex, tIndex, true);
                byte[] pixelB = gImage.GetPixels(zIndex, tIndex, true);
                byte[] pixelC = bImage.GetPixels(zIndex, tIndex, true);
                // The same min and max are used for every frame; each frame's planes are read a
                // second time for the conversion.
                int[] rgbRange = new int[] { min, 1, max, 255 };
                byte[] pixelsTo8Bit = ImageUtil.Convert24BitTo8Bit(pixelA, pixelB, pixelC, rgbRange);
                bitmap = ImageUtil.MakeBitmap(rImage.Width, rImage.Height, pixelsTo8Bit);
                // Frame files are named base_frameNNN.ext with a three-digit frame number, so
                // cells.png at frame 7 writes cells_frame007.png in the same folder; the stored
                // path itself is not written.
                string fileName = string.Format("{0}_frame{1:000}.{2}", basename, tIndex, ext);

                // Bitmaps are saved uncompressed in the format picked from the extension.
                ImagingUtility.Save(bitmap, Path.Combine(dir, fileName), format, CompressionType.None);
            }

            // Returns last image path.
            return pathOfImageToSave;
        }
        /// <summary>Exports an image.</summary>
        /// <param name="recipe">Export recipe.</param>
        /// <param name="field">Field.</param>
        /// <param name="channelIndex">Channel index.</param>
        /// <param name="maskIndex">Mask index.</param>
        /// <param name="zIndex">Z index of the exported plane.</param>
        /// <param name="tIndex">Not used; the frames are taken from the recipe range.</param>
        /// <returns>Last path exported.</returns>
        protected static string exportImage(FovExportRecipe recipe, Field field, int channelIndex, int maskIndex, int zIndex, int tIndex)
        {
            // Both indices negative selects the three-channel combined export instead of a single
            // image.
            if (channelIndex < 0 && maskIndex < 0)
                return exportCombinedImage(recipe, field, channelIndex, maskIndex, zIndex, tIndex);

            // A negative mask index means the channel itself; a missing channel or mask yields an
            // empty string and no files.
            Image source = maskIndex < 0 ? ImagingUtility.GetChannel(field, channelIndex) : ImagingUtility.GetMask(field, channelIndex, maskIndex);
            if (source == null)
                return string.Empty;

            // Frame selection clamps the same way as exportCombinedImage but reads the "Recipe
            // Apply Range" tag; BaseSpan 20 with range 5..30 step 2 writes frames 5, 7, ..., 19.
            ZTRange recipeTRange = recipe.Tags["Recipe Apply Range"] as ZTRange;
            int tRangeStart = 0;
            int tRangeEnd = field.BaseSpan - 1;
            int tRangeStep = 1;

            if (recipeTRange != null)
                if (!recipeTRange.T.IsInfinite)
                {
                    tRangeStart = Math.Max(tRangeStart, recipeTRange.T.Min);
                    tRangeEnd = Math.Min(tRangeEnd, recipeTRange.T.Max);
                    tRangeStep = recipeTRange.T.Interval;
                }

            // Each item in this array is a string indicating the path to save an image file.
            ArrayList paths = recipe[channelIndex, maskIndex, FovIOParam.UserSpecifiedPaths] as ArrayList;
            if (paths == null || paths.Count == 0)
                return string.Empty;

            string pathOfImageToSave = paths[0].ToString();
            pathOfImageToSave = Settings.QuellUppercaseExtensions ? FileUtil.QuellUppercaseExtension(pathOfImageToSave) : pathOfImageToSave;

            ImageFileFormat format = ImageFormatUtil.FormatOfExtension(FileUtil.GetLastExtension(pathOfImageToSave));
            if (format == ImageFileFormat.Unknown)
            {
                // Returning null here is what makes ApplyRecipe abort the export.
                Msg.Error("Unknown file format: {0}", pathOfImageToSave);
                return null;
            }

            string dir = FileUtil.GetParentDirectory(pathOfImageToSave);
            string basename = FileUtil.GetBaseName(pathOfImageToSave);
            string ext = FileUtil.GetLastExtension(pathOfImageToSave);
            // tIndex is overwritten by the loop, so the caller's value has no effect on which
            // frames are written.
            for (tIndex = tRangeStart; tIndex <= tRangeEnd; tIndex += tRangeStep)
            {
                string fileName = string.Format("{0}_frame{1:000}.{2}", basename, tIndex, ext);
                // Each frame writes only the plane at zIndex, as a one-element array of bytes
                // sized source.Width by source.Height; other planes are not exported.
                ImagingUtility.Save(new byte[][] { source.GetPixels(zIndex, tIndex, true) }, source.Width, source.Height, Path.Combine(dir, fileName), format);
            }

            // Returns last image path.
            return pathOfImageToSave;
        }

        /// <summary>
        /// Finds the folder that relative recipe paths are resolved against: first the folder of
        /// the file named by the recipe's Uri tag, then the stored RootPath, then, if prompt is
        /// set, a folder the user picks. Returns false only when the user cancels or picks nothing;
        /// otherwise true, with rootPath possibly null or naming a folder that does not exist when
        /// prompt is false, and a trailing separator added when it is not null.
        /// </summary>
        protected static bool getRootPath(FovIORecipe recipe, int channelIndex, int maskIndex, bool prompt, out string rootPath)
        {
            rootPath = null;

            // Try to glean from tags.
            if (recipe.Tags["Uri"] != null)
            {
                var fullPath = recipe.Tags["Uri"].ToString();
                var path = FileUtil.UrlToPath(fullPath);
                // The Uri tag counts only when it names an existing file; its parent folder is
                // then used and the stored RootPath is not consulted.
                if (File.Exists(path))
                    rootPath = FileUtil.GetParentDirectory(path);
            }

            if (rootPath == null)
            {
                rootPath = recipe[FovIOParam.RootPath] as string;
                // A stored path that is empty or no longer exists is handled like a missing one.
                if (rootPath == null || rootPath == string.Empty || !Directory.Exists(rootPath))
                {
                    if (prompt)
                    {
                        string msg = "Root path for is not specified or does not exist.\nPlease specify a new root path.";
                        // The user can cancel at the message box or in the folder dialog; either
                        // one returns false, which ResolvePaths passes on as null.
                        DialogResult result = System.Windows.Forms.MessageBox.Show(msg, "Path not found", MessageBoxButtons.OKCancel);
                        if (result == DialogResult.Cancel)
                            return false;

                        string newRootPath = MainForm.AskForFolder("Select the root folder.", true);
                        if (newRootPath == null || newRootPath == string.Empty)
                            return false;

                        rootPath = newRootPath;
                    }
                }
            }
            if (rootPath != null)
            {
                // A separator is appended when missing, so C:\data becomes C:\data\.
                if (!rootPath.EndsWith("" + Path.DirectorySeparatorChar))
                    rootPath += Path.DirectorySeparatorChar;
            }
            return true;
        }
                
        /// <summary>
        /// Turns the recipe's stored paths for one channel or mask into a list of image files: it
        /// resolves relative or absolute paths, expands folders and list files, applies frameRange
        /// to the expanded list, drops non-image files and can reverse the order. Returns an empty
        /// array when nothing is stored and null when the root-path prompt is cancelled. CSV files
        /// survive only when allowCsv is true.
        /// </summary>
        public static string[] ResolvePaths(FovIORecipe recipe, int channelIndex, int maskIndex, ref int numSkipped, Range frameRange, bool allowCsv)
        {
            // numSkipped is reset on entry and then counts only the entries dropped by the
            // extension filter, so a counter shared across calls reflects the last call alone.
            numSkipped = 0;
            ArrayList pathList = recipe[channelIndex, maskIndex, FovIOParam.UserSpecifiedPaths] as ArrayList;
            if (pathList == null || pathList.Count == 0)
                return new string[0];

            var paths = new List<string>();
            // IsRelativePath, like ReverseOrder below, counts as false when absent from the
            // recipe.
            bool isRelativePath = (bool)(recipe[FovIOParam.IsRelativePath] ?? false);

            if (isRelativePath)
            {
                string rootPath = string.Empty;
                if (!getRootPath(recipe, channelIndex, maskIndex, true, out rootPath))
                    return null;

                // Resolve paths.
                foreach (PathEx pathItem in pathList)
                {
                    if (pathItem != null)
                    {
                        // Each stored item carries both a relative and an absolute path; the
                        // relative one is tried first against the current root.
                        string pathCandidate = FileUtil.GetAbsolutePath(rootPath, pathItem.RelativePath);
                        if (!File.Exists(pathCandidate) && !Directory.Exists(pathCandidate))
                        {
                            // Look for the path under the current root, and update the relative path when found.
                            foreach (var testPath in FileUtil.GetPathComponents(pathItem.AbsolutePath, true, true))
                            {
                                // When the stored relative path no longer exists, the components
                                // taken from the absolute path are tried under the root, and the
                                // first hit is written back into the recipe's item so later calls
                                // find it directly.
                                pathCandidate = FileUtil.GetAbsolutePath(rootPath, testPath);
                                if (File.Exists(pathCandidate) || Directory.Exists(pathCandidate))
                                {
                                    pathItem.RelativePath = testPath;
                                    break;
                                }
                            }

                            // If no component matched, the unchanged relative path is used and the
                            // non-existent path still goes into the list.
                            pathCandidate = FileUtil.GetAbsolutePath(rootPath, pathItem.RelativePath);
                        }

                        paths.Add(pathCandidate);
                    }
                }
            }
            else
            {
                // Use absolute paths.
                foreach (PathEx pathItem in pathList)
                    if (pathItem != null)
                        paths.Add(pathItem.AbsolutePath);
            }

            var innerPaths = new List<string>();

            // Handle directories.
            foreach (string pathItem in paths)
            {
                // A folder contributes its top-level files; a path ending in lst, list, txt or
                // text is read as a list of paths; anything else is taken as one file. Entries
                // read from a list are not expanded again, so a folder named in a list reaches the
                // extension filter as a plain path.
                if (Directory.Exists(pathItem))
                    innerPaths.AddRange(Directory.GetFiles(pathItem));
                else
                {
                    string last = FileUtil.GetLastExtensionLower(pathItem); 
                    if (last == "lst" || last == "list" || last == "txt" || last == "text")
                        innerPaths.AddRange(FileUtil.ReadList(pathItem));
                    else
                        innerPaths.Add(pathItem);
                }
            }

            var outerPaths = innerPaths;

            // frameRange indexes the expanded list before non-image files are removed, so
            // positions count every entry. Example: 10 entries and range 2..8 step 3 keep entries
            // 2, 5 and 8.
            if (frameRange != null)
                if (!frameRange.IsEmpty)
                {
                    // Clamp is given the last valid index so that Min and Max stay inside the
                    // list.
                    frameRange = frameRange.Clamp(innerPaths.Count - 1);
                    outerPaths = new List<string>();
                    for (int i = frameRange.Min; i <= frameRange.Max; i += frameRange.Interval)
                        outerPaths.Add(innerPaths[i]);
                }

            // Skip non-image files.
            var outputPaths = new List<string>();
            foreach (string outerPath in outerPaths)
            {
                // Unknown extensions count toward numSkipped; CSV passes only when allowCsv is
                // true, which within this class only the all-channels FOV import passes.
                if (!ImageFormatUtil.IsKnownExtension(outerPath))
                    if (FileUtil.GetLastExtension(outerPath).ToLower() != "csv" || !allowCsv)
                    {
                        numSkipped++;
                        continue;
                    }
                outputPaths.Add(outerPath);
            }

            // Reverse?
            bool reverseOrder = (bool) (recipe[FovIOParam.ReverseOrder] ?? false);
            // Reversal comes last, after range selection and filtering, so the range picks from
            // the original order and only the result is reversed.
            if (reverseOrder)
                outputPaths.Reverse();

            return outputPaths.ToArray();
        }

        /// <summary>
        /// Shared logger for all static methods here, used for user-facing errors and warnings and
        /// for the memory-use lines printed during import.
        /// </summary>
        protected static LogMessenger Msg = new LogMessenger("FovImporterExporter");
    }
}
