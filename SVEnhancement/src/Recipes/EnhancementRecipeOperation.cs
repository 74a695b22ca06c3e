/*
 * Runs an enhancement recipe over one or more fields. A recipe is an ordered list of operator
 * steps and channel/mask edit events, and each operator is walked across the field's Z and T
 * indices. An instance wraps a recipe as an operator node: its constructor exposes seven fixed
 * input pins plus one output pin per Field-typed output of the recipe's steps. Invoke unpacks
 * those inputs and hands them to the static Apply, which fills one result slot per output pin.
 * ApplyEnhancement is a second driver for a single field that takes a RecipeVariableStore and
 * copies no steps into a frame. Both drivers share the private helpers for alias-cache release,
 * image depth checks, user variables, display settings and channel/mask edits, and both set
 * ObjectManager.SuppressEvents for the run and restore its earlier value in a finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Utility.WPF;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.Views.Imaging;
using DevComponents.DotNetBar;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Recipe;
using DravoNia.Utility;
using DravoNia.Utility.Values;
using ValbeVio.Presentation.ViewModels;
using ValbeVio.SVEnhancement.ExternalFunctions.Operators;
using ValbeVio.SVEnhancement.Controls;

namespace ValbeVio.SVEnhancement.Recipes
{
    /// <summary>
    /// Output pins reflect the recipe's steps as they are when the constructor runs; Invoke then
    /// always applies the Recipe field with these pins.
    /// </summary>
    public class EnhancementRecipeOperation : OperatorBase
    {
        /// <summary>
        /// Recipe applied by Invoke. Its Tags supply the two ranges Invoke reads, and Apply may
        /// write a wrapped value back into its SingleFrameOffset.
        /// </summary>
        public EnhancementRecipe Recipe;

        public EnhancementRecipeOperation(EnhancementRecipe recipe)
        {
            id = Guid.Empty;

            // One counter numbers both input and output pins, so the seven inputs take ordinals 0
            // to 6 and the first linked output takes 7.
            int ordinal = 0;
            // These pin names are the exact keys Invoke reads back from the operands dictionary,
            // so renaming one here needs the same change there.
            AddInput("ActiveFrame", typeof(RecognitionFrame), ordinal++);
            AddInput("Inputs", typeof (Field[]), ordinal++);
            AddInput("jobController", typeof (IJobController), ordinal++);
            AddInput("copyOverOperations", typeof(bool), ordinal++);
            AddInput("variableTable", typeof(Hashtable), ordinal++);
            AddInput("CancelEventArgs", typeof(CancelEventArgs), ordinal++);
            AddInput("inEditMode", typeof(bool), ordinal++); 

            this.Recipe = recipe;
            // Null entries in OpsSequence are skipped here, and non-FendevoOp entries carry no op, so
            // only operator steps add output pins.
            for (int k = 0; k < recipe.OpsSequence.Count; k++)
            {
                if (recipe.OpsSequence[k] == null) continue;
                FendevoOp fendevoOp = recipe.OpsSequence[k];
                if (fendevoOp != null && fendevoOp.op != null)
                {
                    for (int i=0;i< fendevoOp.op.Outputs.Count;i++)
                    {
                        OperatorPin pin = (OperatorPin)fendevoOp.op.Outputs[i];
                        if (!pin.IsInput)
                        {
                            // Accepts a pin typed Field or an array of Field. GetElementType
                            // returns null for a non-array type, so a pin typed, say, Image fails
                            // both tests and gets no outer pin.
                            if(pin.Type == typeof(Field) || pin.Type.GetElementType() == typeof(Field))
                            { 
                                OperatorPin p = AddOutput(pin.Name, pin.Type, ordinal++);
                                // Link records which inner pin feeds this outer pin. Apply
                                // compares operandsInfo keys with Link to decide which slot of its
                                // result array a produced Field goes into.
                                p.Link = pin;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The single-argument overload forwards to the two-argument one with a null model manager.
        /// </summary>
        public override void Invoke(IDictionary operands)
        {
            Invoke(operands, null);
        }

        public override void Invoke(IDictionary operands, IModelManager manager)
        {
            // A null or empty operand dictionary is rejected before any key lookup.
            if (operands == null ||
                operands.Count == 0)
            {
                throw new Exception("Missing inputs.");
            }

            // Frame, inputs, variable table and cancel args are read with as and may be null. The
            // job controller and the two bool flags use direct casts instead, so those entries
            // must hold values of exactly those types.
            RecognitionFrame frame = operands["ActiveFrame"] as RecognitionFrame;
            Field[] inputs = operands["Inputs"] as Field[];
            IJobController jobController = (IJobController) operands["jobController"];
            bool copyOverOperations = (bool) operands["copyOverOperations"];
            Hashtable variableTable = operands["variableTable"] as Hashtable;
            CancelEventArgs cea = operands["CancelEventArgs"] as CancelEventArgs;
            bool inEditMode = (bool)operands["inEditMode"];
            // Both ranges come from recipe tags. A missing tag, or one of another type, gives
            // null: Apply then does not clip the field range, and operand resolution falls back to
            // each field's own clipped range.
            ZTRange recipeApplyRange = Recipe.Tags["Recipe Apply Range"] as ZTRange;
            ZTRange userSpecifiedRange = Recipe.Tags["User-specified Range"] as ZTRange;

            // The outputs list is cast to OperatorPin so Apply can match each result slot by the
            // pin's Link.
            Field[] results = Apply(frame, Recipe, inputs, outputs.Cast<OperatorPin>().ToArray(), jobController, copyOverOperations, variableTable, cea, inEditMode, recipeApplyRange, userSpecifiedRange);

            // Results pair with output pins by position. With 3 pins and 3 results each pin gets
            // its Field, and a slot Apply never filled is added as null.
            for (int i = 0; i < Math.Min(results.Length, outputs.Count); ++i)
            {
                operands.Add(outputs[i], results[i]);
            }
        }

        /// <summary>
        /// A shared log channel for all the static helpers here; warnings, info, timings and
        /// variable debug lines all go through it.
        /// </summary>
        internal static LogMessenger Msg = new LogMessenger("EnhancementRecipeOperation");

        /// <summary>
        /// Applies the whole recipe to each input field in turn: the field's range is clipped to
        /// applyRange, then every sequence entry is applied in order, and operators run once per
        /// Z/T point. It returns one Field per output pin, holding the last Field the linked inner
        /// pin produced, or null. It also drives the main form's status bar and the given frame,
        /// copying applied steps into the frame for the first processed field when
        /// copyOverOperations is set.
        /// </summary>
        [Obsolete("Replacing with new apply, that's not horribly tied to the GUI.  Use ApplyEnhancement instead, unless you need the UI changes.")]
        public static Field[] Apply(RecognitionFrame frame, EnhancementRecipe recipe, Field[] inputs, OperatorPin[] outputs, IJobController jobController, bool copyOverOperations, Hashtable variableTable, CancelEventArgs cea, bool inEditMode, ZTRange applyRange, ZTRange userSpecifiedRange)
        {
            // Allocated before the recipe checks, so the empty-sequence return below still hands
            // back an array sized to outputs with every slot null.
            Field[] fields = new Field[outputs.Length];

            // Used only as the threshold for the conditional Cleanup calls. Above it, aliases are
            // released after each point and each entry, instead of waiting for a ClearCache step
            // or the end of the field.
            const long MaxMemCharge = 2000000000; //2 GB
            if (recipe == null)
            {
                throw new InvalidOperationException("Missing recipe");
            }

            if (recipe.OpsSequence == null || recipe.OpsSequence.Count == 0)
            {
                return fields;
            }

            // A fresh table lets output and user variables be stored when the caller gave none; it
            // is dropped when Apply returns.
            if (variableTable == null)
            {
                variableTable = new Hashtable();
            }

            // inputs must not be null. An empty array is rejected with a user-facing message,
            // while null entries inside it are skipped later.
            if (inputs.Length == 0)
            {
                throw new ApplicationException("Please select the field(s) to be processed.");
            }

            string message = string.Format("Executing {0}...", recipe.Name);
            // The outer job spans the whole run; the nested jobs below report per-entry and
            // per-point progress under it.
            using (jobController.StartJob(message))
            {
                // The previous SuppressEvents value is saved, so the finally block restores it
                // rather than forcing it to false.
                bool suppress = ObjectManager.Instance.SuppressEvents;
                ObjectManager.Instance.SuppressEvents = true;
                try
                {               
                    MainForm.Instance.SetStatusPanelText(MainForm.Instance.LeftStatusPanel, string.Format("Processing enhancement recipe {0} ...", recipe.Name));
                    // Copies the recipe's offset into the frame's config panel, when that panel is
                    // an EnhancementOpsPanel, before any field is processed.
                    if (frame != null)
                    {
                        var panel = frame.ConfigTabControl as EnhancementOpsPanel;
                        if (panel != null)
                        {
                            panel.SingleFrameOffset = recipe.SingleFrameOffset;
                        }
                    }
                    // isFirstTime limits copying entries into the frame to the first field that is
                    // actually processed. Fields skipped as null or with an empty range leave it
                    // true.
                    bool isFirstTime = true;
                    // One operand table is reused for every field, entry and Z/T point.
                    // ResolveOpOperands refills it each time, and entries left by earlier steps
                    // stay in it.
                    Hashtable operandsInfo = new Hashtable();
                    // Each field runs the whole sequence on its own. A Field produced for a later
                    // input overwrites the result slot an earlier input filled.
                    foreach (Field field in inputs)
                    {
                        if (field == null)
                            continue;

                        // For example, a field with Z 0..9 and T 0..19 and an applyRange of T 5..7
                        // is left with Z 0..9, T 5..7. An applyRange that does not overlap gives
                        // an empty range, and the field is skipped.
                        ZTRange range = ZTRange.GetRange(field);
                        if (applyRange != null)
                        {
                            range = range.GetIntersection(applyRange);
                        }
                        if (range.IsEmpty)
                            continue;

                        bool isFixedZ = false, isFixedT = false;

                        if (recipe.SingleFrameOffset != null)
                        {
                            // A negative offset is shifted by the field's span before the modulo:
                            // with BaseSpan 10, an offset of -1 becomes 9, and 9 % 10 stays 9. The
                            // result is assigned into the recipe's own offset object, so it
                            // persists after this field.
                            if (recipe.SingleFrameOffset.Value < 0)
                            {
                                recipe.SingleFrameOffset.Value += field.BaseSpan;
                                recipe.SingleFrameOffset.Value %= field.BaseSpan;
                            }
                            // The range is rebuilt with Z from Range.FirstIndex and T as a single
                            // point, at the index the offset maps to within the current T bounds.
                            // Both fixed flags are set, so images created by channel/mask events
                            // and by setOutputToFixedFrame are marked fixed.
                            range = new ZTRange(Range.FirstIndex, Range.GetPointRange((int)recipe.SingleFrameOffset.Map(range.T.Min, range.T.Max, 0)));
                            isFixedT = isFixedZ = true;
                        }

                        // aliasImages collects the alias images the steps read, so their cached
                        // data can be released after the outputs built from them exist.
                        // channelMasksChanged decides whether the field is pushed to ObjectManager
                        // after the last entry.
                        List<Image> aliasImages = new List<Image>();
                        bool channelMasksChanged = false;
                        // Progress is one unit per sequence entry, advanced at the bottom of the
                        // entry loop. An entry left with continue, such as an operator step with
                        // no operator, advances nothing.
                        using (IJob processingJob = jobController.StartNestedJob(recipe.OpsSequence.Count))
                        {
                            foreach (object operation in recipe.OpsSequence)
                            {
                                // The start tick for the per-entry timing line logged after the
                                // entry completes.
                                int t0 = Environment.TickCount;
                                if (operation is FendevoOp)
                                {
                                    FendevoOp fendevoOp = (FendevoOp) operation;
                                    // A step without an operator is skipped with a warning; no
                                    // cleanup, timing or progress step runs for it.
                                    if (fendevoOp.op == null)
                                    {
                                        Msg.Warning("Enhancement operation " + operation.ToString() + " is not defined completely (operator is null)");
                                        continue;
                                    }

                                    // An operator flagged ClearCache releases every collected
                                    // alias before it runs, whatever the cache size.
                                    if (fendevoOp.op.ClearCache)
                                    {
                                        Cleanup(aliasImages);
                                    }

                                    // A null IterateDims means iterate both dimensions. Otherwise
                                    // the letter test ignores case, so "t" iterates T only and
                                    // runs Z just at range.Z.Min, and an empty string iterates
                                    // neither.
                                    bool iterateZ = (fendevoOp.op.IterateDims == null || fendevoOp.op.IterateDims.ToUpper().Contains("Z"));
                                    bool iterateT = (fendevoOp.op.IterateDims == null || fendevoOp.op.IterateDims.ToUpper().Contains("T"));

                                    // range.Count sizes the nested progress job for this operator.
                                    int jobTotal = range.Count;
                                    using (IJob iterOpJob = jobController.StartNestedJob(jobTotal))
                                    {
                                        // Z is the outer loop and T the inner one, each stepping
                                        // by its own interval. For example, Z 0..4 with interval 2
                                        // and T 0..1 with interval 1 visits (0,0), (0,1), (2,0),
                                        // (2,1), (4,0), (4,1).
                                        for (int z = range.Z.Min; z <= range.Z.Max; z += range.Z.Interval)
                                        {
                                            for (int t = range.T.Min; t <= range.T.Max; t += range.T.Interval)
                                            {
                                                // variableTable is prepared for (t, z) from the
                                                // recipe's transient store. ResolveOpOperands, which
                                                // receives the same table, then fills operandsInfo
                                                // for this point.
                                                SVEnhancement.setupVariableHashtableForZT(variableTable, recipe.TransientVariableStore, t , z);
                                                // When no user-specified range was tagged,
                                                // resolution is bounded by the clipped field range.
                                                // A failed resolution logs, counts the point as done
                                                // and moves to the next T without invoking the
                                                // operator.
                                                if (!SVEnhancement.ResolveOpOperands(field, null, fendevoOp, operandsInfo, z, t, userSpecifiedRange ?? range, variableTable))
                                                {
                                                    Msg.Info(string.Format("Failed to resolve operands for {0} operation on field {1}.", fendevoOp.op.Name, field.Name));
                                                    iterOpJob.Advance();
                                                    continue;
                                                }
                                                else
                                                {
                                                    //Make sure depths match for non-external functions
                                                    if (!(fendevoOp.op is UserFunctionOperator) && !validateImageDepths(fendevoOp, operandsInfo, z, t))
                                                    {
                                                        // Outside edit mode a depth mismatch is only logged,
                                                        // and the operator still runs. In edit mode the
                                                        // EnhancementUIException is thrown here, outside the
                                                        // try below, so it reaches the caller without being
                                                        // wrapped. User function operators skip the check.
                                                        if (!inEditMode)
                                                        {
                                                            string validationMsg = string.Format("A mismatched image depth operation was attempted. {0} operation on field {1}.", fendevoOp.op.Name, field.Name);
                                                            Msg.Info(validationMsg);
                                                        }
                                                        else
                                                        {
                                                            string validationMsg = string.Format("Failed to execute {0} operation on field {1}.\nAn operation on mismatched image depths was attempted.", fendevoOp.op.Name, field.Name);
                                                            throw new EnhancementUIException(validationMsg);
                                                        }
                                                    }
                                                }

                                                // This runs once per operator, at the first T of the
                                                // last Z. It marks the operator's output images
                                                // fixed before the operator is invoked; with a
                                                // single-frame offset, T has only this one point.
                                                if (t == range.T.Min && z == range.Z.Max)
                                                {
                                                    if (isFixedZ || isFixedT)
                                                    {
                                                        setOutputToFixedFrame(fendevoOp, field, isFixedZ, isFixedT);
                                                    }
                                                }
                                                try
                                                {
                                                    // Property-change handling in the display controller
                                                    // is paused while the op runs. Restoring it is in a
                                                    // finally block, so the flag is restored even if
                                                    // Invoke throws.
                                                    var OnTheFlyLoader = ChannelMaskDisplayController.IgnorePropertyChanges;
                                                    ChannelMaskDisplayController.IgnorePropertyChanges = true;
                                                    try
                                                    {
                                                        fendevoOp.op.Invoke(operandsInfo);
                                                    }
                                                    finally
                                                    {
                                                        ChannelMaskDisplayController.IgnorePropertyChanges = OnTheFlyLoader;
                                                    }
                                                    // Only groups other than Variables and
                                                    // DisplaySettings publish output variables and map
                                                    // produced Fields to result slots; the two named
                                                    // groups do neither.
                                                    if (fendevoOp.op.Group == "Variables")
                                                    {
                                                        performUserVariableOp(recipe, fendevoOp, operandsInfo, variableTable, t, z);
                                                    }
                                                    else if (fendevoOp.op.Group == "DisplaySettings")
                                                    {
                                                        performDisplaySettingsOp(frame, fendevoOp, operandsInfo, t, z);
                                                    }
                                                    else
                                                    {
                                                        // GetOutputVariables maps an output pin to a
                                                        // variable name. The pin's value is stored under
                                                        // that name in variableTable and, for this (t, z),
                                                        // in the recipe's transient store when there is one.
                                                        Hashtable outputVariables = fendevoOp.GetOutputVariables();
                                                        foreach (OperatorPin opp in outputVariables.Keys)
                                                        {
                                                            variableTable[outputVariables[opp]] = operandsInfo[opp];
                                                            if (recipe != null && recipe.TransientVariableStore != null)
                                                            {
                                                               recipe.TransientVariableStore.AssignVariable(outputVariables[opp].ToString(), operandsInfo[opp], t, z);
                                                            }
                                                            Msg.Debug("\tVariable {0} = {1}", outputVariables[opp], operandsInfo[opp]);
                                                        }

                                                        // Scans every operand entry, including ones left by
                                                        // earlier steps. Each output pin holding a Field is
                                                        // written into the slot whose outer pin links to it,
                                                        // so a later point or step on the same pin
                                                        // overwrites the slot.
                                                        foreach (DictionaryEntry de in operandsInfo)
                                                        {
                                                            OperatorPin opp = (OperatorPin)de.Key;
                                                            Field f = de.Value as Field;
                                                            if (f != null)
                                                            {
                                                                if (opp.IsOutput)
                                                                {
                                                                    for (int k = 0; k < outputs.Length; ++k)
                                                                        if (outputs[k].Link == opp)
                                                                        {
                                                                            fields[k] = f;
                                                                            break;
                                                                        }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                catch(Exception ex)
                                                {
                                                    // Every failure inside the invocation block,
                                                    // including variable and display-setting handling,
                                                    // is rethrown as ApplicationException with the
                                                    // original as inner exception. The out-of-memory
                                                    // wording is the same whatever the cause.
                                                    throw new ApplicationException(string.Format("Failed to execute {0} operation on field {1}.  Possibly out of memory.", fendevoOp.op.Name, field.Name), ex );
                                                }

                                                //Build list of aliases that were used, this will allow us
                                                //to clear cache from those images AFTER potential output images (new masks) have been generated.
                                                updateAliases(operandsInfo, aliasImages, fendevoOp);

                                                // With T iteration off, the operator runs only at
                                                // range.T.Min for each Z. The break also skips the
                                                // per-point cleanup and progress step below.
                                                if (!iterateT)
                                                {
                                                    break;
                                                }

                                                // The shortcut is tested only at the first T, and
                                                // only when more T points follow. If no image input
                                                // has a null or Fixed T offset, the T loop ends
                                                // after this point. For example, T 0..4 where every
                                                // image input uses a relative offset runs the
                                                // operator only at t=0 for each Z. Pins named t,
                                                // tlen, z or zlen and non-image pins are ignored,
                                                // and an image pin whose parameter is not a
                                                // FendevoImageOperand does not block the shortcut.
                                                if (t == range.T.Min && t < range.T.Max)
                                                {
                                                    bool takeShortcut = true;
                                                    foreach (OperatorPin p in fendevoOp.op.Inputs)
                                                    {
                                                        string pn = p.Name.ToLower();
                                                        if (pn == "t" || pn == "tlen" || pn == "z" || pn == "zlen")
                                                            continue;
                                                        // Trimming '&' lets a by-reference Image pin, whose
                                                        // type's FullName ends in '&', compare equal to
                                                        // Image's type name.
                                                        string typeName = p.Type.FullName.Trim(new char[] { '&' });
                                                        if (typeName != typeof(Image).ToString())
                                                            continue;//Don't care if not an image
                                                        FendevoImageOperand imargs = fendevoOp.GetParameter(p) as FendevoImageOperand;
                                                        if (imargs != null)
                                                        {
                                                            if (imargs.TOffset == null || imargs.TOffset.Type == OffsetType.Fixed)
                                                            {
                                                                takeShortcut = false;//Don't take shortcut if the operator consumes an input that is not t dependant
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    if (takeShortcut)
                                                    {
                                                        break;
                                                    }
                                                }

                                                // Aliases are released after each point only once
                                                // the native cache exceeds MaxMemCharge. Cleanup
                                                // never empties the list, so already listed aliases
                                                // are visited again on later calls.
                                                Cleanup(aliasImages, FENDEVOManagedInterface.CacheSize > MaxMemCharge);
                                                
                                                iterOpJob.AbortThrow();
                                                // Per-point progress is reached only when neither
                                                // break above fired. Points that failed resolution
                                                // advance earlier, without the AbortThrow call.
                                                iterOpJob.Advance();
                                            }
                                            // With Z iteration off, only range.Z.Min is processed.
                                            if (!iterateZ)
                                            {
                                                break;
                                            }
                                        }
                                    }

                                    //Clear the transient tags of the input images
                                    foreach (OperatorPin opp in fendevoOp.op.Inputs)
                                    {
                                        // Runs once all points of this operator are done.
                                        // Transient tags are cleared on each image input, or on
                                        // its source when the input is an alias, using the values
                                        // the last resolved point left in operandsInfo.
                                        if (operandsInfo[opp] is Image)
                                        {
                                            Image imgg = operandsInfo[opp] as Image;
                                            if (imgg.IsAlias)
                                            {
                                                imgg = imgg.AliasSource;
                                            }
                                            if(imgg != null)
                                                imgg.TransientTags.Clear();
                                        }
                                    }

                                    // In incremental mode, operator steps are never copied into
                                    // the frame. Otherwise only ProxyOperator steps are copied,
                                    // once, for the first field, with an icon name built from the
                                    // proxy's BindingMethod.
                                    if (!ApplicationStateModel.IsBioCTIncrementalMode)
                                    {
                                        if (copyOverOperations && frame != null)
                                        {
                                            if (isFirstTime && fendevoOp.op is ProxyOperator)
                                            {                                            
                                                SVEnhancement.addEnhancementOp(frame, fendevoOp.ToString(field), (((ProxyOperator)fendevoOp.op).BindingMethod + ".ico"), fendevoOp);
                                            }
                                        }
                                    }
                                }
                                else if (operation is ChannelMaskRenameEventArgs)
                                {
                                    // A non-negative MaskIndex renames that mask. A negative one
                                    // renames the channel and refreshes LUT chart titles on the
                                    // given frame or, without one, on the main form's active
                                    // frame. A missing mask or channel is ignored.
                                    ChannelMaskRenameEventArgs maskRenameOp = operation as ChannelMaskRenameEventArgs;
                                    Image oldChannelMask = null;
                                    if (maskRenameOp.MaskIndex >= 0)
                                    {
                                        if ((oldChannelMask = ImagingUtility.GetMask(field, maskRenameOp.ChannelIndex, maskRenameOp.MaskIndex)) != null)
                                        {
                                            oldChannelMask.Name = maskRenameOp.NewName;
                                        }
                                    }
                                    if (maskRenameOp.MaskIndex < 0)
                                    {
                                        if ((oldChannelMask = ImagingUtility.GetChannel(field, maskRenameOp.ChannelIndex)) != null)
                                        {
                                            oldChannelMask.Name = maskRenameOp.NewName;
                                            if (frame != null)
                                            {
                                                frame.UpdateLUTChartTitles();
                                            }
                                            else if (MainForm.Instance != null && MainForm.Instance.ActiveRecognitionFrame != null)
                                            {
                                                MainForm.Instance.ActiveRecognitionFrame.UpdateLUTChartTitles();
                                            }
                                        }
                                    }
                                    // As with the other non-operator entries, the rename is copied
                                    // into the frame only while processing the first field.
                                    if (copyOverOperations && frame != null)
                                    {
                                        if (isFirstTime)
                                        {
                                            SVEnhancement.addEnhancementOp(frame, maskRenameOp.ToString(field), null, maskRenameOp);
                                        }
                                    }
                                }
                                else if (operation is ChannelMaskColorChangeEventArgs)
                                {
                                    // Bounds are checked inside applyChannelMaskColorChange. An
                                    // out-of-range entry only logs a warning, yet it is still
                                    // copied into the frame for the first field.
                                    applyChannelMaskColorChange(field, operation as ChannelMaskColorChangeEventArgs);
                                    if (copyOverOperations && frame != null)
                                    {
                                        if (isFirstTime)
                                        {
                                            SVEnhancement.addEnhancementOp(frame, (operation).ToString(), null, operation);
                                        }
                                    }
                                }
                                else if (operation is ChannelMaskEventArgs)
                                {
                                    // channelMasksChanged receives this entry's result. Images the
                                    // event creates or reuses take this field's single-frame fixed
                                    // flags.
                                    channelMasksChanged = applyChannelMaskEvent(field, isFixedZ, isFixedT, aliasImages, operation as ChannelMaskEventArgs);
                                    if (copyOverOperations && frame != null)
                                    {
                                        if (isFirstTime)
                                        {
                                            SVEnhancement.addEnhancementOp(frame, (operation).ToString(), null, operation);
                                        }
                                    }
                                }
                                else if (operation is RecipeExecutionEventArgs)
                                {
                                    RecipeExecutionEventArgs res = operation as RecipeExecutionEventArgs;
                                    // The nested recipe is found by type and name. An unknown
                                    // name, or a reference to this same recipe instance, throws.
                                    // Otherwise the recipe runs through SVModule.ApplyByOwner on
                                    // just this field, with false as its flag argument, under the
                                    // same job controller and cancel args.
                                    IRecipe targetRecipe = ObjectManager.Instance.Find(res.RecipeType, res.RecipeName) as IRecipe;
                                    if (targetRecipe == null)
                                    {
                                        throw new ApplicationException(string.Format("Recipe {0} not found.", res.RecipeName));
                                    }
                                    else if (targetRecipe == recipe)
                                    {
                                        throw new ApplicationException(string.Format("Current recipe ({0}) is trying to call itself.", res.RecipeName));
                                    }
                                    else
                                    {
                                        SVModule.ApplyByOwner(targetRecipe, new Field[] { field }, false, jobController, cea);
                                    }
                                    if (copyOverOperations && frame != null)
                                    {
                                        if (isFirstTime)
                                        {
                                            SVEnhancement.addEnhancementOp(frame, (res).ToString(), null, res);
                                        }
                                    }
                                }
                                // After every entry type, not only operators, aliases are released
                                // if the cache is over the limit, the elapsed ticks are logged,
                                // and progress advances.
                                Cleanup(aliasImages, FENDEVOManagedInterface.CacheSize > MaxMemCharge);
                                Msg.Timing("Enhancement op {0} processing time = {1} ms", operation, Environment.TickCount - t0);
                                processingJob.AbortThrow();
                                processingJob.Advance();
                            }

                            //cleanup any remaining aliases used from last enhancement op
                            Cleanup(aliasImages, true);
                            // The unconditional release just above leaves no listed alias cached
                            // past this field. The field is then updated in ObjectManager only if
                            // a channel/mask event changed it and ObjectManager holds it; events
                            // stay suppressed while this happens.
                            if (channelMasksChanged && ObjectManager.Instance.Contains(field))
                            {
                                ObjectManager.Instance.Update(field);
                            }
                            // Cleared after the first processed field, so later fields no longer
                            // copy entries into the frame.
                            isFirstTime = false;
                        }
                    }
                }
                finally
                {                   
                    // Runs on success or failure alike: the status bar reports completion and
                    // SuppressEvents returns to its saved value.
                    MainForm.Instance.SetStatusPanelText(MainForm.Instance.LeftStatusPanel, string.Format("Enhancement recipe {0} completed.",recipe.Name));
                    ObjectManager.Instance.SuppressEvents = suppress;
                }
            }
            // Slots whose linked pin never held a Field remain null.
            return fields;
        }

        /// <summary>
        /// Incremental version of the Apply method.
        /// This new one doesn't have direct dependancies on the environment that it's called
        /// inside of (ex recognitionframe for GUI)
        /// </summary>
        /// <param name="recipe"></param>
        /// <param name="field"></param>
        /// <param name="jobController"></param>
        /// <param name="variableTable"></param>
        /// <param name="applyRange"></param>
        public static void ApplyEnhancement(EnhancementRecipe recipe, Field field, IJobController jobController, RecipeVariableStore variableTable, ZTRange applyRange)
        {
            //Any exceptions just throws back up to the callers

            const long MaxMemCharge = 2000000000; //2 GB
            // Runs the same entry, Z and T loop as Apply for one field. Variables go to a local
            // exportVariables table prepared from the RecipeVariableStore, no result Fields are
            // collected, and no entries are copied into a frame. A null recipe or field throws,
            // and an empty sequence returns before any job starts.
            if (recipe == null)
            {
                throw new InvalidOperationException("Missing recipe");
            }

            if (field == null)
            {
                throw new InvalidOperationException("Missing field");
            }

            if (recipe.OpsSequence == null || recipe.OpsSequence.Count == 0)
            {
                return;
            }

            string message = string.Format("Executing {0}...", recipe.Name);
            using (jobController.StartJob(message))
            {
                bool suppress = ObjectManager.Instance.SuppressEvents;
                ObjectManager.Instance.SuppressEvents = true;
                try
                {
                    MainForm.Instance.SetStatusPanelText(MainForm.Instance.LeftStatusPanel, string.Format("Processing enhancement recipe {0} ...", recipe.Name));
                    // exportVariables starts empty on each call. setupVariableHashtableForZT fills
                    // it per point from the passed store, and output and user variables are
                    // written into it and the recipe's transient store, not into the passed store.
                    Hashtable operandsInfo = new Hashtable();
                    Hashtable exportVariables = new Hashtable();

                    ZTRange range = ZTRange.GetRange(field);
                    if (applyRange != null)
                    {
                        range = range.GetIntersection(applyRange);
                    }
                    // An empty clipped range returns from inside the try, so the finally block
                    // still sets the completion text and restores SuppressEvents.
                    if (range.IsEmpty)
                        return;

                    bool isFixedZ = false, isFixedT = false;

                    // The same single-frame handling as Apply, including writing the wrapped
                    // offset back into the recipe.
                    if (recipe.SingleFrameOffset != null)
                    {
                        if (recipe.SingleFrameOffset.Value < 0)
                        {
                            recipe.SingleFrameOffset.Value += field.BaseSpan;
                            recipe.SingleFrameOffset.Value %= field.BaseSpan;
                        }
                        range = new ZTRange(Range.FirstIndex, Range.GetPointRange((int)recipe.SingleFrameOffset.Map(range.T.Min, range.T.Max, 0)));
                        isFixedT = isFixedZ = true;
                    }

                    List<Image> aliasImages = new List<Image>();
                    bool channelMasksChanged = false;

                    using (IJob processingJob = jobController.StartNestedJob(recipe.OpsSequence.Count))
                    {
                        foreach (object operation in recipe.OpsSequence)
                        {
                            int t0 = Environment.TickCount;
                            if (operation is FendevoOp)
                            {
                                FendevoOp fendevoOp = (FendevoOp)operation;
                                if (fendevoOp.op == null)
                                {
                                    Msg.Warning("Enhancement operation " + operation.ToString() + " is not defined completely (operator is null)");
                                    continue;
                                }


                                // As in Apply, a ClearCache operator releases all collected
                                // aliases before it runs.
                                if (fendevoOp.op.ClearCache)
                                {
                                    Cleanup(aliasImages);
                                }

                                bool iterateZ = (fendevoOp.op.IterateDims == null || fendevoOp.op.IterateDims.ToUpper().Contains("Z"));
                                bool iterateT = (fendevoOp.op.IterateDims == null || fendevoOp.op.IterateDims.ToUpper().Contains("T"));



                                int jobTotal = range.Count;
                                using (IJob iterOpJob = jobController.StartNestedJob(jobTotal))
                                {
                                    for (int z = range.Z.Min; z <= range.Z.Max; z += range.Z.Interval)
                                    {
                                        for (int t = range.T.Min; t <= range.T.Max; t += range.T.Interval)
                                        {
                                            SVEnhancement.setupVariableHashtableForZT(exportVariables, variableTable, t, z);

                                            //InputOutput Resolution should ALWAYS be the first thing that happens in enhancementrecipeoperation.
                                            if (!SVEnhancement.ResolveOpOperands(field, null, fendevoOp, operandsInfo, z, t, range, exportVariables))
                                            {
                                                Msg.Info(string.Format("Failed to resolve operands for {0} operation on field {1}.", fendevoOp.op.Name, field.Name));
                                                iterOpJob.Advance();
                                                continue;
                                            }
                                            else
                                            {
                                                //Make sure depths match
                                                if (!validateImageDepths(fendevoOp, operandsInfo, z, t))
                                                {
                                                    // Unlike Apply, a depth mismatch here is only
                                                    // logged, for every operator type including user
                                                    // functions, and the operator still runs.
                                                    string validationMsg = string.Format("A mismatched image depth operation was attempted. {0} operation on field {1}.", fendevoOp.op.Name, field.Name);
                                                    Msg.Info(validationMsg);
                                                }
                                            }

                                            // The same one-time fixed-frame marking as Apply, at
                                            // the first T of the last Z.
                                            if (t == range.T.Min && z == range.Z.Max)
                                            {
                                                if (isFixedZ || isFixedT)
                                                {
                                                    setOutputToFixedFrame(fendevoOp, field, isFixedZ, isFixedT);
                                                }
                                            }
                                            try
                                            {
                                                fendevoOp.op.Invoke(operandsInfo);
                                                if (fendevoOp.op.Group == "Variables")
                                                {
                                                    performUserVariableOp(recipe, fendevoOp, operandsInfo, exportVariables, t, z);
                                                }
                                                else if (fendevoOp.op.Group == "DisplaySettings")
                                                {
                                                    // Display-setting steps use the main form's active
                                                    // frame and are skipped when no frame is active.
                                                    RecognitionFrame frame = MainForm.Instance.ActiveRecognitionFrame;
                                                    if (frame != null)
                                                    {
                                                        performDisplaySettingsOp(frame, fendevoOp, operandsInfo, t, z);
                                                    }
                                                }
                                                else
                                                {
                                                    // Output variables are published as in Apply.
                                                    // Produced Fields are not mapped anywhere, since
                                                    // this method returns nothing.
                                                    Hashtable outputVariables = fendevoOp.GetOutputVariables();
                                                    foreach (OperatorPin opp in outputVariables.Keys)
                                                    {
                                                        exportVariables[outputVariables[opp]] = operandsInfo[opp];
                                                        if (recipe != null && recipe.TransientVariableStore != null)
                                                        {
                                                            recipe.TransientVariableStore.AssignVariable(outputVariables[opp].ToString(), operandsInfo[opp], t, z);
                                                        }
                                                        Msg.Debug("\tVariable {0} = {1}", outputVariables[opp], operandsInfo[opp]);
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                throw new ApplicationException(string.Format("Failed to execute {0} operation on field {1}.  Possibly out of memory.", fendevoOp.op.Name, field.Name), ex);
                                            }

                                            //Build list of aliases that were used, this will allow us
                                            //to clear cache from those images AFTER potential output images (new masks) have been generated.
                                            updateAliases(operandsInfo, aliasImages, fendevoOp);

                                            if (!iterateT)
                                            {
                                                break;
                                            }

                                            // The same T shortcut rule as Apply: after the first
                                            // T, the loop ends when no image input has a null or
                                            // Fixed T offset.
                                            if (t == range.T.Min && t < range.T.Max)
                                            {
                                                bool takeShortcut = true;
                                                foreach (OperatorPin p in fendevoOp.op.Inputs)
                                                {
                                                    string pn = p.Name.ToLower();
                                                    if (pn == "t" || pn == "tlen" || pn == "z" || pn == "zlen")
                                                        continue;
                                                    string typeName = p.Type.FullName.Trim(new char[] { '&' });
                                                    if (typeName != typeof(Image).ToString())
                                                        continue;//Don't care if not an image
                                                    FendevoImageOperand imargs = fendevoOp.GetParameter(p) as FendevoImageOperand;
                                                    if (imargs != null)
                                                    {
                                                        if (imargs.TOffset == null || imargs.TOffset.Type == OffsetType.Fixed)
                                                        {
                                                            takeShortcut = false;//Don't take shortcut if the operator consumes an input that is not t dependant
                                                            break;
                                                        }
                                                    }
                                                }
                                                if (takeShortcut)
                                                {
                                                    break;
                                                }
                                            }

                                            iterOpJob.AbortThrow();
                                            iterOpJob.Advance();
                                        }
                                        // Here the conditional alias release runs once per Z row,
                                        // after its T loop, rather than after each point. A break
                                        // out of the T loop still reaches it.
                                        Cleanup(aliasImages, FENDEVOManagedInterface.CacheSize > MaxMemCharge);
                                        if (!iterateZ)
                                        {
                                            break;
                                        }
                                    }
                                }

                                //Clear the transient tags of the input images
                                foreach (OperatorPin opp in fendevoOp.op.Inputs)
                                {
                                    // As in Apply, once the operator has finished, transient tags
                                    // are cleared on the inputs left by the last resolved point,
                                    // or on their alias sources.
                                    if (operandsInfo[opp] is Image)
                                    {
                                        Image imgg = operandsInfo[opp] as Image;
                                        if (imgg.IsAlias)
                                        {
                                            imgg = imgg.AliasSource;
                                        }
                                        if (imgg != null)
                                            imgg.TransientTags.Clear();
                                    }
                                }

                            }
                            else if (operation is ChannelMaskRenameEventArgs)
                            {
                                // Mask and channel renames work as in Apply, but no LUT chart
                                // titles are refreshed here.
                                ChannelMaskRenameEventArgs maskRenameOp = operation as ChannelMaskRenameEventArgs;
                                Image oldChannelMask = null;
                                if (maskRenameOp.MaskIndex >= 0)
                                {
                                    if ((oldChannelMask = ImagingUtility.GetMask(field, maskRenameOp.ChannelIndex, maskRenameOp.MaskIndex)) != null)
                                    {
                                        oldChannelMask.Name = maskRenameOp.NewName;
                                    }
                                }
                                if (maskRenameOp.MaskIndex < 0)
                                {
                                    if ((oldChannelMask = ImagingUtility.GetChannel(field, maskRenameOp.ChannelIndex)) != null)
                                    {
                                        oldChannelMask.Name = maskRenameOp.NewName;
                                    }
                                }
                            }
                            else if (operation is ChannelMaskColorChangeEventArgs)
                            {
                                applyChannelMaskColorChange(field, operation as ChannelMaskColorChangeEventArgs);
                            }
                            else if (operation is ChannelMaskEventArgs)
                            {
                                // Images added or inserted by the event take the field's fixed
                                // flags; the result feeds the ObjectManager update after the last
                                // entry.
                                channelMasksChanged = applyChannelMaskEvent(field, isFixedZ, isFixedT, aliasImages, operation as ChannelMaskEventArgs);
                            }
                            // Every entry ends with the conditional alias release, a timing line
                            // and a progress step. Entry types not matched above, such as
                            // RecipeExecutionEventArgs, get only these steps.
                            Cleanup(aliasImages, FENDEVOManagedInterface.CacheSize > MaxMemCharge);
                            Msg.Timing("Enhancement op {0} processing time = {1} ms", operation, Environment.TickCount - t0);
                            processingJob.AbortThrow();
                            processingJob.Advance();
                        }
                        //cleanup any remaining aliases used from last enhancement op
                        Cleanup(aliasImages, true);
                        // As in Apply, a changed field is pushed to ObjectManager only when
                        // ObjectManager already holds it.
                        if (channelMasksChanged && ObjectManager.Instance.Contains(field))
                        {
                            ObjectManager.Instance.Update(field);
                        }
                    }
                }
                finally
                {
                    // Runs whether the loop finished, returned early or threw.
                    MainForm.Instance.SetStatusPanelText(MainForm.Instance.LeftStatusPanel, string.Format("Enhancement recipe {0} completed.", recipe.Name));
                    ObjectManager.Instance.SuppressEvents = suppress;
                }
            }
        }


        /// <summary>
        /// Releases the native cached image of each listed alias. Each image's Modified flag is
        /// passed along, so an alias marked by updateAliases is cleared with true, and the flag is
        /// then reset. With condition false nothing happens; null entries are skipped and the list
        /// keeps its members.
        /// </summary>
        private static void Cleanup(List<Image> aliasImages, bool condition = true)
        {
            if (condition)
            {
                foreach (Image i in aliasImages)
                {
                    if (i != null)
                    {
                        FENDEVOManagedInterface.ClearCachedSVImage(i, 0, 0, i.Modified);
                        i.Modified = false;
                    }
                }
            }
        }

        /// <summary>
        /// Records each alias image found among the operator's input pins so it can be released
        /// later. For a pin that is also an output and already cached, the cached depth is compared
        /// with the image's Precision. A mismatch clears the cache at once and leaves Modified
        /// false; a match sets Modified so Cleanup later passes true. For example, cached depth 16
        /// against Precision 8 is cleared immediately.
        /// </summary>
        private static void updateAliases(Hashtable operandsValues, List<Image> aliasImages, FendevoOp fendevoOp)
        {
            foreach (OperatorPin opp in fendevoOp.op.Inputs)
            {
                if (operandsValues[opp] is Image)
                {
                    Image im4 = operandsValues[opp] as Image;
                    if (im4.IsAlias)
                    {
                        // The Contains check keeps each alias listed once, even though this runs
                        // at every Z/T point.
                        if (!aliasImages.Contains(im4))
                            aliasImages.Add(im4);
                        //Only mark modified if there was a cached image
                        if (opp.IsOutput && FENDEVOManagedInterface.CacheContains(im4, 0, 0))
                        {
                            int cacheDepth = FENDEVOManagedInterface.GetCachedDepth(im4, 0, 0);
                            if (cacheDepth != im4.Precision)
                            {
                                FENDEVOManagedInterface.ClearCachedSVImage(im4, 0, 0, true);
                                im4.Modified = false;
                            }
                            else
                            {
                                im4.Modified = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies one display-setting step to the frame's view models, chosen by the step's ID.
        /// When called off the frame's thread, it re-invokes itself there with the same arguments
        /// and returns, so with a frame the body runs on the frame's thread.
        /// </summary>
        public static void performDisplaySettingsOp(RecognitionFrame frame, FendevoOp fendevoOp, Hashtable operandsValues, int t, int z)
        {
            if (frame != null && frame.InvokeRequired)
            {
                frame.Invoke(new Action<RecognitionFrame, FendevoOp, Hashtable, int, int>(performDisplaySettingsOp), frame, fendevoOp, operandsValues, t, z);
                return;
            }

            // The operator's inputs are read by position: 0 the field, 1 the channel index, 2 the
            // mask index. An absent index pin gives -1.
            Field currentField = (Field)operandsValues[fendevoOp.op.GetInput(0)];

            object input = fendevoOp.op.GetInput(1);
            int ci = input != null ? (int)(operandsValues[input]) : -1;
            input = fendevoOp.op.GetInput(2);
            int mi = input != null ? (int)(operandsValues[input]) : -1;

            // With a frame and a matching viewer model, the channel and mask items come from that
            // model. Otherwise new ChannelDataItem and MaskDataItem objects are built around the
            // field's own channel and mask.
            FieldViewModel fvm = frame != null ? frame.ViewerVM.Fields.FirstOrDefault(vm => vm.Field == currentField) : null;
            ChannelDataItem cdi = fvm != null ? fvm.GetChannel(ci) : new ChannelDataItem(currentField.GetChannel(ci));
            MaskDataItem mdi = fvm != null ? fvm.GetMask(ci, mi) : new MaskDataItem(currentField.GetMask(ci, mi), cdi);            
            // Each branch compares the step's ID with a fixed GUID, changes one display property
            // and adds the matching kind to ApplicationStateModel.RecipeDisplayModifications. This
            // first branch, which sets the active channel, needs a frame. An ID that matches none
            // of the GUIDs does nothing.
            if (fendevoOp.ID == new Guid("{D25A4D44-CFAA-422E-A157-753120C899DB}") && frame != null)
            {
                frame.Viewer.ActiveChannelIndex = ci;
                ApplicationStateModel.RecipeDisplayModifications.Add(ApplicationStateModel.RecipeDisplayModification.ActiveChannel);
            }
            else if (fendevoOp.ID == new Guid("{766EF726-C828-46BC-93BF-28ED9EF6952D}"))
            {
                if (cdi != null) { cdi.IncludeInRGB = true; }
                ApplicationStateModel.RecipeDisplayModifications.Add(ApplicationStateModel.RecipeDisplayModification.ChannelRGBIncludes);
            }
            else if (fendevoOp.ID == new Guid("{4A5D1E54-625E-4CE0-ACCC-2BC2698A2A95}"))
            {
                if (cdi != null) { cdi.IncludeInRGB = false; }
                ApplicationStateModel.RecipeDisplayModifications.Add(ApplicationStateModel.RecipeDisplayModification.ChannelRGBIncludes);
            }
            else if (fendevoOp.ID == new Guid("{5E6694D9-6815-421C-BCD1-4DDE8374CE0A}"))
            {
                if (mdi != null) { mdi.IsShowing = true; }
                ApplicationStateModel.RecipeDisplayModifications.Add(ApplicationStateModel.RecipeDisplayModification.MaskVisibilities);
            }
            else if (fendevoOp.ID == new Guid("{36BCEF59-78DC-4843-816B-D9037752D94D}"))
            {
                if (mdi != null) { mdi.IsShowing = false; }
                ApplicationStateModel.RecipeDisplayModifications.Add(ApplicationStateModel.RecipeDisplayModification.MaskVisibilities);
            }
            else if (fendevoOp.ID == new Guid("{BDB4809F-BFCD-42E8-8E2D-9C32B943FA03}"))
            {
                if (mdi != null) { mdi.ColorByLabel = true; }
                ApplicationStateModel.RecipeDisplayModifications.Add(ApplicationStateModel.RecipeDisplayModification.MaskColorByLabels);
            }
            else if (fendevoOp.ID == new Guid("{28A7F998-41C8-4636-81F1-EA32847C2E1C}"))
            {
                if (mdi != null) { mdi.ColorByLabel = false; }
                ApplicationStateModel.RecipeDisplayModifications.Add(ApplicationStateModel.RecipeDisplayModification.MaskColorByLabels);
            }
            else if (fendevoOp.ID == new Guid("{F860C1CB-FDAD-4358-8E12-F64F0936564C}"))
            {
                // This branch makes a hidden mask visible and then, with a frame, makes channel
                // ci, mask mi the gallery's top mask.
                if (mdi != null && !mdi.IsShowing)
                {
                    mdi.IsShowing = true;
                }
                if (frame != null) { frame.Gallery.TopMask = new ChannelMaskPair(ci, mi); }
                ApplicationStateModel.RecipeDisplayModifications.Add(ApplicationStateModel.RecipeDisplayModification.MaskDrawOrder);
            }
        }

        /// <summary>
        /// Handles steps in the Variables group by operator name. Names other than Assign Variable
        /// and Acquire Variable are ignored.
        /// </summary>
        public static void performUserVariableOp(EnhancementRecipe recipe, FendevoOp fendevoOp, Hashtable operandsValues, Hashtable variableTable, int t, int z)
        {
            //Bind the actual value rather than the label for operator-level variable lookup
            Hashtable valueLookup = new Hashtable();
            // Re-keys operand values by pin name so the helpers can read variableName, type, value
            // and the like. Two pins with the same name make Hashtable.Add throw.
            foreach (OperatorPin key in operandsValues.Keys)
            {
                valueLookup.Add(key.Name, operandsValues[key]);
            }

            if (fendevoOp.op.Name == "Assign Variable")
            {
                opAssignVariable(recipe, valueLookup, variableTable, t, z);
            }
            else if (fendevoOp.op.Name == "Acquire Variable")
            {
                opAcquireVariable(recipe, valueLookup, variableTable, t, z);
            }
        }


        /// <summary>
        /// Builds a UserVariable from the variableName, type and value entries. It is stored under
        /// its name in variableTable, replacing any earlier entry, and in the recipe's transient
        /// store for (t, z). The name "(Error)", or a blank name or value, is logged and nothing is
        /// stored.
        /// </summary>
        public static void opAssignVariable(EnhancementRecipe recipe, Hashtable valueLookup, Hashtable variableTable, int t, int z)
        {
            UserVariable userVariable = new UserVariable();
            userVariable.Name = valueLookup["variableName"].ToString();
            userVariable.Type = (UserVariable.UserVariableType)valueLookup["type"];
            userVariable.Value = valueLookup["value"].ToString();

            if (userVariable.Name == "(Error)" || string.IsNullOrWhiteSpace(userVariable.Name) || string.IsNullOrWhiteSpace(userVariable.Value))
            {
                Msg.Log(Level.Info, "Failed to create variable \"" + userVariable.Name + "\" with value \"" + userVariable.Value + "\"");
                return;
            }

            variableTable[userVariable.Name] = userVariable;

            if (recipe.TransientVariableStore != null)
            {
                recipe.TransientVariableStore.AssignVariable(userVariable.Name, userVariable, t, z);
            }
        }

        /// <summary>
        /// Loads a named variable into variableTable for point (t, z). Every name the transient
        /// store lists is first copied into the table unless already present, so a listed name is
        /// then found in the table directly. Placeholder creation, type enforcement and the panel
        /// update apply only to a name still missing from the table.
        /// </summary>
        public static void opAcquireVariable(EnhancementRecipe recipe, Hashtable valueLookup, Hashtable variableTable, int t, int z)
        {
            string varName = valueLookup["variableName"].ToString();
            if (varName == "(Error)" || string.IsNullOrWhiteSpace(varName))
            {
                return;
            }

            if (recipe.TransientVariableStore != null)
            {
                foreach (string vn in recipe.TransientVariableStore.GetVariableNames())
                {
                    if (!variableTable.ContainsKey(vn))
                    {
                        // Existing entries win: a value already in the table for a name is kept,
                        // not replaced by the store's value for this point.
                        variableTable[vn] = recipe.TransientVariableStore.GetVariable(vn, t, z);
                    }
                }
            }

            object variable = null;
            if (variableTable.ContainsKey(varName))
            {
                variable = variableTable[varName];
            }
            else
            {
                // This direct store lookup covers a name the store did not list.
                if (recipe.TransientVariableStore != null)
                {
                    variable = recipe.TransientVariableStore.GetVariable(varName, t, z);
                }
                // When nothing is found, a placeholder is assigned from expectedType and
                // placeholderValue by reusing opAssignVariable, which writes both the table and
                // the store. A blank placeholder value is rejected there.
                if (variable == null)
                {
                    Msg.Log(Level.Info, "Unable to find user variable; creating placeholder.");

                    valueLookup["type"] = valueLookup["expectedType"];
                    valueLookup["value"] = valueLookup["placeholderValue"];
                    opAssignVariable(recipe, valueLookup, variableTable, t, z);
                    return;
                }

                // With enforceType set, the value must be a UserVariable of expectedType. Anything
                // else logs an error and leaves the table unchanged.
                if (variable is UserVariable)
                {
                    if ((bool)valueLookup["enforceType"] && (variable as UserVariable).Type != (UserVariable.UserVariableType)valueLookup["expectedType"])
                    {
                        Msg.Error("Type-enforced variable failed to acquire variable of proper type.");
                        return;
                    }
                }
                else if ((bool)valueLookup["enforceType"])
                {
                    Msg.Error("Type-enforced variable failed to acquire variable of proper type.");
                    return;
                }

                // The active frame's enhancement panel is told about a name not yet in the table;
                // the table is written only after this test.
                if (!variableTable.ContainsKey(varName) && MainForm.Instance.ActiveRecognitionFrame != null)
                {
                    EnhancementOpsPanel panel = MainForm.Instance.ActiveRecognitionFrame.ConfigTabControl as EnhancementOpsPanel;
                    if (panel != null)
                    {
                        panel.AddVariable(varName, variable);
                    }
                }
                variableTable[varName] = variable;
            }

            // The evaluation only feeds the debug log. Its result s is not stored, and any
            // exception it raises is swallowed.
            string s = string.Empty;
            try
            {
                FormulaUtil.TryParseAndCompute(variable.ToString(), out s, variableTable);
                Msg.Debug("Retrieved Variable {0} with value {1} -- Evaluated as: {2}", varName, variable.ToString(), s);
            }
            catch { }
        }

        /// <summary>
        /// Checks that all image inputs of the operator share one cached depth at (z, t), with each
        /// index clamped into that image's own extent. The first input sets the depth, and any
        /// different one returns false. When they agree on a positive depth, every image output is
        /// given that cached depth. For example, two inputs cached at 16 give outputs depth 16, and
        /// a Z index of 5 on a 3-deep image reads plane 2. Inputs at 8 and 16 return false and
        /// leave the outputs untouched.
        /// </summary>
        private static bool validateImageDepths(FendevoOp operand, Hashtable operandValues, int z, int t)
        {
            int depth = -1;
            List<Image> outputImages = new List<Image>();
            foreach (OperatorPin p in operand.op.Inputs)
            {
                string typeName = p.Type.FullName.Trim(new char[] { '&' });
                // Pins marked IgnoreDepth and non-image pins take no part. Pins that are outputs
                // are collected rather than compared.
                if (p.IgnoreDepth || typeName != typeof(Image).ToString())
                    continue;//Validation not needed at this point

                if (p.IsOutput)
                {
                    outputImages.Add((Image)operandValues[p]);
                }
                else
                {
                    Image im = (Image)operandValues[p];
                    int z1 = MathUtil.Clamp(z, 0, im.Depth - 1);
                    int t1 = MathUtil.Clamp(t, 0, im.Span - 1);
                    if (depth == -1)
                    {
                        depth = FENDEVOManagedInterface.GetCachedDepth(im, z1, t1);
                    }
                    else if (depth != FENDEVOManagedInterface.GetCachedDepth(im, z1, t1))
                    {
                        return false;
                    }
                }

            }

            // With no image inputs, depth stays -1, so outputs are not adjusted and the method
            // returns true.
            if (depth > 0)
            {
                foreach (Image output in outputImages)
                {
                    int z3 = MathUtil.Clamp(z, 0, output.Depth - 1);
                    int t3 = MathUtil.Clamp(t, 0, output.Span - 1);
                    FENDEVOManagedInterface.EnsureCachedDepth(output, depth, z3, t3);
                }
            }
            return true;
        }

        /// <summary>
        /// Applies one color-related edit to a channel or mask overlay. A channel index at or past
        /// the channel count, or a mask index at or past that channel's mask count, is rejected
        /// with a warning.
        /// </summary>
        private static void applyChannelMaskColorChange(Field colorEdited, ChannelMaskColorChangeEventArgs colorChangeOp)
        {
            if (colorChangeOp.ChannelIndex >= colorEdited.Channels.Count ||
                colorChangeOp.MaskIndex >= ImagingUtility.GetMaskCount(colorEdited, colorChangeOp.ChannelIndex))
            {
                Msg.Warning("Out of bounds mask color change operation attempted.");
                return;
            }

            switch (colorChangeOp.EventType)
            {
                // ColorByLUT sets the ColorByLUT tag to true. CustomColor clears that tag to null
                // and sets the overlay color, and OpacityChanged sets the overlay opacity. A
                // missing overlay setting is skipped, and any other event type throws.
                case ChannelMaskColorChangeEventArgs.ChannelMaskColorEventType.ColorByLUT:
                    ImagingUtility.SetChannelMaskTagObject(colorEdited, colorChangeOp.ChannelIndex, colorChangeOp.MaskIndex, "ColorByLUT", true, false);
                    break;
                case ChannelMaskColorChangeEventArgs.ChannelMaskColorEventType.CustomColor:
                    OverlayImageDrawingSettings settings = ImageVis.GetChannelMaskOverlaySettings(colorEdited, colorChangeOp.ChannelIndex, colorChangeOp.MaskIndex);
                    ImagingUtility.SetChannelMaskTagObject(colorEdited, colorChangeOp.ChannelIndex, colorChangeOp.MaskIndex, "ColorByLUT", null, false);
                    if (settings != null)
                    {
                        settings.Color = colorChangeOp.PickedColor;
                    }
                    break;
                case ChannelMaskColorChangeEventArgs.ChannelMaskColorEventType.OpacityChanged:
                    settings = ImageVis.GetChannelMaskOverlaySettings(colorEdited, colorChangeOp.ChannelIndex, colorChangeOp.MaskIndex);
                    if (settings != null)
                    {
                        settings.Opacity = colorChangeOp.MaskOpacity;
                    }
                    break;
                default:
                    throw new Exception("Not a supported color change op yet");

            }
        }

        /// <summary>
        /// Carries out one structural channel/mask event on the field and reports whether it was an
        /// Add, Insert or Delete. Save and Load report false. Images the event creates or reuses
        /// take the given isFixedZ and isFixedT flags.
        /// </summary>
        private static bool applyChannelMaskEvent(Field field, bool isFixedZ, bool isFixedT, List<Image> aliasImages, ChannelMaskEventArgs op)
        {
            bool changed = false;


            if (op.Type == ChannelMaskEventArgs.ChannelMaskEventType.Add)
            {
                Image newMask = null;
                // Add reuses a mask already at MaskIndex and otherwise adds a new mask to the
                // channel. A negative MaskIndex gets the channel with GetChannel's flag set to
                // true.
                if (op.MaskIndex >= 0)
                {
                    newMask = ImagingUtility.GetMask(field, op.ChannelIndex, op.MaskIndex);
                    if (newMask == null)
                    {
                        newMask = ImagingUtility.AddMask(field, op.ChannelIndex);
                    }
                }
                else if (op.MaskIndex < 0)
                {
                    newMask = ImagingUtility.GetChannel(field, op.ChannelIndex, true);
                }
                if (newMask != null)
                {
                    newMask.IsFixedZ = isFixedZ;
                    newMask.IsFixedT = isFixedT;
                }
                changed = true;
            }

            else if (op.Type == ChannelMaskEventArgs.ChannelMaskEventType.Insert)
            {
                Image newMask = null;
                if (op.MaskIndex >= 0)
                {
                    newMask = ImagingUtility.GetMask(field, op.ChannelIndex, op.MaskIndex);
                    // The InsertOp~ tag ties an inserted image to this exact event object. If the
                    // image at the index already carries it, applying the recipe again to the same
                    // field reuses that image instead of inserting another. Otherwise a new image
                    // is inserted at the index and tagged.
                    if (newMask == null || newMask.Tags["InsertOp~"] != op)
                    {
                        newMask = ImagingUtility.AddMask(field, op.ChannelIndex, op.MaskIndex);
                        newMask.Tags["InsertOp~"] = op;
                    }
                }
                else
                {
                    newMask = ImagingUtility.GetChannel(field, op.ChannelIndex, false);
                    if (newMask == null || newMask.Tags["InsertOp~"] != op)
                    {
                        newMask = ImagingUtility.AddChannel(field, op.ChannelIndex);
                        newMask.Tags["InsertOp~"] = op;
                    }
                }
                if (newMask != null)
                {
                    newMask.IsFixedZ = isFixedZ;
                    newMask.IsFixedT = isFixedT;
                }
                changed = true;
            }

            else if (op.Type == ChannelMaskEventArgs.ChannelMaskEventType.Delete)
            {
                Image chan = null;
                if (op.MaskIndex >= 0)
                {
                    // Before the mask is deleted, each alias whose source is that mask has its
                    // cache cleared and is dropped from aliasImages, so later Cleanup calls do not
                    // reach it.
                    if ((chan = ImagingUtility.GetMask(field, op.ChannelIndex, op.MaskIndex)) != null)
                    {
                        foreach (Image ia in chan.Aliases)
                        {
                            if (ia != null)
                            {
                                if (ia.AliasSource == chan)
                                {
                                    FENDEVOManagedInterface.ClearCachedSVImage(ia, 0, 0,false);
                                    aliasImages.Remove(ia);
                                }
                            }
                        }
                        ImagingUtility.DeleteMask(field, op.ChannelIndex, op.MaskIndex);
                        // Only a mask that is not itself an alias is also removed from
                        // ObjectManager.
                        if (!chan.IsAlias)
                            ObjectManager.Instance.Remove(chan);
                    }
                }
                else if (op.MaskIndex < 0)
                {
                    if (ImagingUtility.GetChannel(field, op.ChannelIndex) != null)
                    {
                        // Deleting a channel first detaches the aliases of each of its masks, then
                        // those of the channel itself, and only then calls DeleteChannel with its
                        // flag set to true.
                        foreach (ChannelMaskPair cmp in ImagingUtility.GetChannelMasks(field, op.ChannelIndex))
                        {
                            chan = cmp.GetMask(field);
                            foreach (Image ia in chan.Aliases)
                            {
                                if (ia != null)
                                {
                                    if (ia.AliasSource == chan)
                                    {
                                        FENDEVOManagedInterface.ClearCachedSVImage(ia, 0, 0,false);
                                        aliasImages.Remove(ia);
                                    }
                                }
                            }
                        }
                        chan = ImagingUtility.GetChannel(field, op.ChannelIndex);
                        foreach (Image ia in chan.Aliases)
                        {
                            if (ia != null)
                            {
                                if (ia.AliasSource == chan)
                                {
                                    FENDEVOManagedInterface.ClearCachedSVImage(ia, 0, 0,false);
                                    aliasImages.Remove(ia);
                                }
                            }
                        }
                        ImagingUtility.DeleteChannel(field, op.ChannelIndex, true);
                    }
                }
                changed = true;
            }

            else if (op.Type == ChannelMaskEventArgs.ChannelMaskEventType.Save)
            {
                // Save and Load pass OptString and the channel and mask indices to the CoreModule
                // file helpers, and leave changed false.
                CoreModule.SaveChannelMaskToFile(op.OptString, field, op.ChannelIndex, op.MaskIndex);
            }

            else if (op.Type == ChannelMaskEventArgs.ChannelMaskEventType.Load)
            {
                CoreModule.LoadChannelMaskFromFile(op.OptString, field, op.ChannelIndex, op.MaskIndex);
            }

            return changed;
        }

        /// <summary>
        /// Marks the images named by the operator's output image pins with the fixed flags,
        /// creating a channel or mask when it is absent. Operand specs come from the step's own
        /// OperandsInfo, keyed by pin name. Each spec is either a FendevoImageOperand or an int
        /// array of channel then mask index, for example {2, -1} for channel 2 itself. The method
        /// always returns true.
        /// </summary>
        public static bool setOutputToFixedFrame(FendevoOp fendevoOp, Field fov, bool isFixedT, bool isFixedZ)
        {
            Hashtable args = fendevoOp.OperandsInfo;
            foreach (OperatorPin p in fendevoOp.op.Inputs)
            {
                if (p.IsOutput)
                {
                    string typeName = p.Type.FullName.Trim(new char[] { '&' });
                    if (typeName != typeof(Image).ToString())
                        continue;//Validation not needed at this point

                    FendevoImageOperand imargs = args[p.Name] as FendevoImageOperand;
                    if (imargs == null && args[p.Name] is int[])
                    {
                        int[] arr = args[p.Name] as int[];
                        imargs = new FendevoImageOperand();
                        imargs.ChannelIndex = arr[0];
                        imargs.MaskIndex = arr[1];
                    }
                    if (imargs != null)
                    {
                        int m = imargs.MaskIndex;
                        Image img = null;
                        // A negative mask index selects the channel itself. Otherwise GetMask
                        // receives m by reference, with the create flag set.
                        if (m < 0)
                        {
                            img = ImagingUtility.GetChannel(fov, imargs.ChannelIndex, true);
                        }
                        else
                        {
                            img = ImagingUtility.GetMask(fov, imargs.ChannelIndex, ref m, true);
                        }
                        if (img != null)
                        {
                            img.IsFixedT = isFixedT;
                            img.IsFixedZ = isFixedZ;
                        }
                    }
                }
            }
            return true;
        }
    }
}
