namespace ValbeVio.SVEnhancement.Recipes
{
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Windows;

    using MainGUI.Modules;

    using DravoNia.Imaging;
    using DravoNia.Modeling;
    using DravoNia.Recipe;
    using DravoNia.Recipe.Interface;
    using DravoNia.Recipe.Models;
    using DravoNia.Utility;
    using ValbeVio.MainGUI.Views.Imaging;

    /// <summary>
    /// This recipe can be used to enhance images. The FendevoOps are based off of OpenCV operations. The FendevoOps are
    /// enhanced by being able to be parameterized.  The pull down menu simply lists FendevoOps available while other
    /// required inputs are typically set in the teaching dialog of this recipe.
    /// </summary>
    [Serializable]
    [DravoNia.Modeling.ModelAttribute(Name = "Enhancement Procedure")]
    public class EnhancementRecipe
        : RecipeBase, IRevertible, ISerializable, IUpdatableRecipe, ITemplateRecipe
    {
        public EnhancementRecipe()
        {
            // These are null-coalescing checks because the pin fields have no initializers.
            input = input ?? new Dictionary<Guid, RecipeInputPin>();
            output = output ?? new Dictionary<Guid, RecipeOutputPin>();
        }

        public EnhancementRecipe(EnhancementRecipe toCopy)
            : base(toCopy)
        {
            CopyFrom(toCopy);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EnhancementRecipe" /> class from serialized data.
        /// </summary>
        /// <param name="info">The serialization information.</param>
        /// <param name="context">The context.</param>
        public EnhancementRecipe(SerializationInfo info, StreamingContext context)
        {
            SetObjectData(info, context);
        }

        #region Pin variables
        [NonSerialized]
        private Dictionary<Guid, RecipeInputPin> input;

        [NonSerialized]
        protected Dictionary<Guid, RecipeOutputPin> output;
        #endregion

        // Serialization Keys
        private const string OLD_OPS_SERIALIZED_KEY = "opsSequence";
        private const string NEW_OPS_SERIALIZED_KEY = "NewOps";
        private const string INPUT_PINS_SERIALIZED_KEY = "InputPins";
        private const string OUTPUT_PINS_SERIALIZED_KEY = "OutputPins";

        #region Fields

        /// <summary>
        /// CAUTION: The Serialized version must match in for any recipe class
        /// This class takes care of the updating in SetObjectData and GetObjectData, you should be microaware of when you serialize this class
        /// and keep backwards compatibility
        /// </summary>
        [OptionalField]
        private List<FendevoOp> operations = new List<FendevoOp>();

        /// <summary>
        /// Read-only access to the opsSequence
        /// </summary>
        [NonSerialized]
        private ReadOnlyCollection<FendevoOp> readonlyOperations;
        public ReadOnlyCollection<FendevoOp> OpsSequence
        {
            get
            {
                // The wrapper is created once around the current list instance and reflects later
                // changes to that list.
                if (readonlyOperations == null)
                    readonlyOperations = new ReadOnlyCollection<FendevoOp>(operations);
                return readonlyOperations;
            }
        }

        /// <summary>
        /// Sequence of alternative operations. These are operations that have been parameterized
        /// in between some delimiters.
        /// </summary>
        [ModelProperty]
        public ArrayList AltOpsSequence
        {
            get
            {
                return altOpsSequence;
            }
            set
            {
                // Null becomes an empty list, so readers never have to check for null.
                if (value == null)
                {
                    altOpsSequence = new ArrayList();
                }
                else
                {
                    altOpsSequence = value;
                }
            }
        }

        // Used to hold alternative operations ( < CALIBRATE >, < TEMPLATE_MATCH_IMAGE >
        // < TEACH > and < TEACH_MULTIPLE_GROUPS > ). [FT:32]
        protected ArrayList altOpsSequence = new ArrayList();

        /// <summary>
        /// Training set.  This may be used by update functions to find a "best fit".
        /// </summary>
        [NonSerialized]
        private FieldList learningSet;

        [OptionalField]
        protected OffsetInfo singleFrameOffset;

        [ModelProperty]
        public OffsetInfo SingleFrameOffset
        {
            get { return singleFrameOffset; }
            set { singleFrameOffset = value; }
        }

        // The annotation drawn on the image
        protected string annotation;

        /// <summary>
        /// Capable of being wizard/HoneyBee auto updated or not
        /// </summary>
        [OptionalField]
        protected bool isUpdatable = false;

        /// <summary>
        /// Indicates this recipe was created by a wizard and can have its behavior properly cancelled by it
        /// </summary>
        [OptionalField]
        protected bool isWizardRecipe = false;

        /// <summary>
        /// Whether this template recipe can be disabled.
        /// </summary>
        [OptionalField]
        protected bool templateCanBeDisabled = false;

        /// <summary>
        /// Whether a template recipe can be duplicated by the user.  Only recipes with this set to
        /// true are packaged with the template.
        /// </summary>
        [OptionalField]
        protected bool templateCanBeDuplicated = false;

        /// <summary>
        /// Whether this recipe will be updated from scratch (capture new image, enter new user parameters).
        /// </summary>
        [OptionalField]
        private bool updateFromScratch = false;

        /// <summary>
        /// this flag indicates whether or not float up params needs to be enabled
        /// </summary>
        [OptionalField]
        protected bool templateEnabled = true;

        /// <summary>
        /// used to differentiate between templates built from different applications
        /// </summary>
        [OptionalField]
        protected string applicationName = "";

        #endregion

        /// <summary>
        /// Captures additional teaching data to be serialized. This is populated on deserialize, but if this recipe
        /// object is cloned before the deserialize data is deserialized, the data won't be lost (but learningSet won't
        /// be initialized). We do this so that when EzTrainingDataCache.SaveRecipeForUpdate is invoked, the serialized
        /// data isn't lost in the cloning process.
        /// </summary>
        [NonSerialized]
        private byte[] serializedLearningData = null;

        /// <summary>
        /// This recipe does not create objects.
        /// </summary>
        public override bool CreatesObjects
        {
            get { return false; }
        }

        /// <summary>Copies all data members from toCopy into this recipe (similar to clone) but without changing any 
        /// of this recipe's property associations, i.e. Pins and RecipeList.ParentProperty are preserved.</summary>
        public void CopyFrom(EnhancementRecipe toCopy)
        {
            // Without this guard, copying onto itself would clear operations and altOpsSequence
            // and then copy from the emptied lists.
            if (toCopy == this)
                return;

            operations.Clear();
            altOpsSequence.Clear();

            name = toCopy.Name;
            modified = toCopy.Modified;
            singleFrameOffset = (toCopy.singleFrameOffset == null) ? null : (OffsetInfo)toCopy.singleFrameOffset.Clone();

            // CRITICAL: This must make deep copies of the lists (with references to the same objects)
            operations.AddRange(toCopy.OpsSequence.Select(op => new FendevoOp(op)));

            altOpsSequence = new System.Collections.ArrayList();
            // Alternatives may hold FendevoOp items, raw IOperator items, or other objects. FendevoOp
            // items are cloned, IOperator items are wrapped in a new FendevoOp, and anything else is
            // shared by reference.
            foreach (object op in toCopy.AltOpsSequence)
            {
                object copy;
                if (op is FendevoOp)
                    copy = ((FendevoOp)op).Clone();
                else if (op is IOperator)
                    copy = new FendevoOp((IOperator)op);
                else
                    copy = op;
                altOpsSequence.Add(copy);
            }

            // The template flags are assigned straight to the fields. This bypasses the
            // TemplateEnabled and TemplateCanBeDisabledByUser setters, so a disabled,
            // non-disableable template is copied exactly as it is.
            isWizardRecipe = toCopy.isWizardRecipe;
            isUpdatable = toCopy.isUpdatable;
            templateCanBeDuplicated = toCopy.TemplateCanBeDuplicatedByUser;
            templateCanBeDisabled = toCopy.TemplateCanBeDisabledByUser;
            templateEnabled = toCopy.TemplateEnabled;
            annotation = toCopy.annotation;
            applicationName = toCopy.applicationName;
            updateFromScratch = toCopy.updateFromScratch;

            input = new Dictionary<Guid, RecipeInputPin>(toCopy.input);
            output = new Dictionary<Guid, RecipeOutputPin>(toCopy.output);
        }

        /// <summary>
        /// Needed for user parameters to show in Backup Wizard
        /// </summary>
        public override IList UserParametizedOp
        {
            get
            {
                List<FendevoOp> uops = new List<FendevoOp>(1);
                FendevoOp param = GetParameterizedOp();
                if (param != null)
                {
                    uops.Add(param);
                }

                return uops;
            }

            // Assignments are ignored. The list is always derived from the operations.
            set
            {

            }
        }

        /// <summary>
        /// Returns the display name and value of each parameterized input of the first
        /// parameterized op. The result is empty when there is none. "Selected Op" is added only
        /// when there is more than one alternative to choose from.
        /// </summary>
        public IDictionary UserParametizedValues()
        {
            Dictionary<String, String> dict = new Dictionary<String, String>();
            //return the parameters of a user parameterized operation in an order defined
            //by the user when the operation was parameterized using the parameterize operation
            //widget.
            FendevoOp param = GetParameterizedOp();
            if (param == null)
                return dict;

            if (altOpsSequence != null && altOpsSequence.Count > 1)
            {
                dict["Selected Op"] = param.op.Name;
            }

            foreach (OperatorPin pin in param.op.Inputs)
            {
                if (param.IsParameterized(pin))
                {
                    ValbeVio.SVEnhancement.DataModels.ParameterMetaData metadata = param.GetMetaData(pin);

                    // Set DisplayName
                    string name = !string.IsNullOrWhiteSpace(metadata.DisplayName) ? metadata.DisplayName : (!string.IsNullOrWhiteSpace(pin.DisplayName) ? pin.DisplayName : pin.Name);
                    dict[name] = param.OperandsInfo[pin.Name].ToString();
                }
            }

            return dict;
        }

        /// <summary>
        /// method to return the current parameterized op, if one is found
        /// </summary>
        /// <returns></returns>
        public FendevoOp GetParameterizedOp()
        {
            // Only the first parameterized op is returned, even if several are marked.
            foreach (FendevoOp op in operations)
            {
                if (op.Parameterized)
                    return op;
            }
            return null;
        }

        /// <summary>
        /// this property always returns false
        /// </summary>
        public bool TemplateCanSelectParamFloating
        {
            get { return false; }
        }

        /// <summary>
        /// this property always returns true
        /// </summary>
        public override bool FloatUpParams
        {
            get { return true; }
            set { }
        }

        /// <summary>
        /// The application name of this recipe to distinguish various types of recipes        
        /// </summary>
        public override string ApplicationName
        {
            get { return this.applicationName; }
            set { this.applicationName = value; }
        }

        /// <summary>
        /// Anything that needs to be drawn in the main image window for this recipe
        /// </summary>
        public override string CustomAnnotation
        {
            get
            {
                return (annotation == null) ? string.Empty : annotation;
            }

            set
            {
                annotation = value;
            }
        }

        /// <summary>
        /// The uri this recipe was serialized to, stored in the tags.
        /// </summary>
        public string SerializedUri
        {
            get
            {
                // The value is read with "as", so a non-string value under "Uri" comes back as
                // null.
                if (tags.Contains("Uri"))
                    return tags["Uri"] as string;
                return null;
            }
            set
            {
                tags["Uri"] = value;
            }
        }

        /// <summary>
        /// This recipe saves no image paths.
        /// </summary>
        public string[] SavedImagePaths
        {
            // A new empty array is returned on every call.
            get { return new string[0]; }
        }

        /// <summary>
        /// Whether this recipe contains a parameterized operation.
        /// </summary>
        public override bool IsParameterized
        {
            get { return GetParameterizedOp() != null; }
        }

        public override IEnumerable<IRecipeInputPin> Input
        {
            get { return input.Values; }
        }

        public override IEnumerable<IRecipeOutputPin> Output
        {
            get { return output.Values; }
        }

        /// <summary>This method adds unhandled new members to an existing serialized recipe</summary>
        /// <remarks>This method doesn't need to be invoked from this class' constructor.</remarks>
        public void UpdatePinsHack()
        {
            initPins();
            updateInput();
            updateOutput();
        }

        private void updateInput()
        {
            // Get input-pin from operators
            input.Clear();
        }

        private void updateOutput()
        {
            output.Clear();
        }

        private void initPins()
        {
        }

        /// <summary>
        /// Adds an operation to the list
        /// </summary>
        /// <param name="op"></param>
        public void AddOp(FendevoOp op)
        {
            operations.Add(op);
        }

        /// <summary>
        /// Adds a range of operations to the list.
        /// </summary>
        /// <param name="ops">The new operations</param>
        public void AddOp(IEnumerable<FendevoOp> ops)
        {
            operations.AddRange(ops);
        }

        /// <summary>
        /// Removes one operation from the list (its alternatives stay).
        /// </summary>
        public void RemoveOp(FendevoOp op)
        {
            operations.Remove(op);
        }

        /// <summary>
        /// Removes all operations and alternative operations.
        /// </summary>
        public void Clear()
        {
            operations.Clear();
            altOpsSequence.Clear();
        }

        /// <summary>
        /// Set the operation to the given index.
        /// But, if you have a parameterized operation and are not using "LinkToStored"
        /// you should use this method, so that the parameterized operation is
        /// also updated in the AltOpsSequence list.
        /// </summary>
        /// <param name="index">The index of the operation.</param>
        /// <param name="operation">The operation to add.</param>
        /// <param name="linkToStored">Shall we store by reference or value.</param>
        public void SetOp(int index, FendevoOp operation, bool linkToStored = false)
        {
            // When linkToStored is false, the stored op is a copy. Later changes to the caller's
            // op then affect neither the list nor the alternative.
            operations[index] = linkToStored ? operation : new FendevoOp(operation);

            if (operation.Parameterized)
            {
                int altPos = getIndexOfAlternative(operation);
                if (altPos == -1)
                {
                    altOpsSequence.Add(operation.Clone());
                }
                else
                {
                    altOpsSequence[altPos] = operation.Clone();
                }
            }
        }

        /// <summary>
        /// Update the given parameterized operation in this recipe.
        /// It will overwrite the other parameterized operations for the same op index.
        /// </summary>
        /// <param name="op">The operation.</param>
        public void UpdateParameterizedOp(FendevoOp op)
        {
            int index = getIndexOfParameterizedOp();
            SetOp(index, op);
        }

        /// <summary>
        /// Gets the position of the parameterized operation, when returning -1 there is no
        /// parameterized operation.
        /// </summary>
        /// <returns>See description.</returns>
        private int getIndexOfParameterizedOp()
        {
            for (int i = 0; i < operations.Count; i++)
            {
                FendevoOp op = operations[i];
                if (op.Parameterized)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Casts every alternative to FendevoOp, so one non-FendevoOp entry makes this throw
        /// InvalidCastException.
        /// </summary>
        private int getIndexOfAlternative(FendevoOp operation)
        {
            for (int i = 0; i < altOpsSequence.Count; i++)
            {
                if (((FendevoOp)altOpsSequence[i]).SameOperation(operation))
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// The export appends the operation count and a comment line after the base text. Then, for
        /// each op, it writes a blank line, a numbered comment starting at 1, and the op's own
        /// export.
        /// </summary>
        public override string ToExportString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(base.ToExportString());

            builder.Append(operations.Count.ToString());
            builder.AppendLine(DELIMITER + COMMENT_CHAR + "Number of operations");
            int i = 1;
            foreach (FendevoOp op in operations)
            {
                builder.AppendLine();
                builder.AppendLine(COMMENT_CHAR + "Op " + i.ToString());
                builder.Append(op.ToExportString(null));
                ++i;
            }

            return builder.ToString();
        }

        #region IRevertible implementation

        /// <summary>
        /// This recipe is not revertible
        /// </summary>
        public bool CanRevert
        {
            get { return false; }
        }

        /// <summary>
        /// Snapshots are not supported: both calls always return false and store nothing.
        /// </summary>
        public bool TakeSnapshot(object data)
        {
            return false;
        }

        public bool RestoreSnapshot()
        {
            return false;
        }

        #endregion

        #region ICloneable & Serialization implementation

        public override DravoNia.Recipe.RecipeBase Clone()
        {
            return new EnhancementRecipe(this);
        }

        /// <summary>
        /// Pins are not written. On load they come back as empty dictionaries unless older data
        /// still carries the pin keys.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Name", this.Name);
            info.AddValue(NEW_OPS_SERIALIZED_KEY, operations);
            info.AddValue("altOpsSequence", altOpsSequence);
            info.AddValue("singleFrameOffset", singleFrameOffset);
            info.AddValue("annotation", annotation);

            // CAUTION: we are saving the serializedLearningData instead of learningSet
            // because learningSet requires FENDEVO to be initialized in order to be deserialized so that the meta data of
            // the fov can be determined - which must happen before we can decide if we can use it (maybe).  We preserve
            // the serialized data until we find out if we are going to deserialize it or not.
            // When we serialize we use the serialized version (if one exists) or use the current
            // learning set.
            byte[] data = serializeTeachingImage();
            if (data != null)
            {
                info.AddValue("learningSet", data);
            }

            info.AddValue("isWizardRecipe", isWizardRecipe);
            info.AddValue("isUpdatable", isUpdatable);
            info.AddValue("templateEnabled", templateEnabled);
            info.AddValue("templateCanBeDisabled", templateCanBeDisabled);
            info.AddValue("templateCanBeDuplicated", templateCanBeDuplicated);
            info.AddValue("applicationName", applicationName);
            info.AddValue("updateFromScratch", updateFromScratch);
        }

        /// <summary>
        /// Restores every field from the stream one key at a time. Any key not listed here throws,
        /// so a key written by GetObjectData must also get a case here, or saved recipes will stop
        /// loading. If both the old and the new operations key are present, whichever comes later
        /// in the stream wins.
        /// </summary>
        public void SetObjectData(SerializationInfo info, StreamingContext context)
        {
            SerializationInfoEnumerator enumerator = info.GetEnumerator();
            while (enumerator.MoveNext())
            {
                switch (enumerator.Name)
                {
                    case "Name":
                        this.Name = (string)enumerator.Value;
                        break;
                    // Legacy format: an ArrayList that mixes FendevoOp items with old channel/mask
                    // event objects. Each item is kept, converted, or makes the whole load fail.
                    case OLD_OPS_SERIALIZED_KEY:
                        var oldOps = (ArrayList)enumerator.Value;
                        operations = new List<FendevoOp>();

                        foreach (object possibleOp in oldOps)
                        {
                            if (possibleOp is FendevoOp)
                            {
                                operations.Add(possibleOp as FendevoOp);
                                continue;
                            }

                            FendevoOp op = ConvertOldOperations(possibleOp);

                            if (op != null)
                            {
                                operations.Add(op);
                                continue;
                            }

                            // Operations that cannot be converted are rejected.
                            throw new SerializationException(
                                $"Cannot converter the given operation: {possibleOp.ToString()}");
                        }
                        break;
                    case NEW_OPS_SERIALIZED_KEY:
                        // The "as" cast leaves operations null if the stored value has another
                        // type. The fallback after the loop replaces it with an empty list.
                        operations = enumerator.Value as List<FendevoOp>;
                        break;
                    case "altOpsSequence":
                        altOpsSequence = (ArrayList)enumerator.Value;
                        break;
                    case "singleFrameOffset":
                        singleFrameOffset = (OffsetInfo)enumerator.Value;
                        break;
                    case "annotation":
                        annotation = (string)enumerator.Value;
                        break;
                    // An empty byte array is treated the same as having no teaching data. The
                    // bytes are kept, not turned into a FieldList, unless PreloadTrainingData is
                    // set.
                    case "learningSet":
                        // Serialized fov
                        this.serializedLearningData = (byte[])enumerator.Value;
                        if (this.serializedLearningData.Length <= 0)
                        {
                            this.serializedLearningData = null;
                        }

                        // With preloading on, deserializeLearningSet runs right away and clears
                        // serializedLearningData. After that, the image is only kept through
                        // learningSet.
                        if (ValbeVio.MainGUI.Settings.PreloadTrainingData)
                        {
                            this.learningSet = deserializeLearningSet();
                        }

                        break;
                    case "isWizardRecipe":
                        isWizardRecipe = (bool)enumerator.Value;
                        break;
                    case "isUpdatable":
                        isUpdatable = (bool)enumerator.Value;
                        break;
                    case "templateEnabled":
                        this.templateEnabled = (bool)enumerator.Value;
                        break;
                    case "templateCanBeDisabled":
                        this.templateCanBeDisabled = (bool)enumerator.Value;
                        break;
                    // This goes through the property, not the field, unlike the other template
                    // flags in this switch.
                    case "templateCanBeDuplicated":
                        // CAUTION: this needs a setter because it needs to override the 
                        // default version in the base class.
                        TemplateCanBeDuplicatedByUser = (bool)enumerator.Value;
                        break;
                    case "applicationName":
                        applicationName = (string)enumerator.Value;
                        break;
                    case "updateFromScratch":
                        // This reads through info by name, not through enumerator.Value. Either
                        // way the value must be stored as a bool.
                        updateFromScratch = info.GetBoolean(enumerator.Name);
                        break;
                    case "variableNames":
                        // ignore the variableNames field
                        break;
                    case INPUT_PINS_SERIALIZED_KEY:
                        input = enumerator.Value as Dictionary<Guid, RecipeInputPin>;
                        break;
                    case OUTPUT_PINS_SERIALIZED_KEY:
                        output = enumerator.Value as Dictionary<Guid, RecipeOutputPin>;
                        break;
                    default:
                        throw new Exception("Unhandled serialized value found in Enhancement procedure.");
                }
            }

            // The pin dictionaries are NonSerialized and have no initializer. They stay null
            // unless a pin key was read, so they are created here.
            input = input ?? new Dictionary<Guid, RecipeInputPin>();
            output = output ?? new Dictionary<Guid, RecipeOutputPin>();
            operations = operations ?? new List<FendevoOp>();
            // operations may have been replaced above. Rebuilding the wrapper keeps OpsSequence
            // pointing at the restored list, not at the one made by the field initializer.
            readonlyOperations = new ReadOnlyCollection<FendevoOp>(operations);
        }

        /// <summary>
        /// This method converts old recipe operation types to the new operations.
        /// </summary>
        /// <param name="possibleOp">The possibly op to convert.</param>
        /// <returns>
        /// Returns the converted op, or null if no conversion was found.
        /// </returns>
        public static FendevoOp ConvertOldOperations(object possibleOp)
        {
            FendevoOp op = null;

            IOperator iop;

            if (possibleOp is ChannelMaskRenameEventArgs)
            {
                var evt = possibleOp as ChannelMaskRenameEventArgs;
                iop = SVEnhancement.Instance.GetOp(new Guid("{9681AC49-95D5-45B6-867B-2B16AB5E36C2}"));
                op = new FendevoOp(iop);
                // has channel end mask index
                FendevoImageOperand operand = new FendevoImageOperand()
                {
                    ChannelIndex = evt.ChannelIndex,
                    MaskIndex = evt.MaskIndex
                };

                // For rename, the channel and mask go in together as one FendevoImageOperand, and the
                // new name is the second input.
                op.SetParameter(iop.GetInput(1), operand);
                op.SetParameter(iop.GetInput(2), evt.NewName);
            }
            else if (possibleOp is ChannelMaskColorChangeEventArgs)
            {
                var evt = possibleOp as ChannelMaskColorChangeEventArgs;
                
                FendevoImageOperand operand = new FendevoImageOperand()
                {
                    ChannelIndex = evt.ChannelIndex,
                    MaskIndex = evt.MaskIndex
                };

                switch (evt.EventType)
                {
                    case ChannelMaskColorChangeEventArgs.ChannelMaskColorEventType.ColorByLUT:
                        iop =
                            SVEnhancement.Instance
                                .GetOp(new Guid("{0123BFAD-58A0-476B-AE13-D24868820AA3}"));
                        op = new FendevoOp(iop);

                        op.SetParameter(iop.GetInput(1), operand); // in image operand
                        break;

                    case ChannelMaskColorChangeEventArgs.ChannelMaskColorEventType.CustomColor:
                        iop = SVEnhancement.Instance
                                .GetOp(new Guid("{21776BBC-3934-4603-950C-6343B1A05E48}"));
                        op = new FendevoOp(iop);

                        op.SetParameter(iop.GetInput(1), operand); // in image operand
                        // The picked color is split into three separate int inputs, in the order
                        // R, G, B.
                        op.SetParameter(iop.GetInput(2), (int)evt.PickedColor.R);
                        op.SetParameter(iop.GetInput(3), (int)evt.PickedColor.G);
                        op.SetParameter(iop.GetInput(4), (int)evt.PickedColor.B);
                        break;
                    case ChannelMaskColorChangeEventArgs.ChannelMaskColorEventType.OpacityChanged:
                        iop = SVEnhancement.Instance
                                .GetOp(new Guid("{616C2EB8-0D07-4B49-BB56-B0B7B414CCC8}"));
                        op = new FendevoOp(iop);

                        op.SetParameter(iop.GetInput(1), operand);
                        op.SetParameter(iop.GetInput(2), evt.MaskOpacity);
                        break;
                }
            }
            else if (possibleOp is ChannelMaskEventArgs)
            {
                var evt = possibleOp as ChannelMaskEventArgs;
                FendevoImageOperand operand = new FendevoImageOperand()
                {
                    ChannelIndex = evt.ChannelIndex,
                    MaskIndex = evt.MaskIndex
                };

                switch (evt.Type)
                {
                    case ChannelMaskEventArgs.ChannelMaskEventType.Add:

                        // Add, SwapBrush, stroke, select, show and toggle pass channel and mask as
                        // two separate ints. Remove passes the combined operand instead.
                        iop = SVEnhancement.Instance.GetOp(new Guid("{C9EC749D-7E17-4FFC-AFAC-44754B533F14}"));
                        op = new FendevoOp(iop);
                        op.SetParameter(iop.GetInput(1), evt.ChannelIndex);
                        op.SetParameter(iop.GetInput(2), evt.MaskIndex);
                        break;

                    case ChannelMaskEventArgs.ChannelMaskEventType.Delete:
                        iop = SVEnhancement.Instance.GetOp(new Guid("{8C29A5F3-CE67-4BE7-9207-CA6C4566D5B1}"));
                        op = new FendevoOp(iop);
                        op.SetParameter(iop.GetInput(1), operand);
                        break;

                    case ChannelMaskEventArgs.ChannelMaskEventType.ShowMaskLabels:
                        iop = SVEnhancement.Instance.GetOp(new Guid("{BDB4809F-BFCD-42E8-8E2D-9C32B943FA03}"));
                        op = new FendevoOp(iop);
                        op.SetParameter(iop.GetInput(1), evt.ChannelIndex);
                        op.SetParameter(iop.GetInput(2), evt.MaskIndex);

                        break;

                    case ChannelMaskEventArgs.ChannelMaskEventType.HideMaskLabels:
                        iop = SVEnhancement.Instance.GetOp(new Guid("{28A7F998-41C8-4636-81F1-EA32847C2E1C}"));
                        op = new FendevoOp(iop);
                        op.SetParameter(iop.GetInput(1), evt.ChannelIndex);
                        op.SetParameter(iop.GetInput(2), evt.MaskIndex);

                        break;

                    case ChannelMaskEventArgs.ChannelMaskEventType.MoveMaskToTopDrawOrder:
                        iop = SVEnhancement.Instance.GetOp(new Guid("{F860C1CB-FDAD-4358-8E12-F64F0936564C}"));
                        op = new FendevoOp(iop);
                        op.SetParameter(iop.GetInput(1), evt.ChannelIndex);
                        op.SetParameter(iop.GetInput(2), evt.MaskIndex);

                        break;

                    case ChannelMaskEventArgs.ChannelMaskEventType.ToggleMaskOn:
                        iop = SVEnhancement.Instance.GetOp(new Guid("{5E6694D9-6815-421C-BCD1-4DDE8374CE0A}"));
                        op = new FendevoOp(iop);
                        op.SetParameter(iop.GetInput(1), evt.ChannelIndex);
                        op.SetParameter(iop.GetInput(2), evt.MaskIndex);
                        break;

                    case ChannelMaskEventArgs.ChannelMaskEventType.ToggleMaskOff:
                        iop = SVEnhancement.Instance.GetOp(new Guid("{36BCEF59-78DC-4843-816B-D9037752D94D}"));
                        op = new FendevoOp(iop);
                        op.SetParameter(iop.GetInput(1), evt.ChannelIndex);
                        op.SetParameter(iop.GetInput(2), evt.MaskIndex);
                        break;

                    case ChannelMaskEventArgs.ChannelMaskEventType.ExcludeChannelRGB:
                        // RemoveAll, SelectNextMask and SelectPrevMask take only the channel
                        // index.
                        iop = SVEnhancement.Instance.GetOp(new Guid("{4A5D1E54-625E-4CE0-ACCC-2BC2698A2A95}"));
                        op = new FendevoOp(iop);
                        op.SetParameter(iop.GetInput(1), evt.ChannelIndex);
                        break;

                    case ChannelMaskEventArgs.ChannelMaskEventType.IncludeChannelRGB:
                        iop = SVEnhancement.Instance.GetOp(new Guid("{766EF726-C828-46BC-93BF-28ED9EF6952D}"));
                        op = new FendevoOp(iop);
                        op.SetParameter(iop.GetInput(1), evt.ChannelIndex);
                        break;

                    case ChannelMaskEventArgs.ChannelMaskEventType.SetActiveChannel:
                        iop = SVEnhancement.Instance.GetOp(new Guid("{D25A4D44-CFAA-422E-A157-753120C899DB}"));
                        op = new FendevoOp(iop);
                        op.SetParameter(iop.GetInput(1), evt.ChannelIndex);
                        break;

                    case ChannelMaskEventArgs.ChannelMaskEventType.Insert:
                        iop = SVEnhancement.Instance.GetOp(new Guid("{BB0650D7-4D41-45B1-8085-C0F3068A96F7}"));
                        op = new FendevoOp(iop);
                        op.SetParameter(iop.GetInput(1), evt.ChannelIndex);
                        op.SetParameter(iop.GetInput(2), evt.MaskIndex);
                        break;
                    default:
                        break;
                }
            }

            // This is also logged when the result is null, which helps trace the
            // SerializationException that follows.
            LogMessenger.Default.Log(Level.DEBUG, "Converted op {0} to {1}", possibleOp, op);

            return op;
        }

        #endregion

        /// <summary>
        /// Removes duplicate alternative operations and makes sure the current parameterized
        /// operation is part of the alternatives.
        /// </summary>
        private void updateAlternativeOps()
        {
            bool found = false;
            List<Guid> ids = new List<Guid>();
            FendevoOp param = GetParameterizedOp();
            if (param == null)
                return;

            if (altOpsSequence == null)
                altOpsSequence = new ArrayList();

            for (int i = 0; i < altOpsSequence.Count; i++)
            {
                FendevoOp alt = (FendevoOp)altOpsSequence[i];
                if (ids.Contains(alt.op.ID))
                {
                    // The post-decrement revisits the same index, because RemoveAt shifts the next
                    // item into it.
                    altOpsSequence.RemoveAt(i--);
                }
                else
                {
                    ids.Add(alt.op.ID);
                    if (param.SameOperation(alt))
                        found = true;
                }
            }

            if (!found)
                altOpsSequence.Add(param.Clone());
        }

        /// <summary>
        /// Builds the learning set from the serialized teaching data and releases that data.
        /// </summary>
        private FieldList deserializeLearningSet()
        {
            FieldList set = new FieldList();
            if (serializedLearningData != null)
            {
                Field fov;
                CoreModule.DeserializeFov(serializedLearningData, out fov);
                if (fov != null)
                    set.Add(fov);
            }

            serializedLearningData = null;
            return set;
        }

        /// <summary>
        /// Returns the serialized teaching image, or null when learning history is not saved.
        /// </summary>
        private byte[] serializeTeachingImage()
        {
            if (!ValbeVio.MainGUI.Settings.SaveRecipeLearningHistory)
                return null;

            byte[] data = null;
            if (serializedLearningData == null)
            {
                // Going through the LearningSet property ensures learningSet is non-null before
                // Fields[0] is read on the next line.
                if (LearningSet.Fields.Count > 0)
                    CoreModule.SerializeFov(learningSet.Fields[0], out data);
            }
            else
            {
                data = serializedLearningData;
            }

            return data;
        }

        /// <summary>
        /// Used to indicate whether this recipe is "capable of being auto updated"
        /// </summary>
        public bool IsUpdateable
        {
            get
            {
                // CAUTION: This setter/getter only works if you don't invoke the IsUpdatable property on the base class object
                return this.isUpdatable && this.WizardCreatedRecipe;
            }
            set
            {
                // CAUTION: This setter/getter only works if you don't invoke the IsUpdatable property on the base class object
                this.isUpdatable = value;
            }
        }

        /// <summary>
        /// Used to indicate whether this recipe was created using a wizard or not
        /// </summary>
        public bool WizardCreatedRecipe
        {
            // The getter always sets isWizardRecipe to true as a side effect. It then returns only
            // the developer setting, so IsUpdateable can be true only in developer mode.
            get
            {
                // All remaining recipes are treated as if they were created by a wizard
                // so that they can be updated.
                isWizardRecipe = true;
                return ValbeVio.MainGUI.Settings.IsDeveloper; // Development debug setting allows you to update a static recipe
            }
            set { isWizardRecipe = value; }
        }

        /// <summary>
        /// this returns a FieldList corresponding to the current top teaching image used by this
        /// recipe. It is then used to populate the field list in the module context for this recipe. Ideally, there
        /// would be a way to specify a list of teaching images, or get the name of the file, but that's a big change.
        /// For bare bones wizard support, we'll use the set of learning images used by the wizards - generally, just
        /// 1. The extra just means we've teach on dialog invocation replicate a fov.  When we want to save something,
        /// however, we need to make sure the new version is pushed to a list that has at least 1 (so the replication
        /// step above is just going to eliminate any modifications that just got made to the learning set, which is
        /// not really a big problem.
        /// This is top. It's difficult (but not impossible) to add a GrayImage link to the ui so we're going to use
        /// FieldList instead. One way it might be possible is if the AddName in the VariableNames pin interface were
        /// extended to handle a GrayImage type. This would maintain forwards compatibility - but would break the
        /// parameterization stuff.  There are two other issues, retrieving the field name at runtime and setting
        /// the selection manager at runtime.
        /// </summary>
        public FieldList LearningSet
        {
            get
            {
                // The learning set is built lazily on first access. The serialized bytes are used
                // up in the process.
                if (learningSet == null)
                    learningSet = deserializeLearningSet();
                return learningSet;
            }

            set
            {
                // A set learning set replaces any pending bytes, so a later save encodes the new
                // value and not the stale data.
                serializedLearningData = null;
                learningSet = value;
            }
        }

        /// <summary>We want to be able to create a instance of this recipe that can be properly updated
        /// from scratch.</summary>
        public bool UpdateFromScratch
        {
            get { return updateFromScratch; }
            set { updateFromScratch = value; }
        }

        #region ITemplateRecipe

        /// <summary>
        /// This method will clear any existing data if required
        /// </summary>
        public void ClearDataIfRequired()
        {
            // Resets the operations and alternatives and gives SingleFrameOffset a new empty
            // OffsetInfo. Template flags, annotation and learning data are not touched.
            operations.Clear();
            altOpsSequence.Clear();
            SingleFrameOffset = new OffsetInfo();
        }

        /// <summary>
        /// Gets/Sets whether the template recipe is enabled or disabled.  This is not used internally
        /// but template manager may be able to use it.
        /// </summary>
        public bool TemplateEnabled
        {
            get { return templateEnabled; }
            // Ignored while the template cannot be disabled, so the value stays as it is.
            set
            {
                if (!templateCanBeDisabled)
                {
                    // This ignores the request of the user so that
                    // the template maintains its TemplateEnabled setting.
                    // This could be changed by the user not knowing
                    // if this musn't be modified.
                    // But this would take more effort to adapt all the
                    // code to the new way. Old recipes can't be
                    // modified manually, what means that they
                    // can't have the new property anyway.
                    // Meaning that the project CELLEnhancedRecipes
                    // could still use templates with the
                    // TemplateEnabled property set to false.
                    // The security is there with a minor code overhead.
                    return;
                }
                templateEnabled = value;
            }
        }

        /// <summary>
        /// Gets/Sets whether the template can be disabled by the user, should only be
        /// set to true by a wizard.
        /// </summary>
        public bool TemplateCanBeDisabledByUser
        {
            get { return templateCanBeDisabled; }
            set
            {
                templateCanBeDisabled = value;
                // Turning off the ability to disable a template also forces it back to enabled.
                // The pair never ends up as not-disableable but disabled through this setter.
                if (!value)
                {
                    // The template activates itself when
                    // template can't be disabled.
                    // This means that templates won't occur with false-value
                    // anymore. The .recipe-file could still be edited manually,
                    // but here we can force that
                    // this kind of template is always true.
                    templateEnabled = true;
                }
            }
        }

        /// <summary>
        /// Whether a template recipe can be duplicated by the user.  Only recipes with this set to
        /// true are packaged with the template.
        /// </summary>
        public bool TemplateCanBeDuplicatedByUser
        {
            get { return this.templateCanBeDuplicated; }
            set { this.templateCanBeDuplicated = value; }
        }

        #endregion

    }
}
