/*
 * Registers the enhancement and deconvolution recipes with the object manager, collects the
 * enhancement operators and user functions once and caches them, and resolves an operation's
 * stored parameters into a hashtable of operands for one frame. Recipe application builds a
 * string-keyed operand table and hands it to an EnhancementRecipeOperation. That operation's
 * operands are filled by ResolveOpOperands, which turns image pins into aliases through
 * resolveImage and computes variable expressions through computeVariable. Pin limits are computed
 * from equations that refer to image metrics. The recipe frame side builds the operations
 * navigation pane, connects frame events to the frame's operations panel, and handles the menu
 * commands. Shared state is the static instance set by the constructor, the static preview flag,
 * the two operator caches and LastSelectedRecipe, which the selection and removal handlers keep
 * current.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using DravoNia.Imaging;
using DravoNia.Imaging.Interfaces;
using DravoNia.Imaging.Processors;
using DravoNia.Modeling;
using DravoNia.Recipe;
using DravoNia.Utility;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Controls;
using ValbeVio.MainGUI.DotNetBar;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.Views;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.Presentation.Interfaces;
using ValbeVio.Presentation.Support;
using ValbeVio.Presentation.Views;
using ValbeVio.SVEnhancement.Controls;
using ValbeVio.SVEnhancement.Deconvolution;
using ValbeVio.SVEnhancement.ExternalFunctions;
using ValbeVio.SVEnhancement.Recipes;
using ValbeVio.SVEnhancement.ViewModels;
using ValbeVio.SVEnhancement.Views;
using Image = DravoNia.Imaging.Image;

namespace ValbeVio.SVEnhancement
{
    /// <summary>
    /// Module of the image enhancement operations: it owns the FENDEVO operators and the user
    /// functions, the enhancement and deconvolution recipes, and the recipe frame's operation
    /// panels, and resolves an operation's stored parameters into the operands of one frame.
    /// </summary>
    [ModuleAttribute("Enhancement")]
    public class SVEnhancement : SVModule
    {
        /// <summary>Text of the recipe frame's side panel tab holding the operations.</summary>
        public const string EnhancementTag = "Enhancement";

        internal static LogMessenger Msg = new LogMessenger("SVEnhancement");

        /// <summary>
        /// Set by the constructor and null until a module has been constructed; a later
        /// construction replaces it. Static helpers such as addEnhancementOpsPanelToFrame check it
        /// for null before using it.
        /// </summary>
        protected static SVEnhancement instance = null;

        /// <summary>Whether the operation panels preview their result; OnTogglePreview flips it.</summary>
        public static bool preview = true;

        /// <summary>
        /// Cache filled on the first ExtractOps call; ExtractOps hands out copies, so callers
        /// cannot change it.
        /// </summary>
        private List<IOperator> ops;
        /// <summary>
        /// Cache filled on the first ExtractUserOps call, which also loads the definition files.
        /// </summary>
        private List<IOperator> userOps;

        /// <summary>
        /// Key into MainForm's folder and recipe icon lists in RegisterTypes; TreeViewIconsName
        /// also returns it.
        /// </summary>
        protected string treeViewIconsName = "Green";

        public static SVEnhancement Instance
        {
            get { return instance; }
        }

        /// <summary>The recipe the enhancement menu items act on: the last one made or selected in the object explorer.</summary>
        public EnhancementRecipe LastSelectedRecipe { get; set; }

        public override string TreeViewIconsName { get { return treeViewIconsName; } }

        /// <summary>
        /// MainForm.Instance, its object explorer and ObjectManager.Instance must already exist,
        /// because the constructor subscribes to their events at once.
        /// </summary>
        public SVEnhancement()
        {
            instance = this;
            MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.SelectionChanged += new SelectionChangedHandler(HandleSelectionChanged);
            ObjectManager.Instance.ObjectsRemoved += new EventHandler<ObjectsEventArgs>(HandleObjectsRemoved);
        }

        /// <summary>
        /// Only the first selected item is looked at. Selecting anything that is not an enhancement
        /// recipe leaves LastSelectedRecipe unchanged, so it keeps pointing at the earlier recipe.
        /// </summary>
        private void HandleSelectionChanged(ObjectTreeView sender, IModel[] selected, IModel[] deselected)
        {
            if (selected != null && selected.Length > 0 && selected[0] is EnhancementRecipe)
                LastSelectedRecipe = (EnhancementRecipe)selected[0];
        }

        /// <summary>
        /// Clears LastSelectedRecipe when the removed objects include it, so the menu handlers no
        /// longer act on a removed recipe.
        /// </summary>
        private void HandleObjectsRemoved(object sender, ObjectsEventArgs e)
        {
            if (e != null && LastSelectedRecipe != null && Array.IndexOf(e.Objects, LastSelectedRecipe) >= 0)
                LastSelectedRecipe = null;
        }

        /// <summary>
        /// Both recipe types use the same folder and recipe icons and appear in the recipes tree
        /// view.
        /// </summary>
        protected override void RegisterTypes()
        {
            om.Register(typeof(EnhancementRecipe), this,
                MainForm.Instance.FolderIconsList.Images[treeViewIconsName],
                MainForm.Instance.RecipeIconsList.Images[treeViewIconsName],
                MainForm.Instance.SVCellObjectExplorer.RecipesTreeView);
            om.Register(typeof(DeconvolutionRecipe), this,
                MainForm.Instance.FolderIconsList.Images[treeViewIconsName],
                MainForm.Instance.RecipeIconsList.Images[treeViewIconsName],
                MainForm.Instance.SVCellObjectExplorer.RecipesTreeView);
        }

        protected override void Initialize()
        {
            // Routes the main menu's create-function command to OnCreateUserFunction.
            MainForm.Instance.MainMenu.CreateFunction = OnCreateUserFunction;
        }

        #region Operators

        /// <summary>
        /// The FENDEVO operators, read once from their binding classes, one per ID: the row-wise
        /// binding where both classes declare an ID (its Ignore marks the IDs it superseded).
        /// </summary>
        public override List<IOperator> ExtractOps()
        {
            // Order decides precedence. Row-wise operators are added first, then FendevoProcessor
            // operators whose IDs are not in the list yet, then every Sv3D operator without any ID
            // check.
            if (ops == null)
            {
                ops = new List<IOperator>();
                ops.AddRange(RemotingProxyOperator.ExtractOps(typeof(FendevoRowWiseProcessor)));
                // ToList runs the filter before AddRange starts, because the Where lambda reads
                // ops. Adding to ops while that query was still being enumerated would throw
                // "collection was modified".
                ops.AddRange(RemotingProxyOperator.ExtractOps(typeof(FendevoProcessor)).Where(op => !ops.Any(o => o.ID == op.ID)).ToList());
                ops.AddRange(RemotingProxyOperator.ExtractOps(typeof(Sv3D)));
            }
            // A copy, so callers may add to or remove from it without touching the cache.
            return new List<IOperator>(ops);
        }

        /// <summary>These operators and those of the other modules (OpsManager collects them as the modules load).</summary>
        private IEnumerable<IOperator> allOps()
        {
            List<IOperator> own = ExtractOps();
            // Own operators come first, followed by the OpsManager operators not among them.
            // Except compares by the operators' equality and also drops repeats within
            // OpsManager's list.
            return OpsManager.Instance == null ? own : own.Concat(OpsManager.Instance.Ops.Except(own));
        }

        /// <summary>
        /// The plug-in and user functions of the PID and FID files, read once (reading registers
        /// the measurement functions, so it must not run twice).
        /// </summary>
        public override List<IOperator> ExtractUserOps()
        {
            // If loading throws, userOps stays null and the next call tries again. Definitions
            // from the ImageJ path are loaded before those from the user plug-in DLL path.
            if (userOps == null)
            {
                ExternalFunctionIO.Instance.LoadPIDS(GlobalInfo.ImageJFunctionDefinitionPath);
                ExternalFunctionIO.Instance.LoadFIDS(GlobalInfo.UserPluginDLLPath);
                userOps = ExternalFunctionIO.Instance.ExtractOps();
            }
            return new List<IOperator>(userOps);
        }

        /// <summary>The operator with this ID, or null when no operator has it.</summary>
        public IOperator GetOp(Guid id)
        {
            // The module's own and OpsManager's operators are searched first, so an ID that is
            // also a user function resolves to the non-user operator. The first lookup that
            // reaches the user functions triggers their loading.
            IOperator op = allOps().FirstOrDefault(o => o.ID == id) ?? ExtractUserOps().FirstOrDefault(o => o.ID == id);
            if (op == null)
            {
                Msg.Warning("No enhancement operator has the ID {0}.", id);
            }
            return op;
        }

        #endregion

        #region Data Management

        public override bool IsBuildable(Type type)
        {
            return type == typeof(EnhancementRecipe) || type == typeof(DeconvolutionRecipe);
        }

        public override IModel BuildDefault(Type type)
        {
            if (type == typeof(EnhancementRecipe))
            {
                EnhancementRecipe recipe = new EnhancementRecipe();
                // Numbered from the current count: with two enhancement recipes in the object
                // manager, the new one is named "Enhancement Procedure 3".
                recipe.Name = "Enhancement Procedure " + (om.GetObjectCount(typeof(EnhancementRecipe)) + 1);
                return recipe;
            }
            if (type == typeof(DeconvolutionRecipe))
            {
                DeconvolutionRecipe recipe = new DeconvolutionRecipe();
                recipe.Name = "Deconvolution Procedure " + (om.GetObjectCount(typeof(DeconvolutionRecipe)) + 1);
                return recipe;
            }
            return null;
        }

        public override IView GetObjectView(IModel m, Type viewType)
        {
            // Compares the view type's simple Name, not its full name. CanGetObjectView makes the
            // same test, so the two must be changed together.
            if (m is EnhancementRecipe && (viewType == null || viewType.Name == "EnhancementRecipeFrame"))
            {
                return new EnhancementRecipeFrame((EnhancementRecipe)m);
            }
            // Deconvolution recipes and other views fall through to the base module.
            return base.GetObjectView(m, viewType);
        }

        public override bool CanGetObjectView(IModel m, Type viewType)
        {
            return m is EnhancementRecipe && (viewType == null || viewType.Name == "EnhancementRecipeFrame");
        }

        public override void RegisterRecipeViewModels(IRecipeViewModelFactory viewModelFactory)
        {
            // The factory argument is not used; each enhancement recipe is wrapped directly in its
            // own view model.
            viewModelFactory.RegisterType<EnhancementRecipe>((toWrap, factory) => new EnhancementRecipeViewModel((EnhancementRecipe)toWrap));
        }

        public override void RegisterRecipeViews(RecipeViewFactory viewFactory)
        {
            viewFactory.RegisterTemplate<EnhancementRecipeViewModel>(WPFUtil.createViewModelTemplate(typeof(EnhancementRecipeViewModel), typeof(EnhancementRecipeView)));
        }

        #endregion

        #region Recipe Management

        /// <summary>
        /// Enhancement recipes run without copying operations to the panel, with no variables and
        /// outside edit mode. Deconvolution recipes go to Deconvolution.ApplyRecipe, which only
        /// logs that the recipe is not supported.
        /// </summary>
        public override void Apply(IRecipe recipe, Field[] inputs, bool asyncMode, IJobController jobController, CancelEventArgs cea)
        {
            if (recipe is EnhancementRecipe)
            {
                Apply((EnhancementRecipe)recipe, inputs, asyncMode, jobController, false, null, cea, false);
            }
            else if (recipe is DeconvolutionRecipe)
            {
                Deconvolution.Deconvolution.ApplyRecipe((DeconvolutionRecipe)recipe, inputs);
            }
            else
            {
                base.Apply(recipe, inputs, asyncMode, jobController, cea);
            }
        }

        /// <summary>
        /// Runs the recipe's operations on the fields through its recipe operator, over the range
        /// in the recipe's "Recipe Apply Range" tag (all of each field without one). With
        /// copyOverOperations the operations are also added to the active frame's operation panel.
        /// </summary>
        public void Apply(EnhancementRecipe recipe, Field[] inputs, bool asyncMode, IJobController jobController,
            bool copyOverOperations, Hashtable variableTable, CancelEventArgs cea, bool inEditMode)
        {
            if (recipe == null) throw new ArgumentNullException("recipe");
            EnhancementRecipeOperation operation = new EnhancementRecipeOperation(recipe);
            // EnhancementRecipeOperation reads its inputs from this table by these string keys, so
            // the keys must match what it expects.
            Hashtable operands = new Hashtable();
            // Null when there is no main form, for example when the module runs without the GUI.
            operands["ActiveFrame"] = MainForm.Instance == null ? null : MainForm.Instance.ActiveRecognitionFrame;
            operands["Inputs"] = inputs;
            // Null arguments are replaced by harmless defaults (a dummy job controller, an empty
            // variable table, fresh cancel args), so the operation never receives nulls for them.
            operands["jobController"] = jobController ?? new DummyJobController();
            operands["copyOverOperations"] = copyOverOperations;
            operands["variableTable"] = variableTable ?? new Hashtable();
            operands["CancelEventArgs"] = cea ?? new CancelEventArgs();
            operands["inEditMode"] = inEditMode;
            operation.Invoke(operands);
        }

        /// <summary>
        /// Loads the variables stored for frame (t, z) into the table, over any of the same name.
        /// </summary>
        public static void setupVariableHashtableForZT(Hashtable variableTable, RecipeVariableStore store, int t, int z)
        {
            // Does nothing when either argument is null. A variable with no value at this frame is
            // skipped, so a value already in the table under that name stays.
            if (variableTable == null || store == null) return;
            foreach (string name in store.GetVariableNames())
            {
                // The store takes t before z, while the method's own parameters are (t, z) in the
                // same order.
                object value = store.GetVariable(name, t, z);
                if (value != null)
                {
                    variableTable[name] = value;
                }
            }
        }

        #endregion

        #region Operands

        public static bool ResolveOpOperands(Field field, Dictionary<OperatorPin, Image> previews, FendevoOp fendevoOp,
            Hashtable operands, int z, int t, Hashtable variables)
        {
            // Passes no active image, so an input image pin with a negative channel index resolves
            // to null and the whole call returns false. The range defaults to all of the field.
            return ResolveOpOperands(field, null, previews, fendevoOp, operands, z, t, field == null ? null : ZTRange.GetRange(field), variables);
        }

        public static bool ResolveOpOperands(Field field, Dictionary<OperatorPin, Image> previews, FendevoOp fendevoOp,
            Hashtable operands, int z, int t, ZTRange range, Hashtable variables)
        {
            // Same as above but with an explicit range, still without an active image.
            return ResolveOpOperands(field, null, previews, fendevoOp, operands, z, t, range, variables);
        }

        /// <summary>
        /// Puts into operands, keyed by pin, the value of every input pin of the operation for frame
        /// (z, t) of the field: the field itself, the channel or mask image of an image parameter
        /// (created for an output; the preview image of an output pin when previews holds one; the
        /// active image for an input with no channel), the alias of that image over the frame (over
        /// the whole range on an axis the operator does not iterate, at the parameter's T offset),
        /// a variable's value computed from the variables, or the stored value. False when a pin
        /// cannot be resolved.
        /// </summary>
        public static bool ResolveOpOperands(Field field, Image activeImage, Dictionary<OperatorPin, Image> previews,
            FendevoOp fendevoOp, Hashtable operands, int z, int t, ZTRange range, Hashtable variables)
        {
            // Returns false before writing anything. Once pins are being processed, a failure
            // partway through leaves the operands of the earlier pins in the table.
            if (field == null || fendevoOp == null || fendevoOp.op == null || operands == null)
            {
                return false;
            }
            if (range == null)
            {
                range = ZTRange.GetRange(field);
            }
            if (variables == null)
            {
                variables = new Hashtable();
            }
            fendevoOp.updateFormat();

            // A null IterateDims means the operator steps through both Z and T. Otherwise the
            // letters are matched case-insensitively: "XYZ" iterates Z but not T, so its image
            // aliases span the whole T range.
            string dims = fendevoOp.op.IterateDims;
            bool iterateZ = dims == null || dims.ToUpper().Contains("Z");
            bool iterateT = dims == null || dims.ToUpper().Contains("T");

            foreach (OperatorPin pin in fendevoOp.op.Inputs)
            {
                Type type = pin.SimpleType;
                if (type == typeof(Field))
                {
                    operands[pin] = field;
                    continue;
                }
                if (type == typeof(Image))
                {
                    // One image pin that cannot be resolved fails the whole operation.
                    Image image = resolveImage(field, activeImage, previews, fendevoOp, pin, z, t, range, iterateZ, iterateT, variables);
                    if (image == null)
                    {
                        return false;
                    }
                    operands[pin] = image;
                    continue;
                }

                string pinName = pin.Name.ToLower();
                if (type == typeof(int) && (pinName == "t" || pinName == "z"))
                {
                    // Images are aliases that start at the frame being processed.
                    operands[pin] = 0;
                    continue;
                }
                // With range T 0..9 and an operator that does not iterate T, tlen is 10. With an
                // operator that iterates T, it is 1, because each call sees a single-frame alias.
                if (type == typeof(int) && (pinName == "tlen" || pinName == "zlen"))
                {
                    bool isT = pinName == "tlen";
                    operands[pin] = (isT ? iterateT : iterateZ) ? 1 : (isT ? range.T.Count : range.Z.Count);
                    continue;
                }

                // Read before the output check, but output-only pins never use it.
                object value = fendevoOp.GetParameter(pin);
                if (pin.IsOutput && !pin.IsInput)
                {
                    // Output-only pins start from the type's default: 0 for int, false for bool,
                    // null for reference types.
                    operands[pin] = type.IsValueType ? Activator.CreateInstance(type) : null;
                    continue;
                }
                // The stored value of a variable pin must be the expression string; the cast
                // throws for any other type. String pins keep their text unchanged.
                if (fendevoOp.IsVariable(pin) && type != typeof(string))
                {
                    object computed;
                    if (!computeVariable((string)value, type, variables, out computed))
                    {
                        Msg.Debug("Variable expression '{0}' of {1} could not be computed.", value, pin.Name);
                        return false;
                    }
                    value = computed;
                }
                operands[pin] = value;
            }
            return true;
        }

        private static Image resolveImage(Field field, Image activeImage, Dictionary<OperatorPin, Image> previews, FendevoOp fendevoOp,
            OperatorPin pin, int z, int t, ZTRange range, bool iterateZ, bool iterateT, Hashtable variables)
        {
            Image preview;
            // A preview image is used only for output pins, so input pins always read the field's
            // data.
            if (pin.IsOutput && previews != null && previews.TryGetValue(pin, out preview))
            {
                return preview;
            }

            FendevoImageOperand operand = fendevoOp.GetParameter(pin) as FendevoImageOperand;
            // A parameter that is missing or not an image operand makes the pin fail.
            if (operand == null)
            {
                return null;
            }

            Image image;
            int maskIndex = operand.MaskIndex;
            // A negative channel index means "the active image" for inputs. An output with no
            // channel gets null and fails.
            if (operand.ChannelIndex < 0)
            {
                image = pin.IsOutput ? null : activeImage;
            }
            else if (maskIndex >= 0)
            {
                // Inputs only look up an existing mask. Outputs use the by-ref overload with its
                // flag set.
                image = pin.IsOutput ? ImagingUtility.GetMask(field, operand.ChannelIndex, ref maskIndex, true)
                                     : ImagingUtility.GetMask(field, operand.ChannelIndex, maskIndex);
            }
            else
            {
                image = ImagingUtility.GetChannel(field, operand.ChannelIndex, pin.IsOutput);
            }
            // An image that is already an alias is returned unchanged, so no T offset or frame
            // narrowing is applied to it.
            if (image == null || image.IsAlias)
            {
                return image;
            }

            int frameT = t;
            if (operand.IsOffset)
            {
                int offset;
                string offsetVariable = operand.TOffset.Variable;
                // Uses the variable offset only when it computes to an int. If it does not, the
                // code falls back to the operand's fixed mapping without logging.
                if (!String.IsNullOrEmpty(offsetVariable) && tryComputeInt(offsetVariable, variables, out offset))
                {
                    frameT = operand.MapVariableT(t, range.T.Min, range.T.Max, 1, offset);
                }
                else
                {
                    frameT = operand.MapT(t, range.T.Min, range.T.Max);
                }
            }
            // Keeps the frame inside the image: with Span 5, a mapped frame of 7 becomes 4 and -1
            // becomes 0. Span 0 clamps to 0.
            frameT = MathUtil.Clamp(frameT, 0, Math.Max(0, image.Span - 1));
            int frameZ = MathUtil.Clamp(z, 0, Math.Max(0, image.Depth - 1));

            // A non-iterated axis covers the requested range cut to the image. For example, range
            // Z 0..20 on an image of Depth 10 gives 0..9.
            Range zRange = iterateZ ? Range.GetPointRange(frameZ) : Range.GetIntersection(range.Z, new Range(0, image.Depth - 1));
            Range tRange = iterateT ? Range.GetPointRange(frameT) : Range.GetIntersection(range.T, new Range(0, image.Span - 1));
            return image.CreateAlias(new ZTRange(zRange, tRange));
        }

        private static bool tryComputeInt(string expression, Hashtable variables, out int value)
        {
            object computed;
            bool ok = computeVariable(expression, typeof(int), variables, out computed);
            // The cast is safe because computeVariable stores an int for typeof(int); the value is
            // 0 on failure.
            value = ok ? (int)computed : 0;
            return ok;
        }

        /// <summary>
        /// Computes a variable expression (e.g. "[threshold] * 2") with the variables and converts
        /// the result to the pin's type.
        /// </summary>
        private static bool computeVariable(string expression, Type type, Hashtable variables, out object value)
        {
            value = null;
            string result;
            if (String.IsNullOrWhiteSpace(expression))
            {
                return false;
            }
            // A bare variable name is turned into a reference: "threshold" becomes "[threshold]"
            // when the table has that key. Hashtable keys are case-sensitive here.
            if (variables.ContainsKey(expression))
            {
                expression = "[" + expression + "]";
            }
            // Failure of the formula itself gives false without logging.
            if (!FormulaUtil.TryParseAndCompute(expression, out result, variables))
            {
                return false;
            }
            try
            {
                if (type.IsEnum)
                {
                    // Ignores case and also accepts a numeric string as the underlying value.
                    value = Enum.Parse(type, result, true);
                }
                else if (type == typeof(bool))
                {
                    double number;
                    // A numeric result is true when not zero ("0.0" is false, "2" is true).
                    // Otherwise the result must be "true" or "false" in any case.
                    value = double.TryParse(result, out number) ? number != 0 : bool.Parse(result);
                }
                else if (type == typeof(int))
                {
                    // Math.Round rounds halves to even, so 2.5 gives 2 and 3.5 gives 4.
                    // double.Parse uses the current culture.
                    value = (int)Math.Round(double.Parse(result));
                }
                else
                {
                    // Any other pin type is converted from the double; a type that cannot take a
                    // double throws and ends in the catch.
                    value = Convert.ChangeType(double.Parse(result), type);
                }
                return true;
            }
            catch (Exception x)
            {
                // Format, overflow and cast errors are logged only at debug level and give false.
                Msg.Debug(x);
                return false;
            }
        }

        #endregion

        #region Constraints

        /// <summary>
        /// Matches an image index and a metric name, allowing spaces around the colon, as in "0 :
        /// Width".
        /// </summary>
        private static readonly Regex imageMetric = new Regex(@"(\d+)\s*:\s*([A-Za-z]+)");

        /// <summary>
        /// The pin's constraints, with its equations computed against the images: "N:Metric"
        /// stands for the metric (Width, Height, Area, Depth, TimeSpan, Intensity) of image N, e.g.
        /// ".10 * 0:Area". An equation that cannot be computed keeps the pin's own value.
        /// </summary>
        public static InputAttribute ParseInputConstraints(OperatorPin input, IImage[] images)
        {
            // Starts from the pin's own attributes; only min, max and default are then replaced,
            // each computed independently.
            InputAttribute attr = input.GetInputAttributes();
            attr.MinValue = computeConstraint(input.MinValueEquation, images, input.MinValue);
            attr.MaxValue = computeConstraint(input.MaxValueEquation, images, input.MaxValue);
            attr.DefaultValue = computeConstraint(input.DefaultValueEquation, images, input.DefaultValue);
            return attr;
        }

        /// <summary>The constraints of an operator's parameter for a field's channels and masks.</summary>
        public static InputAttribute ParseParameterConstraints(IOperator op, OperatorPin pin, IImage[] channelsAndMasks)
        {
            if (op == null || pin == null) throw new ArgumentNullException(op == null ? "op" : "pin");
            // Null images become an empty array, so every "N:Metric" reference fails and the pin's
            // own values are kept.
            return ParseInputConstraints(pin, channelsAndMasks ?? new IImage[0]);
        }

        private static double computeConstraint(string equation, IImage[] images, double fallback)
        {
            if (String.IsNullOrWhiteSpace(equation))
            {
                return fallback;
            }
            bool resolved = true;
            // For example, ".10 * 0:Area" with image 0 of 512 x 512 becomes ".10 * 262144" and
            // computes to 26214.4.
            string expression = imageMetric.Replace(equation, match =>
            {
                int index = int.Parse(match.Groups[1].Value);
                Image image = images != null && index < images.Length ? images[index] as Image : null;
                double metric;
                if (image == null || !tryGetMetric(image, match.Groups[2].Value, out metric))
                {
                    // Putting "0" in still lets the replacement continue, but the false flag makes
                    // the whole equation fall back.
                    resolved = false;
                    return "0";
                }
                // Invariant culture keeps a dot as the decimal separator in the formula text.
                return metric.ToString(System.Globalization.CultureInfo.InvariantCulture);
            });
            string result;
            double value;
            if (resolved && FormulaUtil.TryParseAndCompute(expression, out result) && double.TryParse(result, out value))
            {
                return value;
            }
            return fallback;
        }

        private static bool tryGetMetric(Image image, string metric, out double value)
        {
            switch (metric.ToLower())
            {
                case "width": value = image.Width; return true;
                case "height": value = image.Height; return true;
                // Casting before multiplying keeps large images from overflowing int.
                case "area": value = (double)image.Width * image.Height; return true;
                case "depth": value = image.Depth; return true;
                case "timespan": value = image.Span; return true;
                // 2 ^ Precision - 1, for example 4095 for 12-bit images.
                case "intensity": value = Math.Pow(2, image.Precision) - 1; return true;
                default: value = 0; return false;
            }
        }

        #endregion

        #region Recipe frame

        /// <summary>
        /// Gives the frame its operations panel (image folder hidden when asked) and the panel's
        /// operations list in the side panel.
        /// </summary>
        public static EnhancementOpsPanel addEnhancementOpsPanelToFrame(EnhancementRecipeFrame frame, bool hideFolder)
        {
            if (frame == null) throw new ArgumentNullException("frame");
            EnhancementOpsPanel panel = new EnhancementOpsPanel(hideFolder);
            // Set before HookUpHandlers, because opsPanelOf falls back to ConfigTabControl when
            // the frame has no EnhancementOpsPanel.
            frame.ConfigTabControl = panel;
            if (Instance != null)
            {
                Instance.HookUpHandlers(frame);
            }
            return panel;
        }

        /// <summary>Records an operation that ran in the frame's operations panel.</summary>
        public static void addEnhancementOp(RecognitionFrame frame, string text, string iconName, object operation)
        {
            EnhancementOpsPanel panel = frame == null ? null : frame.ConfigTabControl as EnhancementOpsPanel;
            // Frames without an operations panel, and null operations, are ignored.
            if (panel == null || operation == null)
            {
                return;
            }
            Msg.Debug("Recording {0} ({1})", text, iconName);
            if (operation is FendevoOp)
            {
                panel.AddOp((FendevoOp)operation);
            }
            else if (operation is ChannelMaskColorChangeEventArgs)
            {
                panel.HandleChannelMaskColorChanged(frame, (ChannelMaskColorChangeEventArgs)operation);
            }
            else if (operation is EventArgs)
            {
                panel.HandleImageOperation((EventArgs)operation);
            }
        }

        /// <summary>Shows (or takes away) the frame's operations list in its side panel.</summary>
        public void ToggleFramesEnhancementSidePanel(EnhancementRecipeFrame frame, bool show)
        {
            EnhancementOpsPanel panel = opsPanelOf(frame);
            // A null frame gives a null panel, so RightSidePanel is never read on null.
            if (panel == null || frame.RightSidePanel == null || panel.ActiveNavPane == null)
            {
                return;
            }
            // Hiding sets the tab's content to null instead of removing the tab name.
            frame.RightSidePanel[EnhancementTag] = show ? panel.ActiveNavPane : null;
            if (show)
            {
                frame.RightSidePanel.SelectedTabName = EnhancementTag;
            }
            frame.RightSidePanelExpanded = show;
        }

        /// <summary>
        /// Connects the frame's operations list and image events to its operations panel: a click
        /// on an operation opens it in the panel, channel and mask changes are recorded.
        /// </summary>
        public void HookUpHandlers(EnhancementRecipeFrame frame)
        {
            EnhancementOpsPanel panel = opsPanelOf(frame);
            if (panel == null)
            {
                return;
            }
            if (panel.ActiveNavPane != null)
            {
                // The tag lets handleNavPaneItemClick find the panel from the sender alone.
                panel.ActiveNavPane.Tag = panel;
                // Unsubscribing first means repeated calls for the same frame leave a single
                // subscription per event.
                panel.ActiveNavPane.ItemClick -= handleNavPaneItemClick;
                panel.ActiveNavPane.ItemClick += handleNavPaneItemClick;
            }
            if (frame.Viewer != null)
            {
                frame.Viewer.TabItemRenamed -= handleImageOperation;
                frame.Viewer.TabItemRenamed += handleImageOperation;
                frame.Viewer.ChannelMaskAdded -= handleImageOperation;
                frame.Viewer.ChannelMaskAdded += handleImageOperation;
                frame.Viewer.ChannelMaskRemoved -= handleImageOperation;
                frame.Viewer.ChannelMaskRemoved += handleImageOperation;
            }
        }

        private void handleImageOperation(object sender, EventArgs e)
        {
            // The frame is found through the sender's parent form; a sender that is not a Control,
            // or not inside an enhancement frame, is ignored.
            EnhancementOpsPanel panel = opsPanelOf(MainForm.GetParentForm(sender as Control) as EnhancementRecipeFrame);
            if (panel != null)
            {
                panel.HandleImageOperation(e);
            }
        }

        private static EnhancementOpsPanel opsPanelOf(EnhancementRecipeFrame frame)
        {
            if (frame == null)
            {
                return null;
            }
            // The frame's own EnhancementOpsPanel takes precedence over the config tab control.
            return frame.EnhancementOpsPanel ?? frame.ConfigTabControl as EnhancementOpsPanel;
        }

        private void handleNavPaneItemClick(object sender, EventArgs e)
        {
            NavigationPaneEx navPane = sender as NavigationPaneEx;
            NavigationPaneClickArgs args = e as NavigationPaneClickArgs;
            EnhancementOpsPanel panel = navPane == null ? null : navPane.Tag as EnhancementOpsPanel;
            // Clicks that do not come with NavigationPaneClickArgs are ignored; a NavPanel of
            // another type is passed on as null.
            if (panel != null && args != null)
            {
                panel.HandleNavPaneClicked(args.NavPanel as FendevoOpParamsPanel, args.ClickedItem);
            }
        }

        /// <summary>
        /// Builds the operations list: one button per operation group (its operations as sub
        /// items, each tagged with its operator) in the advanced bar, the standard operations split
        /// into image enhancement and mask refinement, and the user functions in their own bar.
        /// </summary>
        public NavigationPaneEx createNavPane(bool showAsSinglePanel)
        {
            NavigationPaneEx navPane = new NavigationPaneEx();
            // The advanced bar gets every shown operator, and each one also appears in exactly one
            // of the next two bars, split on the post-processing category.
            List<IOperator> shown = allOps().Where(isShown).ToList();
            addGroups(navPane, navPane.AdvancedNavBar, shown);
            addGroups(navPane, navPane.ImageEnhancementNavBar, shown.Where(op => op.Category != "PostProcessingCategory"));
            addGroups(navPane, navPane.MaskRefinementNavBar, shown.Where(op => op.Category == "PostProcessingCategory"));
            addGroups(navPane, navPane.UserFuncNavBar, ExtractUserOps().Where(isShown));
            navPane.ShowAsSinglePanel = showAsSinglePanel;
            return navPane;
        }

        private static bool isShown(IOperator op)
        {
            // Ignored operators are never shown; support-only ones are shown only under a support
            // license.
            return !op.Ignore && (!op.SupportOnly || Settings.IsSupportLicensed);
        }

        private void addGroups(NavigationPaneEx navPane, NavigationBar navBar, IEnumerable<IOperator> operators)
        {
            // Operators without a group go under "Misc". Groups are listed in order of first
            // appearance and operators sorted by name.
            foreach (IGrouping<string, IOperator> group in operators.GroupBy(op => op.Group ?? "Misc"))
            {
                // The bar name prefix keeps a group's button name distinct across bars; operator
                // items are named by ID, so the same operator has the same item name in every bar.
                ButtonItem groupItem = new ButtonItem(navBar.Name + "." + group.Key, group.Key);
                groupItem.Image = opsImage(group.Key + "Group.ico");
                foreach (IOperator op in group.OrderBy(o => o.Name))
                {
                    ButtonItem opItem = new ButtonItem(op.ID.ToString(), String.IsNullOrEmpty(op.SubName) ? op.Name : op.Name + " " + op.SubName);
                    opItem.Tag = op;
                    opItem.Tooltip = op.Description;
                    ProxyOperator proxy = op as ProxyOperator;
                    // Proxy operators take their icon from the binding method's name, the others
                    // from the operator name; a missing icon leaves the image null.
                    opItem.Image = opsImage((proxy != null ? proxy.BindingMethod : op.Name) + ".ico");
                    groupItem.SubItems.Add(opItem);
                }
                navPane.AddNavigationButton(groupItem, navBar);
                // A click reaches the host only through a panel whose parent item is the group.
                navPane.AddNavigationPanePanel(new FendevoOpParamsPanel() { ParentItem = groupItem });
            }
        }

        private System.Drawing.Image opsImage(string key)
        {
            DesignForm form = designForm as DesignForm;
            // Null when the design form is not a DesignForm or has no image under that key.
            return form == null || !form.opsImageList.Images.ContainsKey(key) ? null : form.opsImageList.Images[key];
        }

        /// <summary>Saves the panel's operations to its recipe (over it when forced).</summary>
        public void doSaveOps(EnhancementOpsPanel opsPanel, bool forceOverride)
        {
            if (opsPanel == null) throw new ArgumentNullException("opsPanel");
            // The first argument is always true here, and forceOverride is passed through as
            // given.
            opsPanel.SaveOperations(true, forceOverride);
        }

        #endregion

        #region Menu handlers

        /// <summary>Builds a new enhancement recipe and opens it in a recipe frame.</summary>
        public void OnNewEnhancementRecipe()
        {
            EnhancementRecipe recipe = (EnhancementRecipe)BuildDefault(typeof(EnhancementRecipe));
            // Importing before anything else makes the next default name count this recipe and
            // lets the explorer show it.
            om.Import(recipe);
            LastSelectedRecipe = recipe;
            ViewManager.Instance.Display(recipe);
        }

        /// <summary>Applies the last selected enhancement recipe to the selected fields.</summary>
        public void OnApplyEnhancementRecipe()
        {
            if (LastSelectedRecipe == null)
            {
                Msg.Error("No enhancement procedure is selected.");
                return;
            }
            Field[] fields = MainForm.GetSelectedFields();
            if (fields == null || fields.Length == 0)
            {
                Msg.Error("Please select the field(s) to be processed.");
                return;
            }
            // Runs synchronously with a dummy job controller and fresh cancel args.
            ApplyByOwner(LastSelectedRecipe, fields, false, new DummyJobController(), new CancelEventArgs());
        }

        /// <summary>Opens the user function creator.</summary>
        public void OnCreateUserFunction()
        {
            // Shown modally over the main form and disposed when it closes.
            using (Controls.UserFunctionCreation.UserFunctionCreator creator = new Controls.UserFunctionCreation.UserFunctionCreator())
            {
                creator.ShowDialog(MainForm.Instance);
            }
        }

        public void OnTogglePreview()
        {
            // One static flag shared by every operations panel.
            preview = !preview;
        }

        #endregion
    }
}
