using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using DevComponents.DotNetBar;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.DotNetBar;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.Presentation.ViewModels;
using ValbeVio.SVEnhancement.ViewModels;
using ValbeVio.SVEnhancement.ViewModels.ParameterViewModels;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;
using System.Drawing.Design;
using Image = DravoNia.Imaging.Image;

namespace ValbeVio.SVEnhancement.Controls
{
    /// <summary>
    /// Represents the GUI for a FENDEVO operator.
    /// </summary>
	[Spec(556)]
	public class FendevoOpParamsPanel : NavigationPanePanel, IFrameSynced
	{
        #region Fields

        private const int PARAMETER_TRACKBAR_HEIGHT = 24;
        private const int MAX_VARIABLE_NAME_LENGTH = 20;
        protected const int DefaultMaxInteger = 65535;
        private const int LABEL_SEPARATOR_HEIGHT = 1;
        private const int TRACK_BAR_EXPONENT_MAX = 270;

        /// <summary>
        /// The operator described by this panel.
        /// </summary>
		protected FendevoOp fendevoOp;

        /// <summary>
        /// The panel containing everything.
        /// </summary>
        protected PanelEx titlePanel;

        /// <summary>
        /// The panel holding operator inputs and outputs.
        /// </summary>
        protected System.Windows.Forms.TableLayoutPanel panel;

        /// <summary>button for execute.</summary>
        protected ButtonX executeButton;

        /// <summary>The button to execute an operation on the currently active FOV.</summary>
        protected ButtonX closeButton;

        /// <summary>The cancel button to close the panel</summary>
        protected PanelEx cancelButton;

        /// <summary>
        /// The button that runs the help window
        /// </summary>
        protected ButtonX helpButton;

        /// <summary>
        /// Preview Images for the operator.
        /// </summary>
        protected Dictionary<OperatorPin, Image> previews;

        /// <summary>
        /// Identifies the image associated with an operatorpin used in temporary previews
        /// </summary>
        protected Dictionary<OperatorPin, Image> pinToImage = new Dictionary<OperatorPin, Image>();

        /// <summary>
        /// The title of the FENDEVO operation in this panel.
        /// </summary>
        public string Title;

        /// <summary>
        /// Collects all input and output FENDEVO Controls.
        /// </summary>
        protected Hashtable operandsSource = new Hashtable();
        protected Hashtable operandsParametized = new Hashtable();
        protected Hashtable operandsSourceLabels = new Hashtable();

        /// <summary>
        /// The location where the mouse is pressed down initially, used to determine whether it is dragging
        /// or not.
        /// </summary>
        protected Point mouseDownLocation = Point.Empty;

        /// <summary>
        /// Whether preview is enabled for this op.
        /// </summary>
		protected bool preview;

        /// <summary>
        /// A checkbox that indicates whether or not the panel can slave itself into executing TParamSets mode.
        /// </summary>
        protected CheckBox previewCheckbox = new CheckBox();

        /// <summary>
        /// A panel containing the execution, close, and cancel buttons.
        /// </summary>
        protected System.Windows.Forms.TableLayoutPanel buttonsPanel = new System.Windows.Forms.TableLayoutPanel();

        /// <summary>
        /// Controls the view mode of this enhancement panel (execute, insert into, or update...)
        /// </summary>
		protected OpViewMode opViewMode = OpViewMode.Execute;

        /// <summary>
        /// Whether this op is being used in single frame mode or multiple frame mode.
        /// </summary>
		protected bool singleFrameMode = true;

        /// <summary>
        /// A list of inputDependentParameters along with what they're dependent upon.
        /// </summary>
		public Hashtable inputDependentParameters;

        /// <summary>
        /// The Z/T range of the last execution, or null for the current frame.
        /// </summary>
        public ZTRange executionRange;

        public VariableListViewModel VariableNames
        {
            get { return variableNames; }
            set { variableNames = value; }
        }
        private VariableListViewModel variableNames;

        private List<System.Windows.Forms.ComboBox> variableNameEntries = new List<System.Windows.Forms.ComboBox>();
        private System.Windows.Forms.ComboBox currentVariableBox;
        private System.Windows.Forms.ComboBox lastVariableBox;
        private string editingName = NO_ENTRY;

        private static readonly int VARAIBLE_NAME_BOX_WIDTH = 18;
        private static readonly int VARIABLE_PADDING_WIDTH = 40;
        /// <summary>
        /// An entry in the individual variable textbox indicating that there is no variable assigned.
        /// </summary>
        public static readonly string NO_ENTRY = "(None)";
        public static readonly string VAR_EXPRESSION = "(Expression)";
        private static readonly Color LABEL_SEPARATOR_COLOR = Color.Black;

        protected internal static LogMessenger Msg = new LogMessenger("FendevoOpParamsPanel");

        private EnhancementOpsPanel siblingPanel;
        #endregion

        #region Constructors
        /// <summary>
		/// Initializes a new instance of the OperationParameters class.
		/// </summary>
		public FendevoOpParamsPanel()
			: this(true) {
		}

		/// <summary>
		/// Initializes a new instance of the OperationParameters class.
		/// </summary>
		public FendevoOpParamsPanel(bool singleFrameMode) {
            //Visually represent the class
            InitializeComponent();
			this.singleFrameMode = singleFrameMode;

			previewCheckbox.Enabled = false;
			previewCheckbox.Visible = false;

            //Collection of parameter inputs which depend upon parameters being set externally.
            //ie. Length of a scale operation's input set can't be determined until the input itself is
            inputDependentParameters = new Hashtable();
            FieldSource = new FieldListSource();
        }

        protected virtual void InitializeComponent() {
            titlePanel = new PanelEx();
            panel = new System.Windows.Forms.TableLayoutPanel();

            this.SuspendLayout();
            this.AutoScroll = true;

            panel.AutoSize = true;
            panel.Dock = System.Windows.Forms.DockStyle.Fill;
            panel.ColumnCount = 2;
            panel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            panel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100.0f));
            panel.GrowStyle = System.Windows.Forms.TableLayoutPanelGrowStyle.AddRows;
            panel.Margin = new Padding(0);
            panel.Dock = System.Windows.Forms.DockStyle.Top;
            panel.Location = new Point(0, 50);
            panel.Name = "panel";
            panel.TabIndex = 0;

            Controls.Add(panel);
            this.ResumeLayout(false);
        }
        #endregion

        #region Operator Setup
        /// <summary>
        /// Resolves the InputAttribute of an input Operatorpin and sets it's parameters.
        /// </summary>
        /// <param name="oper">The Operator the parameter passed in is associated with.</param>
        /// <param name="input">The OperatorPin the parameter passed is attached to.</param>
        /// <param name="attr">The InputAttribute which should be resolved. If passed an uninitialized attribute, will initialize it and set up any parameters that are specified in the attribute.</param>
        /// <returns>returns whether or not the passed InputAttribute had any values assigned to it.</returns>
        public bool resolveInputAttributes(IOperator oper, OperatorPin input, ref InputAttribute attr) {
            // Without an operator, its inputs or the pin there is nothing to resolve; false tells
            // callers not to register the control as input-dependent.
            if (oper == null || ArrayUtil.IsNullOrEmpty(oper.Inputs) || input == null) {
                return false;
            }

            //Not an attribute, using the raw form
            if (!string.IsNullOrWhiteSpace(input.MinValueEquation) || !string.IsNullOrWhiteSpace(input.MaxValueEquation) || !string.IsNullOrWhiteSpace(input.DefaultValueEquation)) {
                DravoNia.Imaging.Interfaces.IImage[] currImages = this.getCurrentImageArgs(oper);
				// Only images already bound to pins are passed, so equations evaluated before any
				// image is chosen see an empty array.
				attr = SVEnhancement.ParseInputConstraints(input, currImages);
            }

            //FENDEVO v4.0 and earlier parameter setting
            else {
                return this.parseInputDescription(oper, input, attr);
            }

            // Reaching here means equations were evaluated; true makes the caller track the
            // control for later re-resolution.
            return true;
        }

        /// <summary>
        /// Resolves image arguments passed in for the new input constraints evaluator
        /// </summary>
        /// <param name="operation">The operation that may want to get the current image dimensions we have available</param>
        /// <returns></returns>
        private DravoNia.Imaging.Interfaces.IImage[] getCurrentImageArgs(IOperator operation) {
            List<Image> inputImages = new List<Image>();
            // The images come back in input order and skip unbound pins, so array positions do not
            // necessarily match pin indices.
            foreach (OperatorPin pin in operation.Inputs) {
                if (pinToImage.ContainsKey(pin)) {
                    inputImages.Add(pinToImage[pin]);
                }
            }
            return inputImages.ToArray();
        }

        /// <summary>
        /// For determining the input attributes using the old quasi-undocumented shorthand for allowing
        /// users to specify parameter values depending on their image size.
        /// </summary>
        /// <param name="oper"></param>
        /// <param name="input"></param>
        /// <param name="attr"></param>
        /// <returns></returns>
        private bool parseInputDescription(IOperator oper, OperatorPin input, InputAttribute attr) {
            // The description is split on '#' into clauses such as "MaxValue=-1:W". Each clause is
            // read as <MinValue|MaxValue|DefaultValue>=<op><pinIndex>:<metric>. For example,
            // "MaxValue=-1:W" on a 512-wide image with input.MaxValue 1 gives 512 - 1 = 511.
            string[] split = (string.IsNullOrEmpty(input.Description)) ? null : input.Description.Split(new[] { '#' });

            //split should always be of length 2. The immediate constructor takes two parameters, and
            //description is the second one.
            if (ArrayUtil.IsNullOrEmpty(split)) {
                // A null or empty description yields no clauses, so the attribute is left
                // untouched and false is returned.
                return false;
            }

            //Iterate through each of the predefined params
            foreach (string str in split) {
                // The pin's own Min/Max/Default value is the operand that gets combined with the
                // image metric.
                double baseValue = 0;

                if (str.StartsWith("MinValue")) {
                    baseValue = input.MinValue;
                } else if (str.StartsWith("MaxValue")) {
                    baseValue = input.MaxValue;
                } else if (str.StartsWith("DefaultValue")) {
                    baseValue = input.DefaultValue;
                } else {
                    // Clauses that don't start with one of the three keys are ignored rather than
                    // rejected.
                    continue;
                }

                //"Normalizes" description
                string[] data = str.Split('=');
                if (data.Length != 2 || string.IsNullOrEmpty(data[0]) || string.IsNullOrEmpty(data[1])) {
                    continue;
                }

                // data[0] is the key text before '='; only data[1] carries the operator, pin index
                // and metric.
                string pinName = data[0];
                // The first character after '=' is the operator, so "+0:W" gives '+', and the
                // rest, "0:W", is split on ':'.
                char mathOp = data[1][0];
                data[1] = data[1].Substring(1);

                string[] varData = data[1].Split(':');

                if (varData.Length != 2 || string.IsNullOrEmpty(varData[0]) || string.IsNullOrEmpty(varData[1])) {
                    continue;
                }

                int pinIndex = -1;

                // A non-numeric index makes TryParse leave pinIndex at 0, which selects the first
                // input.
                int.TryParse(varData[0], out pinIndex);

                // The index must name an existing input of the operator; otherwise the clause is
                // skipped.
                if (pinIndex < 0 || pinIndex >= oper.Inputs.Count) {
                    continue;
                }

                // These stay 0 unless an image or the active field supplies them.
                double h = 0, w = 0, t = 0, s = 0, precis = 0;

                //Gets height, width of an input image, as appropriate
                Image image = null;

                //Get the relevant image sizes. Prefer the image associated with the pin or, if no such
                //image exists, then used the dimensions of the active FOV in the GUI recipe
                //(if the GUI is connected)
				if (pinToImage != null && pinToImage.ContainsKey(oper.Inputs[pinIndex] as OperatorPin)) {
					image = pinToImage[oper.Inputs[pinIndex] as OperatorPin];
                    // A pin mapped to a null image skips the clause instead of falling back to the
                    // active field.
                    if (image == null) { continue; }
					w = image.Width;
					h = image.Height;
                    t = image.Depth;
                    s = image.Span;
                    precis = image.Precision;
				} else if (MainForm.Instance.ActiveMdiChild is IViewerForm &&
					((IViewerForm)MainForm.Instance.ActiveMdiChild).Viewer.ActiveFov != null) {
					Field fov = ((IViewerForm)MainForm.Instance.ActiveMdiChild).Viewer.ActiveFov;

					w = fov.Extent.Width;
					h = fov.Extent.Height;
                    t = fov.BaseDepth;
                    s = fov.BaseSpan;
                    precis = fov.BasePrecision;
                } else {
                    continue;
                }

                // Only the first character of the metric part is read, so "Width" behaves like
                // "W".
                char sizeOption = varData[1][0];

                double sizeMetric = 0;

                switch (sizeOption) {
                    case 'W':
                        sizeMetric = w;
                    break;

                    case 'H':
                        sizeMetric = h;
                    break;

                    case 'A':
                        sizeMetric = w * h;
                    break;

                    case 'T':
                        sizeMetric = s;
                    break;

                    case 'Z':
                        sizeMetric = t;
                    break;

                    case 'P':
                        sizeMetric = precis;
                        break;

                    case 'I':
                        // The full-scale intensity for the bit depth. For example, precision 8
                        // gives (1 << 8) - 1 = 255, and 12 gives 4095.
                        sizeMetric = (1 << (int)precis) - 1;
                        break;

                    case 'm':
                        // m and M are the smaller and larger side. For example, 640x480 gives m =
                        // 480 and M = 640.
                        sizeMetric = (int)Math.Min(w, h);
                        break;

                    case 'M':
                        sizeMetric = (int)Math.Max(w, h);
                        break;

                    default:
                        // An unknown metric letter skips the clause; the attribute keeps its
                        // previous value.
                        continue;
                }

                double result = baseValue;

                switch (mathOp) {
                    case '+':
                        result = sizeMetric + baseValue;
                    break;

                    case '-':
                        // The order is metric minus base, not base minus metric. For example,
                        // "-10:H" with height 100 gives 90.
                        result = sizeMetric - baseValue;
                    break;

                    case '*':
                        result = sizeMetric * baseValue;
                    break;

                    case '/':
                        // Division is in double, so a base value of 0 yields infinity rather than
                        // an exception.
                        result = sizeMetric / baseValue;
                    break;

                    default:
                        continue;
                }

                // The key is tested again because baseValue was chosen in the loop head and the
                // target field is decided here.
                if (str.StartsWith("MinValue")) {
                    attr.MinValue = result;
                } else if (str.StartsWith("MaxValue")) {
                    attr.MaxValue = result;
                } else if (str.StartsWith("DefaultValue")) {
                    attr.DefaultValue = result;
                }
            }

            // True is returned whenever the description split into clauses, even if none of them
            // matched.
            return true;
        }
        #endregion

        #region Operation display
        /// <summary>
        /// Opens the settings dialog for a specified operation.
        /// </summary>
        /// <param name="op">The operation to open the dialog for.</param>
        public virtual void ShowOp(IOperator op, bool getFromRFrame, bool showImgInput, bool enableParametization, bool showParameterizedControlsOnly) {
			ShowOp(new FendevoOp(op), getFromRFrame, showImgInput, enableParametization, showParameterizedControlsOnly);
        }

        /// <summary>
        /// Opens the settings dialog for a specified operation.
        /// </summary>
        /// <param name="fendevoOp">The operation to open the dialog for.</param>
		public virtual void ShowOp(FendevoOp fendevoOp) {
			ShowOp(fendevoOp, true, true, false, false);
		}

		public virtual void ShowOp(FendevoOp fendevoOp, bool getFromRFrame, bool showImgInput, bool enableParametization, bool showParameterizedControlsOnly) {
			ShowOp(fendevoOp, getFromRFrame, showImgInput, enableParametization, showParameterizedControlsOnly, false);
		}

		/// <summary>
		/// Opens the settings dialog for a specified operation.
		/// </summary>
		/// <param name="fendevoOp">The operation to open the dialog for.</param>
		/// <param name="getFromRFrame">Whether the RecognitionFrame should be accessed to get information</param>
		/// <param name="showImgInput">Whether to draw the Image Input in UI elements or skip them </param>
		public virtual void ShowOp(FendevoOp fendevoOp, bool getFromRFrame, bool showImgInput, bool enableParametization, bool showParameterizedControlsOnly, bool showVariableNames) {
			// Painting and layout are suspended while every row is rebuilt. Each early return
			// below must re-enable painting or the panel stays blank.
			FormsUtil.AllowPaint(this, false);
			this.SuspendLayout();
			//Clear all current controls
			panel.Controls.Clear();
			panel.RowStyles.Clear();
			// All per-op tables are cleared because every control is recreated for the op being
			// shown.
			operandsParametized.Clear();
			inputDependentParameters.Clear();
			variableNameEntries.Clear();
			currentVariableBox = null;

			//Create new ones
			FieldViewer viewer;
			RecognitionFrame recFrame;

			if (getFromRFrame) {
				recFrame = MainForm.GetParentForm(this) as RecognitionFrame;
				// Building the controls needs both the operator and an active field in the
				// recognition frame.
				if (fendevoOp == null || fendevoOp.op == null || recFrame == null || recFrame.ActiveFov == null) {
					//Operator and GUI properties are required, skip
					this.ResumeLayout();
					FormsUtil.AllowPaint(this, true);
					this.Refresh();
					return;
				}
				viewer = recFrame.Viewer;
			} else {
				viewer = ((IViewerForm)MainForm.Instance.ActiveMdiChild).Viewer;
			}

			//Resolve potential issue with FendevoOp objects being cloned, not recreated as we expect
			if (fendevoOp.parametizedOperands == null) {
				fendevoOp.parametizedOperands = new Hashtable();
			}

			this.fendevoOp = fendevoOp;

			pinToImage.Clear();

            //Clear previous given images
            if (previews != null) {
                // Preview images are clones created by this panel, so they are deleted here before
                // the table is emptied.
                foreach (Image img in previews.Values) {
                    img.Delete();
                }
                previews.Clear();
            }

            //Update internal lists
            operandsSource.Clear();

            //Update preview checkbox
            previewCheckbox.Text = "Preview";
            previewCheckbox.Size = new Size(60, 25);
            previewCheckbox.Dock = DockStyle.Top;
            // Removing the handler first keeps it attached exactly once across repeated calls.
            previewCheckbox.CheckedChanged -= new EventHandler(previewCheckbox_CheckedChanged);
            previewCheckbox.CheckedChanged += new EventHandler(previewCheckbox_CheckedChanged);

            // Every row is added as a RowStyle first, then placed at RowStyles.Count - 1. Adding a
            // control before its style would put it on the previous row.
            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panel.Controls.Add(previewCheckbox, 1, panel.RowStyles.Count - 1);
			preview = previewCheckbox.Checked;

            //Create controls
            Field fov = viewer.ActiveFov;

            ToolTip tt = new ToolTip();

            foreach (OperatorPin input in fendevoOp.op.Inputs) {
                //Ignore Z/T parameters, they are handled in another way
                switch (input.Name.ToLower()) {
                    case "t":
                    case "tlen":
                    case "z":
                    case "zlen":
                        continue;
                }

                FendevoOpInputOutput fendevoOpInOutControl;
                // Pins with a dedicated input/output control skip the generic type-based editors
                // below.
                if ((fendevoOpInOutControl = FendevoOpInputOutput.GetInputOutputControl(input, this, new FendevoOpInputOutput.VisibilitySettings() { viewMode = this.opViewMode })) != null) {
                    panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                    panel.Controls.Add(fendevoOpInOutControl, 1, panel.RowStyles.Count - 1);
                    fendevoOpInOutControl.Dock = DockStyle.Fill;
					FendevoOpInputOutput.VisibilitySettings settings = new FendevoOpInputOutput.VisibilitySettings();
					settings.viewMode = this.opViewMode;
                    operandsSource[input] = fendevoOpInOutControl;
                    continue;
                }

                //Handle input/output controls on an operation-by-operation basis
                Control fendevoControl = null;
                Label separator = null;
                Control labelControl = null;
                System.Windows.Forms.TableLayoutPanel paramControlPanel = null;
                CheckBox parametizeCheckBox = null;
                Image inputImage;

                bool addParamLabel = true;
                bool addLabelAbove = true;

                // A trailing '&' marks by-ref parameter types; it is trimmed so the name compares
                // equal to the plain type.
                string typeName = input.Type.FullName.Trim(new[] { '&' });

                if (typeName == typeof(Image).ToString()) {
                    fendevoControl = createImageControl(fendevoOp, !showParameterizedControlsOnly, viewer, fov, input, out inputImage);
                    labelControl = null;
                    addLabelAbove = false;
                    addParamLabel = false;
                } else if (typeName == typeof(int).ToString()) {
                    fendevoControl = createIntegerControl(fendevoOp, input);
                } else if (typeName == typeof(float).ToString()) {
                    fendevoControl = createFloatControl(fendevoOp, input);
                } else if (typeName.StartsWith("DravoNia.Utility.Range")) {
                    fendevoControl = createRangeControl(fendevoOp, input);
                } else if (input.Type.IsEnum) {
                    fendevoControl = createEnumControl(fendevoOp, input);
                } else if (input.Type == typeof(List<String>)) {
                    fendevoControl = createStringListEnum(fendevoOp, input);
                } else if (typeName == typeof(bool).ToString()) {
                    fendevoControl = createFlagControl(fendevoOp, input);
                    labelControl = fendevoControl;
                    addParamLabel = false;
                } else if (typeName == typeof(string).ToString()) {
                    fendevoControl = createStringControl(fendevoOp, input);
                } else if (input.Type == typeof(Field)) {
                    // Field pins take no editor and get no row.
                    continue;
                }

                // An unsupported pin type stops the build part way, leaving the rows created so
                // far and no buttons.
                if (fendevoControl == null) {
                    this.ResumeLayout();
                    FormsUtil.AllowPaint(this, true);
                    this.Refresh();
                    Msg.Error("Unhandled input: {0}.", input.Name);
                    return;
                }

                // The pin is kept in Tag; captureControlValue and the variable selector read it
                // back from there.
                fendevoControl.Tag = input;
                fendevoControl.Dock = DockStyle.Fill;
                fendevoControl.Anchor = AnchorStyles.Bottom;

                operandsSource[input] = fendevoControl;

                paramControlPanel = createOpInputPanel(input, fendevoControl, typeName);

                parametizeCheckBox = new CheckBox();
                parametizeCheckBox.Text = "";
                parametizeCheckBox.AutoSize = true;
                parametizeCheckBox.Anchor = AnchorStyles.Left;
                // The checkbox stores its editor, not the pin; captureControlValue follows that
                // chain to find the pin.
                parametizeCheckBox.Tag = fendevoControl;
                if (fendevoOp.parametizedOperands[input.Name] != null && (bool)fendevoOp.parametizedOperands[input.Name] == true) {
                    parametizeCheckBox.Checked = true;
                } else {
                    parametizeCheckBox.Checked = false;
                }
                parametizeCheckBox.CheckedChanged += new EventHandler(checkBox_CheckedChanged);
                tt.SetToolTip(parametizeCheckBox, "Set as updateable");

                operandsParametized[input] = parametizeCheckBox;

                Control paramLabel = labelControl;

                if (paramLabel == null) {
                    paramLabel = new Label() {
                        Text = string.IsNullOrEmpty(input.DisplayName) ? input.Name : input.DisplayName,
                        TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                    };
                }

                // Output pins get no label row when parameterization is enabled, unless they are
                // image or string pins.
                if (!input.IsOutput || !enableParametization || typeName.Equals(typeof(Image).ToString()) || typeName.Equals(typeof(string).ToString())) {
                    separator = placeParameterLabel(paramLabel, addParamLabel, addLabelAbove, paramControlPanel, parametizeCheckBox);
                }

                if (showVariableNames) {
                    if (fendevoControl is FloatComboTrackBar || fendevoControl is SingleComboTrackBar) {
                        createVariableSelector(fendevoOp, input, fendevoControl, paramControlPanel);
                    }
                }

                if (!(paramLabel is CheckBox)) {
                    paramLabel.Tag = input.Name;
                }
                operandsSourceLabels[fendevoControl] = paramLabel;

                parametizeCheckBox.Visible = enableParametization;

                if (typeName == typeof(Image).ToString()) {
                    if (enableParametization) {
                        if (paramLabel is ExpandablePanelEx) {
                            ((ExpandablePanelEx)paramLabel).HostedControl.Enabled = true;
                        } else {
                            paramLabel.Enabled = false;
                        }
                    }
                }

                // && binds before ||, so a TextBox stays visible even when it is an image input or
                // bound to a variable.
                fendevoControl.Visible = (typeName != typeof(Image).ToString() || showImgInput)
                    && !fendevoOp.IsVariable(input)
                    || fendevoControl is TextBox;
                paramControlPanel.Visible = !showParameterizedControlsOnly || parametizeCheckBox.Checked;

                paramLabel.Visible = typeName != typeof(Image).ToString() ? true : showImgInput;

                // In parameterized-only mode, pins that are not marked updateable are hidden
                // entirely.
                if (showParameterizedControlsOnly && !parametizeCheckBox.Checked) {
                    fendevoControl.Visible = false;
                    paramLabel.Visible = false;
                    parametizeCheckBox.Visible = false;
                } else {
                    //Must also turn on the separator under the image, this will only happen if it was visible before
                    if (separator != null) {
                        separator.Visible = true;
                    }
                }

                if (fendevoControl.Visible && paramLabel.Visible) {
                    // A 10-pixel spacer row follows each visible editor.
                    panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 10));
                }
            }

            //Generate execute/close buttons
            createPanelControls();
            executeButton.Tag = fendevoOp;

            if (ViewMode == OpViewMode.Execute) {
                cancelButton.Enabled = false;
            } else {
                cancelButton.Enabled = true;
            }

            // A new buttons panel is built on each call; the buttons themselves are reused from
            // createPanelControls.
            buttonsPanel = new System.Windows.Forms.TableLayoutPanel();
            buttonsPanel.Dock = DockStyle.Fill;
            buttonsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33));
            buttonsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33));
            buttonsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33));
            buttonsPanel.Controls.Add(closeButton, 0, 0);
            buttonsPanel.Controls.Add(helpButton, 1, 0);
            buttonsPanel.Controls.Add(cancelButton, 2, 0);
            buttonsPanel.Controls.Add(executeButton, 3, 0);

            executeButton.Anchor = AnchorStyles.Right;
            cancelButton.Anchor = AnchorStyles.Left;
            closeButton.Anchor = AnchorStyles.Left;
            helpButton.Anchor = AnchorStyles.Left;

            panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 40));
            panel.Controls.Add(buttonsPanel, 1, panel.RowStyles.Count - 1);

            // Reassigning the mode applies its button text, enabled state and visibility to the
            // newly built buttons.
            ViewMode = opViewMode;

            if (getFromRFrame) {
                // Registering with the viewer's guide makes frame changes reach OnFrameSync.
                viewer.Guide.Add(this);
            }

            // The preview runs only after all editors exist, since it reads their operands.
            previewOp();

            this.ResumeLayout();
            FormsUtil.AllowPaint(this, true);
            this.Refresh();

            //Enable support for dragging images from the recipe in the event of a mid-op interrupt
            if (SiblingPanel != null && SiblingPanel.ParentForm is RecognitionFrame) {
                RecognitionFrame frame = SiblingPanel.ParentForm as RecognitionFrame;
                this.FieldSource.List = frame.FList;
                addSourceChangedHandlers(frame);
                updateSource();
            }
        }

        private void addSourceChangedHandlers(RecognitionFrame frame) {
            //Removing the handlers and adding them back one at a time ensures that each
            //handler is only added once (they are not handlers based on specific frames)
            frame.Gallery.Model.MaskDisplayModelChanged -= this.Model_MaskDisplayModelChanged;
            frame.ChannelMaskColorChanged -= this.sourceChanged;
            frame.Viewer.ChannelMaskAdded -= this.sourceChanged;
            frame.Viewer.ChannelMaskRemoved -= this.sourceChanged;
            frame.Viewer.TabItemRenamed -= this.sourceChanged;
            frame.Viewer.ChannelRGBIncludeChanged -= this.sourceChanged;

            frame.Gallery.Model.MaskDisplayModelChanged += this.Model_MaskDisplayModelChanged;
            frame.ChannelMaskColorChanged += this.sourceChanged;
            frame.Viewer.ChannelMaskAdded += this.sourceChanged;
            frame.Viewer.ChannelMaskRemoved += this.sourceChanged;
            frame.Viewer.TabItemRenamed += this.sourceChanged;
            frame.Viewer.ChannelRGBIncludeChanged += this.sourceChanged;

        }

        void sourceChanged(object sender, EventArgs args) {
            updateSource();
        }
        
        void Model_MaskDisplayModelChanged(DisplayModel model) {
            updateSource();
        }

        private void updateSource() {
            this.FieldSource.NotifyListChanged();   
        }

        private void createVariableSelector(FendevoOp fendevoOp, OperatorPin input, Control paramControl, System.Windows.Forms.TableLayoutPanel paramControlPanel) {
            System.Windows.Forms.ComboBox comboBox = new System.Windows.Forms.ComboBox();
            comboBox.Height = PARAMETER_TRACKBAR_HEIGHT;
            comboBox.Width = VARAIBLE_NAME_BOX_WIDTH;
            comboBox.Dock = DockStyle.Bottom;
            comboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboBox.DropDownWidth = 200;
            // Both the close and value-change events route to the same handler, so a selection may
            // be processed twice.
            comboBox.DropDownClosed += HandleVariableSelected;
            comboBox.SelectedValueChanged += HandleVariableSelected;
            comboBox.DropDown += HandleVariableListOpened;
            comboBox.Tag = paramControl;
            comboBox.TabStop = false;
            paramControlPanel.Controls.Add(comboBox, 0, 0);
            variableNameEntries.Add(comboBox);

            if (fendevoOp.IsVariable(input)) {
                // A pin bound to a variable shows the variable's name, which is stored as its
                // operand.
                comboBox.Text = (fendevoOp.OperandsInfo[input.Name]) as System.String;
            } else {
                comboBox.Text = NO_ENTRY;
            }
        }

        /// <summary>
        /// Creates control buttons for this panel.
        /// </summary>
        private void createPanelControls() {
            //Generate execute/close buttons
            if (executeButton == null) {
                executeButton = new ButtonX();
                //Create popup container for trange control
                ButtonItem applyTRangeButton = new ButtonItem("executeRangeButton", "Apply ZT range");
                applyTRangeButton.PopupType = ePopupType.Container;
                applyTRangeButton.PopupSide = ePopupSide.Bottom;
                executeButton.SubItems.Add(applyTRangeButton);
                executeButton.PopupContainerLoad += new EventHandler(executeButton_PopupContainerLoad);
                executeButton.PopupContainerUnload += new EventHandler(executeButton_PopupContainerUnload);
                executeButton.Size = new Size(60, 25);
				executeButton.Click += new EventHandler(executeButton_Click);
				applyTRangeButton.Click += new EventHandler(applyTRangeButton_Click);
            }

            if (cancelButton == null) {
                cancelButton = new PanelEx();
                cancelButton.Text = "Cancel";
                cancelButton.ApplyButtonStyle();
                cancelButton.Size = new Size(60, 25);
                cancelButton.Visible = false;
            }

            if (closeButton == null) {
                closeButton = new ButtonX();
                closeButton.Text = "<< Menu";
                closeButton.Size = new Size(60, 25);
                closeButton.Click += new EventHandler(closeButton_Click);
            }
            if (helpButton == null){
                helpButton = new ButtonX();
                helpButton.Text = "Help";
				helpButton.Size = new Size(60, 25);
                helpButton.Click += new EventHandler(helpButton_Click);
            }
        }

        /// <summary>
        /// Puts a parameter control into the appropriate place in the panel.
        /// </summary>
        /// <param name="paramLabel">The parameter label to add to the panel.</param>
        /// <param name="paramControlPanel">The panel in the event that there are several associated controls that need to be stuck in together.</param>
        /// <param name="parametizeCheckBox">A checkbox that, if affirmed, toggles a control to be disabled in this panel and enabled in ParameterSettings (for setting repeating operators).</param>
        private Label placeParameterLabel(Control paramLabel, bool addParamLabel, bool addLabelAbove, System.Windows.Forms.TableLayoutPanel paramControlPanel, CheckBox parametizeCheckBox) {
            Label separator = null;

            // The label sits above the editor and is followed by a 1-pixel separator row that
            // starts hidden. Otherwise the label goes below the editor and no separator is made.
            if (addLabelAbove) {
                if (addParamLabel) {
                    paramLabel.Height = PARAMETER_TRACKBAR_HEIGHT;
                    paramLabel.Dock = DockStyle.Top;
                    paramLabel.Anchor = AnchorStyles.None;
                    paramLabel.Margin = new Padding(0, 10, 0, 0);
                    panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                    panel.Controls.Add(paramLabel, 1, panel.RowStyles.Count - 1);
                }

                panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                panel.Controls.Add(paramControlPanel, 1, panel.RowStyles.Count - 1);
                // The parameterize checkbox shares the editor's row, in column 0.
                panel.Controls.Add(parametizeCheckBox, 0, panel.RowStyles.Count - 1);

                panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));

                separator = new Label();
                separator.Text = "";
                separator.Dock = DockStyle.Fill;
                separator.BorderStyle = BorderStyle.None;
                separator.Height = LABEL_SEPARATOR_HEIGHT;
                separator.BackColor = LABEL_SEPARATOR_COLOR;
                separator.Visible = false;
                panel.Controls.Add(separator, 1, panel.RowStyles.Count - 1);
            } else {
                panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                panel.Controls.Add(paramControlPanel, 1, panel.RowStyles.Count - 1);
                panel.Controls.Add(parametizeCheckBox, 0, panel.RowStyles.Count - 1);

                if (addParamLabel) {
                    paramLabel.Height = PARAMETER_TRACKBAR_HEIGHT;
                    paramLabel.Dock = DockStyle.Top;
                    paramLabel.Anchor = AnchorStyles.None;
                    panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                    panel.Controls.Add(paramLabel, 1, panel.RowStyles.Count - 1);
                }
            }

            return separator;
        }

        /// <summary>
        /// Creates an panel holding both an operator's input, as well as a checkbox that indicates if
        /// the parameter should only be specified and updated for tri-parameter study situations.
        /// </summary>
        /// <param name="input">The pin associated with this parameter.</param>
        /// <param name="paramControl">The actual control which takes user input.</param>
        /// <returns></returns>
        private static System.Windows.Forms.TableLayoutPanel createOpInputPanel(OperatorPin input, Control paramControl, string typeName) {
            System.Windows.Forms.TableLayoutPanel tPanel = new System.Windows.Forms.TableLayoutPanel();
            tPanel.ColumnCount = 2;
            tPanel.Dock = DockStyle.Fill;
            tPanel.AutoSize = true;
            tPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100.0f));
            tPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            // Output pins leave the panel empty unless they are image or string pins.
            if (!input.IsOutput || typeName == typeof(Image).ToString() || typeName == typeof(string).ToString()) {
                tPanel.Controls.Add(paramControl, 1, 0);
            }

            return tPanel;
        }

        /// <summary>
        /// Creates a label for an image based on its bit precision.
        /// </summary>
        /// <param name="fendevoOp">The fendevo operator the image relates to.</param>
        /// <param name="input">The pin the image is associated with.</param>
        /// <returns></returns>
        private Control createImageLabel(FendevoOp fendevoOp, OperatorPin input, Image inputImage) {
            FendevoImageOperand imageOperand = fendevoOp.OperandsInfo[input.Name] as FendevoImageOperand;
            Panel label = null;

            if (singleFrameMode) {
                // The time offset editor is shown only when support is licensed and the product
                // configuration is not SV6100S.
                bool displayOffset = Settings.IsSupportLicensed && !(GlobalInfo.ProductConfiguration == ProductConfig.SV6100S);
				ExpandablePanelEx panel = new ExpandablePanelEx(new TOffsetParamsPanel(displayOffset));
                panel.Text = input.Name;

                // Without an existing image operand the offset panel is neither populated nor
                // wired, so its edits are not captured.
                if (imageOperand != null) {
                    TOffsetParamsPanel toParams = (TOffsetParamsPanel)panel.HostedControl;
                    toParams.IsOffset = imageOperand.IsOffset;
                    toParams.OffsetValue = (int)imageOperand.TOffset.Value;
                    toParams.OffsetBase = (OffsetType)imageOperand.TOffset.Type;
                    toParams.Tag = input;
					toParams.ParamsChanged += new EventHandler(HandleTParamsChanged);
                }

                label = panel;
            } else {
                label = new PanelEx() {
                    Text = input.Name
                };
            }

            if (inputImage != null && !string.IsNullOrEmpty(inputImage.Name)) {
                label.Text += ": " + inputImage.Name;
            }

            return label;
        }
        #endregion

        #region Control Creation
        /// <summary>
        /// Creates a new boolean indicator from a pin in an operator.
        /// </summary>
        /// <param name="fendevoOp">The FENDEVO operator the pin belongs to.</param>
        /// <param name="input">The pin information.</param>
        /// <returns>A new checkbox indicating the status of a single bit option for an operator.</returns>
        private Control createFlagControl(FendevoOp fendevoOp, OperatorPin input) {
            CheckBox flagCheckbox = new CheckBox();
            flagCheckbox.AutoSize = true;
            flagCheckbox.Text = input.Name;
            if (fendevoOp.OperandsInfo[input.Name] is bool) {
                flagCheckbox.Checked = (bool)(fendevoOp.OperandsInfo[input.Name]);
            } else {
                bool isChecked = false;

                // With no stored bool, a pin default that rounds to 1 means checked; any other
                // default means unchecked.
                if ((int)Math.Round(input.DefaultValue) == 1) {
                    isChecked = true;
                }

                flagCheckbox.Checked = isChecked;
                fendevoOp.OperandsInfo[input.Name] = isChecked;
            }
            flagCheckbox.CheckedChanged += new EventHandler(checkBox_CheckedChanged);

            return flagCheckbox;
        }

        /// <summary>
        /// Creates a new string input control from a pin in an operator.
        /// </summary>
        /// <param name="fendevoOp">The FENDEVO operator the pin belongs to.</param>
        /// <param name="input">The pin information.</param>
        /// <returns>A new textbox to store a string value on an operator.</returns>
        private Control createStringControl(FendevoOp fendevoOp, OperatorPin input) {
            TextBox textBox = new TextBox();

            if (fendevoOp.OperandsInfo[input.Name] is string) {
                string svalue = (string)(fendevoOp.OperandsInfo[input.Name]);
                textBox.Text = svalue;
            } else {
                textBox.Text = "";
                // An empty string is stored so the operand is never missing for a string pin.
                fendevoOp.OperandsInfo[input.Name] = textBox.Text;
            }

            textBox.TextChanged += new EventHandler(textBox_ValueChanged);

            return textBox;
        }

		private Control createEnumControl(FendevoOp fendevoOp, OperatorPin input) {
			System.Windows.Forms.ComboBox combo = new System.Windows.Forms.ComboBox();
			combo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			combo.Sorted = false;
			Array enums = Enum.GetValues(input.Type);
			for (int i = 0; i < enums.Length; i++) {
				combo.Items.Add(enums.GetValue(i));
			}

			if (fendevoOp.OperandsInfo[input.Name] is int || fendevoOp.OperandsInfo[input.Name] is Enum) {
				int index = (int)(fendevoOp.OperandsInfo[input.Name]);

				int val = 0;

				// The stored enum value is mapped back to its position in the value list. An
				// unmatched value selects the first entry.
				for (int i = 0; i < enums.Length; i++) {
					if ((int)enums.GetValue(i) == index) {
						val = i;
						break;
					}
				}

				combo.SelectedIndex = val;
			} else {
				combo.SelectedIndex = 0;
				// With nothing stored, the first enum value becomes the operand so execution
				// always has a value.
				fendevoOp.OperandsInfo[input.Name] = enums.GetValue(0);
			}

			combo.SelectedValueChanged += new EventHandler(enumBox_SelectedValueChanged);
			return combo;
		}

		private Control createStringListEnum(FendevoOp fendevoOp, OperatorPin input) {
			System.Windows.Forms.ComboBox combo = new System.Windows.Forms.ComboBox();
			combo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			combo.Sorted = false;

			if(input.ObjectStringRepresentation == "") input.ObjectStringRepresentation = input.Name;
			string eval = input.ObjectStringRepresentation;

			// The braces and line breaks around the list text are stripped, and each remaining
			// line is searched for its first quoted string.
			eval = eval.Replace("{\r\n ", "");
			eval = eval.Replace("\r\n}", "");
			List<string> words = new List<string>();
			string[] split = eval.Split(new char[] { '\r' });

			for (int ip = 0; ip < split.Length; ip++) {
				int index = split[ip].IndexOf('"', 0);
				// quotedLength is the length between the first and second quote. A line with fewer than two
				// quotes gives quotedLength <= 0 and is skipped.
				int quotedLength = split[ip].IndexOf('"', index + 1) - index - 1;
				if (index >= 0 && quotedLength > 0) {
					words.Add(split[ip].Substring(index + 1, quotedLength));
				}
			}

			// The first quoted word is not offered as a choice; options start from the second.
			for (int i = 1; i < words.Count; i++) {
				combo.Items.Add(words[i]);
			}

			int selection = 0;

            if (fendevoOp.OperandsInfo[input.Name] != null) {
                // FindString matches by prefix and returns -1 when nothing matches, which falls
                // back to the first option below.
                selection = combo.FindString(fendevoOp.OperandsInfo[input.Name].ToString());
            }

            combo.SelectedIndex = (selection >= 0 && selection < combo.Items.Count) ? selection : 0;
			combo.SelectedValueChanged += new EventHandler(enumBox_SelectedValueChanged);

			return combo;
		}

		/// <summary>
		/// Creates a new range indicator from two integer values.
		/// </summary>
		/// <param name="fendevoOp">The FENDEVO operator the pin belongs to.</param>
		/// <param name="input">The pin information.</param>
		/// <returns>A new track bar indicating a range of values, with both upper and lower bounds.</returns>
        private Control createRangeControl(FendevoOp fendevoOp, OperatorPin input) {
            ComboRangeBar rangeBar = new ComboRangeBar();
            rangeBar.Minimum = 0;
            // DefaultMaxInteger (65535) is the fallback upper bound when no attribute supplies
            // one.
            rangeBar.Maximum = DefaultMaxInteger;

			if (fendevoOp.OperandsInfo[input.Name] is Range<int>) {
				rangeBar.LowerValue = ((Range<int>)fendevoOp.OperandsInfo[input.Name]).Min;
				rangeBar.UpperValue = ((Range<int>)fendevoOp.OperandsInfo[input.Name]).Max;
			} else {
				if (!string.IsNullOrEmpty(input.Description)) {
					//Check to see if we need to retrieve some parameters from the image we're looking at
					if (input.Description.Contains("MinValue") ||
						input.Description.Contains("MaxValue") ||
						input.Description.Contains("DefaultValue")) {
                            InputAttribute attr = input.GetInputAttributes();

                            if (resolveInputAttributes(fendevoOp.op, input, ref attr)) {
                                inputDependentParameters.Add(input, rangeBar);
                            }

                            // Pins without a resolved bound keep the 0..65535 default range.
                            if (!double.IsNaN(attr.MinValue)) {
                                rangeBar.Minimum = (float)attr.MinValue;
                            }

                            if (!double.IsNaN(attr.MaxValue)) {
                                rangeBar.Maximum = (float)attr.MaxValue;
                            }
                        }
                    }

                    //Add callback to the parameter for updates
                    fendevoOp.OperandsInfo[input.Name] = new Range<int>((int)(rangeBar.LowerValue), (int)(rangeBar.UpperValue));
            }

			rangeBar.RangeChanged += new EventHandler(rangeBar_ValueChanged);

            // A zero-width range leaves nothing to choose, so the bar is disabled.
            rangeBar.Enabled = !(rangeBar.Minimum == rangeBar.Maximum);
            return rangeBar;
        }

        /// <summary>
        /// Creates a new floating point value indicator.
        /// </summary>
        /// <param name="fendevoOp">The FENDEVO operator the pin belongs to.</param>
        /// <param name="input">The pin information.</param>
        /// <returns>A textbox associated with the floating point value.</returns>
        private Control createFloatControl(FendevoOp fendevoOp, OperatorPin input) {
            bool valueSet = false;

            FloatComboTrackBar trackbar = new FloatComboTrackBar();
            trackbar.Height = PARAMETER_TRACKBAR_HEIGHT;
            trackbar.Margin = new Padding(0, 0, 0, 0);
            trackbar.Dock = DockStyle.Top;
            trackbar.Minimum = -1.0f;
            trackbar.Maximum = 1.0f;
            trackbar.Increment = 0.01f;

            InputAttribute attr = input.GetInputAttributes();

            if (resolveInputAttributes(fendevoOp.op, input, ref attr)) {
                inputDependentParameters.Add(input, trackbar);
            }

            if (!double.IsNaN(attr.MinValue)) {
                trackbar.Minimum = (float)attr.MinValue;
            }

            if (!double.IsNaN(attr.MaxValue)) {
                trackbar.Maximum = (float)attr.MaxValue;
            }

            //Automatically adjust max resolution/step size
            if ((trackbar.Maximum - trackbar.Minimum) / trackbar.Increment > 1000) {
                trackbar.Increment = (trackbar.Maximum - trackbar.Minimum) / 1000.0f;
            }

            // The same cap at 5000 positions applies to the spin box step. It is then limited to
            // at most 1.0 further down.
            if ((trackbar.Maximum - trackbar.Minimum) / trackbar.ValueUpDownBoxIncrement > 5000) {
                trackbar.ValueUpDownBoxIncrement = (trackbar.Maximum - trackbar.Minimum) / 5000.0f;
            }

            if (trackbar.Maximum > TRACK_BAR_EXPONENT_MAX) {
                // A nonlinear slider is used for large maxima. For example, Maximum 5270 gives
                // (5000 / 5000) + 1 = 2, and Maximum 65535 gives 14, which is capped to 3.
                trackbar.Exponent = Math.Min((float)((trackbar.Maximum - TRACK_BAR_EXPONENT_MAX) / 5000 + 1), 3);
            }

            // A float already stored on the operand wins over the attribute default.
            if (fendevoOp.OperandsInfo[input.Name] is float) {
                trackbar.Value = (float)(fendevoOp.OperandsInfo[input.Name]);
                trackbar.TrackBar.TickStyle = TickStyle.None;
                valueSet = true;
            } else {
                if (attr.DefaultValue == double.NaN) {
                    trackbar.Value = 0.5f;
                } else if (!valueSet && !double.IsNaN(attr.DefaultValue)) {
                    trackbar.Value = (float)attr.DefaultValue;
                }

                // A pin bound to a named variable keeps the variable name as its operand instead
                // of a number.
                if (!fendevoOp.IsVariable(input)) {
                    fendevoOp.OperandsInfo[input.Name] = trackbar.Value;
                }
            }

            // The spin box never steps by more than 1.0, even for small ranges where the
            // computation above left it larger.
            trackbar.ValueUpDownBoxIncrement = Math.Min(trackbar.ValueUpDownBoxIncrement, 1.0f);
            trackbar.ValueChanged += new EventHandler(trackBar_ValueChanged);

            return trackbar;
        }

        /// <summary>
        /// Creates a new integer value indicator.
        /// </summary>
        /// <param name="fendevoOp">The FENDEVO operator the pin belongs to.</param>
        /// <param name="input">The pin information.</param>
        /// <returns>A textbox associated with the integer value.</returns>
        private Control createIntegerControl(FendevoOp fendevoOp, OperatorPin input) {
            bool valueSet = false;

            SingleComboTrackBar trackbar = new SingleComboTrackBar();
            trackbar.Minimum = 0;
            trackbar.Maximum = DefaultMaxInteger;
            trackbar.Height = PARAMETER_TRACKBAR_HEIGHT;
            trackbar.Margin = new Padding(0, 0, 0, 0);
            trackbar.Dock = DockStyle.Top;

            InputAttribute attr = input.GetInputAttributes();

            if (resolveInputAttributes(fendevoOp.op, input, ref attr)) {
                inputDependentParameters.Add(input, trackbar);
            }

            if (!double.IsNaN(attr.MinValue)) {
                trackbar.Minimum = (int)attr.MinValue;
            }

            if (!double.IsNaN(attr.MaxValue)) {
                trackbar.Maximum = (int)attr.MaxValue;
            }

            // A stored int or a float truncated to int wins. The attribute default is only applied
            // when nothing was stored.
            if (fendevoOp.OperandsInfo[input.Name] is int || fendevoOp.OperandsInfo[input.Name] is float) {
                trackbar.Value = (int)Convert.ToSingle(fendevoOp.OperandsInfo[input.Name]);
                valueSet = true;
            } else {
                trackbar.Value = double.IsNaN(attr.DefaultValue) ? 0 : (int)attr.DefaultValue;

                if (!fendevoOp.IsVariable(input)) {
                    fendevoOp.OperandsInfo[input.Name] = trackbar.Value;
                }
            }

            if (!valueSet && !double.IsNaN(attr.DefaultValue)) {
                trackbar.Value = (int)attr.DefaultValue;
            }

            if (trackbar.Maximum > TRACK_BAR_EXPONENT_MAX) {
                // Integer version of the float exponent rule. For example, Maximum 65535 gives 14,
                // which is capped to 3; Maximum 1000 gives 1.
                trackbar.Exponent = Math.Min((int)((trackbar.Maximum - TRACK_BAR_EXPONENT_MAX) / 5000 + 1), 3);
            }

            trackbar.ValueChanged += new EventHandler(trackBar_ValueChanged);
            return trackbar;
        }

		/// <summary>
		/// Creates a new imageOperand control using a FOV.
		/// </summary>
		/// <param name="fendevoOp">The FENDEVO operator the pin belongs to.</param>
		/// <param name="showImage">Whether the image preview should be shown or not.</param>
		/// <param name="fov">The FOV.</param>
		/// <param name="input">The pin information.</param>
		/// <returns>A combobox populated with valid channel/mask combinations associated with the image.</returns>
		private Control createImageControl(FendevoOp fendevoOp, bool showImage, FieldViewer viewer,
			Field fov, OperatorPin input, out Image inputImage) {
			FendevoImageOperand imageOperand = fendevoOp.OperandsInfo[input.Name] as FendevoImageOperand;

			if (imageOperand == null) {
				imageOperand = new FendevoImageOperand();
				var tabStrip = viewer.LastSelectedTabStrip;
				// When the channel tab strip was not the last one used, both the active channel
				// and the active mask are taken over.
				if (tabStrip != viewer.ChanTabs) {
					//FlatIndex is used for convenience as channel/mask selection is synchronized and does
					//not make sense independently imo.  Mask selection precedes channel selection (always
					//have a valid mask selection, even if we have no masks; channel index has to be selected
					//because the first channel could simply be empty (so no mask))
					var flatIndex = new ChannelMaskPair(viewer.ActiveChannelIndex, viewer.ActiveMaskIndex);
					imageOperand.ChannelIndex = flatIndex.Channel;

					//Check if it actually contains a mask
					int numMasks = ImagingUtility.GetMasks(fov, imageOperand.ChannelIndex).Length;
					// A mask index past the channel's mask count means the channel has no such
					// mask, so -1 selects the whole channel.
					if (flatIndex.Mask < numMasks) {
						imageOperand.MaskIndex = flatIndex.Mask;
					} else {
						imageOperand.MaskIndex = -1;
					}
				} else {
					//Use channel index from viewer, or channel 0 if none
					imageOperand.ChannelIndex = Math.Max(0, viewer.ActiveChannelIndex);
					imageOperand.MaskIndex = -1;
				}

				// The new operand is stored so later calls to this method, and drag-drops, reuse
				// and mutate the same object.
				fendevoOp.OperandsInfo[input.Name] = imageOperand;
			}

			ImageParameterViewModel vm = new ImageParameterViewModel(input, fendevoOp, null);

			vm.ImageSource = new FieldImageSource(FieldSource);

			var control = new System.Windows.Forms.Integration.ElementHost() {
				BackColor = System.Drawing.SystemColors.Control,
				AutoSize = true,
				Child = new Views.ImageParameterView() { ViewModel = vm }
			};
			vm.PropertyChanged += vm_PropertyChanged;

			// The image is chosen later through the view model, so callers always receive null
			// here.
			inputImage = null;
			return control;
		}

		void vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			switch (e.PropertyName) {
				// Only selection changes rebind the pin's image; other view-model properties are
				// ignored.
				case "IsSelected":
					HandleImageParamChanged(sender, e);
					break;
			}
		}

		#endregion

		#region Event Handlers
		protected void HandleImageParamChanged(object sender, EventArgs e) {
			ImageParameterViewModel vm = sender as ImageParameterViewModel;
			if (vm == null) { return; }

			// Rebinding the pin's image changes image-dependent bounds, so the dependent controls
			// are re-resolved right after.
			pinToImage[vm.Pin] = vm.ImageSource.GetDisplayedImage();

			resolveInputDependentSettings();
		}

		/// <summary>
		/// Updates all UI elements dependent upon the variable selection combo box.
		/// </summary>
		protected void HandleVariableChanged(object sender, EventArgs e) {
			System.Windows.Forms.ComboBox combo = sender as System.Windows.Forms.ComboBox;
			string content = combo.Text.Trim();
			System.Windows.Forms.Control target = combo.Tag as System.Windows.Forms.Control;

			if (content.Equals(NO_ENTRY)) {
				trackBar_ValueChanged(target, null);

				if (combo.Width != VARAIBLE_NAME_BOX_WIDTH) {
					int newWidth = VARAIBLE_NAME_BOX_WIDTH;

					// The width is changed in 5-pixel steps before landing exactly on the target,
					// giving a visible shrink.
					while (combo.Width - 5 > newWidth) {
						combo.Width = combo.Width - 5;
					}
					combo.Width = newWidth;
				}

				target.Visible = content.Equals(NO_ENTRY);
			} else {
				target.Visible = content.Equals(NO_ENTRY);

				if (combo.Width == VARAIBLE_NAME_BOX_WIDTH) {
					// A named variable widens the box to nearly the parent width, leaving 45
					// pixels, and hides the numeric editor.
					int newWidth = Parent.Width - 45;

					while (combo.Width + 5 < newWidth) {
						combo.Width = combo.Width + 5;
					}
					combo.Width = newWidth;
				}

				OperatorPin input = target.Tag as OperatorPin;
				fendevoOp.OperandsInfo[input.Name] = content;
			}
		}

        protected void HandleVariableNameGainedFocus(object sender, EventArgs e) {
			System.Windows.Forms.ComboBox combo = sender as System.Windows.Forms.ComboBox;
            // The list is refreshed from the shared variable list on every focus.
            combo.Items.Clear();
            combo.Items.AddRange(variableNames.ToArray());

            // Switching to another box first ends editing on the previous one, then records the
            // name being edited.
            if (currentVariableBox != combo) {
                if (currentVariableBox != null) {
                    HandleVariableNameLostFocus(currentVariableBox, null);
                }
				currentVariableBox = combo;
				editingName = currentVariableBox.Text.Trim();
            }
        }

        protected void HandleVariableNameValidation(object sender, System.ComponentModel.CancelEventArgs e) {
			System.Windows.Forms.ComboBox combo = sender as System.Windows.Forms.ComboBox;
			string content = combo.Text.Trim();

			// Existing names and boxes other than the one being edited need no validation.
			if (variableNames.Contains(content) || currentVariableBox != combo) {
				return;
			}

            if (content.Length > 0) {
				if (!variableNames.Variables.Contains(content) && content.Length > 0) {
                    variableNames.Add(content);
                    combo.Items.Clear();
                    combo.Items.AddRange(variableNames.ToArray());
                    editingName = NO_ENTRY;
                }
            } else {
                // An empty entry reverts to the "(None)" marker.
                combo.Text = NO_ENTRY;
            }
        }

        protected void HandleVariableNameLostFocus(object sender, EventArgs e) {
        }

        protected void HandleVariableNameKeyDown(object sender, KeyEventArgs e) {
			System.Windows.Forms.ComboBox combo = sender as System.Windows.Forms.ComboBox;
			string content = combo.Text.Trim();

            if (e.KeyCode == Keys.Return) {
				// Return on a box whose text differs from the name under edit means a rename, or a
				// delete when the text is empty.
				if (!editingName.Equals(NO_ENTRY) && !content.Equals(editingName)) {
					// Renaming or deleting variable name logic
					if (content.Length > 0) {
						string msg = String.Format("Do you want to rename the instance of the variable \"{0}\" to \"{1}\"?\n" +
												   "This will replace all instances of that variable in the current recipe.", editingName, content);
						DialogResult result = MessageBox.Show(msg, "Variable renaming", MessageBoxButtons.YesNoCancel);
						if (result == DialogResult.Yes) {
							RenameVariable(editingName, content);
							editingName = content;
						} else if (result == DialogResult.Cancel) {
							// Cancel leaves both the variable and the name under edit unchanged.
							return;
						}
					} else {
						string msg = String.Format("Do you want to delete the instance of the variable \"{0}\"?\n" +
													"This will delete all instances of that variable in the current recipe and set it to 0.", editingName);
						DialogResult result = MessageBox.Show(msg, "Variable deleting", MessageBoxButtons.YesNoCancel);
						if (result == DialogResult.Yes) {
							string target = editingName;
							variableNames.Remove(target);
							siblingPanel.DeleteVariable(target);

							//Reset the combo boxes
							foreach (System.Windows.Forms.ComboBox box in variableNameEntries) {
								if (box.Text.Equals(target)) {
									box.Width = VARAIBLE_NAME_BOX_WIDTH;
									box.Text = NO_ENTRY;
								}
							}
							combo.Width = VARAIBLE_NAME_BOX_WIDTH;
							combo.Text = NO_ENTRY;
							editingName = NO_ENTRY;
							return;
						}
					}
				}

				// A name not already present is added as a new variable.
				if (!variableNames.Contains(content) && content.Length > 0) {
					variableNames.Add(content);
					editingName = content;
				}
			}
		}

		protected void HandleVariableListOpened(object sender, EventArgs e) {
			System.Windows.Forms.ComboBox combo = sender as System.Windows.Forms.ComboBox;
			combo.Items.Clear();
            // The order here is relied on by HandleVariableSelected: index 0 is "(None)", 1 is
            // "(Expression)", and variables follow.
            combo.Items.Add(NO_ENTRY);
            combo.Items.Add(VAR_EXPRESSION);
			combo.Items.AddRange(variableNames.ToArray());
			combo.Width = Parent.Width - VARIABLE_PADDING_WIDTH;

			System.Windows.Forms.Control target = combo.Tag as System.Windows.Forms.Control;
			// The numeric editor is hidden while the list is open; the selection handler decides
			// whether it returns.
			target.Visible = false;
		}

		protected void HandleVariableSelected(object sender, EventArgs e)
		{
			System.Windows.Forms.ComboBox box = sender as System.Windows.Forms.ComboBox;
			editingName = box.Text;

			currentVariableBox = box;
            // first item is none, second item is expression all others are variables
			bool isConfiguringManually = currentVariableBox.SelectedIndex <= 1;
            currentVariableBox.Width = isConfiguringManually ? VARAIBLE_NAME_BOX_WIDTH : Parent.Width - VARIABLE_PADDING_WIDTH;

            Control target = box.Tag as Control;
            target.Visible = isConfiguringManually;

			// The editor's value is captured first, then SetParameter overwrites the operand with
			// the box text.
			trackBar_ValueChanged(target, null);

			OperatorPin input = target.Tag as OperatorPin;
			fendevoOp.SetParameter(input, box.Text);
		}

		private void helpButton_Click(object sender, EventArgs e) {
			HelpManager.ShowHelp(new ContainerControl(), GlobalInfo.HelpFilePath, fendevoOp.op.HelpLink);
		}

        protected void closeButton_Click(object sender, EventArgs e) {
            ClosePanelClick?.Invoke(this, EventArgs.Empty);
        }

        private void executeButton_PopupContainerLoad(object sender, EventArgs e) {
            ButtonItem button = sender as ButtonItem;
            if (button == null) { return; }

            ValbeVio.MainGUI.Controls.ZTRangeControl trangeControl = null;

            //Populate with the last range used by this button, if applicable
            trangeControl = new ValbeVio.MainGUI.Controls.ZTRangeControl();
            // The popup reopens with the range chosen last time, which the unload handler stored
            // in the button's Tag.
            if (button.Tag is ZTRange) {
                trangeControl.Ranges = button.Tag as ZTRange;
            }

			RecognitionFrame frame = FindForm() as RecognitionFrame;

			if (frame != null) {
				int max = 0;

				max = frame.ActiveFov.BaseSpan;
				// Indices are zero-based, so the maximum is the count minus 1, and an empty axis
				// gives 0.
				trangeControl.TMax = max > 0 ? max - 1 : 0;
				max = frame.ActiveFov.BaseDepth;
				trangeControl.ZMax = max > 0 ? max - 1 : 0;
			}

			PopupContainerControl popupControl = button.PopupContainerControl;
			popupControl.Controls.Add(trangeControl);

            trangeControl.Location = popupControl.ClientRectangle.Location;
            popupControl.ClientSize = trangeControl.Size;
        }

        private void executeButton_PopupContainerUnload(object sender, EventArgs e) {
            ButtonItem button = (ButtonItem)sender;
            if (button.PopupContainerControl != null) {
                // Only the first hosted control is read; it is the range control added on load.
                ValbeVio.MainGUI.Controls.ZTRangeControl trangeControl = button.PopupContainerControl.Controls[0] as ValbeVio.MainGUI.Controls.ZTRangeControl;
                    
                if (trangeControl != null) {
                    button.Tag = trangeControl.Ranges;
                }
            }
        }

		#endregion

		#region Frame Syncing
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IFrameCursor Guide {
			get {
				return guide;
			}
			set {
				guide = value;
			}
		}
		private IFrameCursor guide;

		void IFrameSynced.Sync(FrameDims dims, SeekContext context) {
			OnFrameSync(dims, context);
		}

		protected virtual void OnFrameSync(FrameDims dims, SeekContext context) {
			// Only axis moves re-render images; other seek contexts are ignored.
			if (context != SeekContext.Axis) { return; }

			int Z = guide.Z;
			int T = guide.T;

			foreach (System.Windows.Forms.Control control in panel.Controls) {
				PictureBox imageBox = control as PictureBox;

				if (imageBox != null && imageBox.Tag is OperatorPin) {
					OperatorPin key = (OperatorPin)imageBox.Tag;
					Image image;
					// Images tagged as preview templates are clones, so the live preview from the
					// previews table is drawn instead.
					if (pinToImage.TryGetValue(key, out image) && !image.Tags.Contains("OpPreviewTemplate~")) {
						imageBox.Image = ImageVis.ToBitmap(image, Z, T, imageBox.Size, GlobalOperations.GetChannelMapping(image, false), OnMissing.DrawSpecial);
					} else if (previews.TryGetValue(key, out image)) {
						imageBox.Image = ImageVis.ToBitmap(image, Z, T, imageBox.Size, GlobalOperations.GetChannelMapping(image, false), OnMissing.DrawSpecial);
					}
				}
			}

			handleInputChange(Z, T);
		}

		private Image ShowOutput(PictureBox pbox, OperatorPin pin, Field fov, FendevoImageOperand info, int z, int t) {
			//Check that the input image has been created and contains valid data, continue if it has, exit if not.
			if (fov == null) {
				return null;
			}

			Image outputImage = null;

			// Mask index >= 0 selects a mask, otherwise a channel. With neither, a fresh output is
			// prepared from channel 0 and one block is filled at z, t.
			if (info.MaskIndex >= 0) {
				outputImage = ImagingUtility.GetMask(fov, info.ChannelIndex, info.MaskIndex);
			} else if (info.ChannelIndex >= 0) {
				outputImage = ImagingUtility.GetChannel(fov, info.ChannelIndex);
			} else {
				FENDEVOManagedInterface.PrepOutput(fov.Channels[0] as Image, ref outputImage);
				outputImage.FillBlock(z, t);
			}

			if (outputImage != null && outputImage.IsValid) {
				if (pin.IsInput) {
					pinToImage[pin] = outputImage;
				}
				//If empty image is used, we have to allocate at least one block to prevent the operation from failing
				Image previewImage = null;
				// An empty block gets an empty placeholder image instead of a clone.
				if (outputImage.IsValid && !outputImage.IsEmptyBlock(z, t))
					previewImage = outputImage.Clone(z, t, false);
				else
					previewImage = new Image();

				// The tag records the source image's ID and marks the clone so frame sync skips
				// it.
				previewImage.Tags["OpPreviewTemplate~"] = outputImage.ID;

				if (previews == null) {
					previews = new Dictionary<OperatorPin, Image>();
				}
				previews[pin] = previewImage;

				pbox.Image = ImageVis.ToBitmap(outputImage, z, t, pbox.Size, GlobalOperations.GetChannelMapping(outputImage, false), OnMissing.DrawSpecial);
			}

			return outputImage;
		}

        /// <summary>
        /// Returns the value of an operand based on the name of the operand/pin.
        /// </summary>
        /// <param name="operandName">The name of the pin corresponding to the operand.</param>
        /// <returns></returns>
        public object GetOperandValue(string operandName) {
            return fendevoOp.OperandsInfo[operandName];
        }

        /// <summary>
        /// Returns the value of an operand based on the index of the pin it is attached to.
        /// </summary>
        /// <param name="operandIndex">The index of the operand.</param>
        /// <returns></returns>
        public object GetOperandValue(int operandIndex) {
            if (fendevoOp.op == null || fendevoOp.op.Inputs == null || operandIndex < 0 ||
                operandIndex >= fendevoOp.op.Inputs.Count) {
                return null;
            } else {
                return fendevoOp.OperandsInfo[((OperatorPin)(fendevoOp.op.Inputs[operandIndex])).Name];
            }
        }

		/// <summary>
		/// Toggle showing or hiding the preview image.
		/// </summary>
		protected void previewCheckbox_CheckedChanged(object sender, EventArgs e) {
			// Setting Checked to its current value can still raise the event; the guard avoids a
			// redundant preview.
			if (preview == previewCheckbox.Checked) { return; }
			preview = previewCheckbox.Checked;
			UpdateDisplayForPreviewState();
			PreviewStateChanged?.Invoke(this, null);
		}

		/// <summary>
		/// Handles changing display in the event that the preview state has changed
		/// </summary>
		protected virtual void UpdateDisplayForPreviewState() {
			previewOp();
		}

		/// <summary>
		/// Starts the execution of the operation(s) in the selected Z/T range
		/// </summary>
		/// <param name="sender">The clicked ButtonItem</param>
		/// <param name="e">Event arguments</param>
		[Spec(563)]
		protected virtual void applyTRangeButton_Click(object sender, EventArgs e) {
			var button = sender as ButtonItem;
			if (button == null) { return; }
			ToolBarAndMenuManager.Instance.CollapseItem(button);
			CaptureExecutionInput(button.Tag);
			// A range only exists if the popup was opened. Otherwise the whole Z/T extent is used.
			executionRange = button.Tag as ZTRange;

			if (executionRange == null) {  //Prevents issues if range selection dialog isn't opened
				executionRange = ZTRange.Infinite;
			}
			OnOpExecuted();
		}

		/// <summary>
		/// Starts the execution of the operation(s) in the current Z/T range
		/// </summary>
		/// <param name="sender">The clicked button</param>
		/// <param name="e">Event arguments</param>
		[Spec(562)]
		protected void executeButton_Click(object sender, EventArgs e) {
			CaptureExecutionInput(executeButton.Tag);
			// Null means the current frame only.
			executionRange = null;
			OnOpExecuted();
			updateSource();
		}

		/// <summary>
		/// Packages up information regarding the executed operator and prepares it for later execution
		/// </summary>
		/// <param name="executionArgs">The original Tag of the execute button, to maintain information passed from its creator</param>
		protected void CaptureExecutionInput(object executionArgs) {
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

			foreach (System.Windows.Forms.Control control in operandsSource.Values) {
				// Hidden editors, such as those of variable-bound pins, are not captured, so their
				// operands keep what is stored.
				if (!control.Visible) { continue; }
				captureControlValue(control);
			}

			this.Tag = executionArgs;

			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
		}

		/// <summary>
		/// Raises the OpExecuted event.
		/// </summary>
		protected virtual void OnOpExecuted() {
			OpExecuted?.Invoke(this, EventArgs.Empty);
		}

		protected void enumBox_SelectedValueChanged(object sender, EventArgs e) {
			captureControlValue(sender);
			previewOp();
		}

		protected void textBox_ValueChanged(object sender, EventArgs e) {
			captureControlValue(sender);
			previewOp();
		}

		protected virtual void trackBar_ValueChanged(object sender, EventArgs e) {
			captureControlValue(sender);
			previewOp();
		}

		protected virtual void rangeBar_ValueChanged(object sender, EventArgs e) {
			captureControlValue(sender);
			previewOp();
		}

		protected void checkBox_CheckedChanged(object sender, EventArgs e) {
			captureControlValue(sender);
			previewOp();
		}

		/// <summary>
		/// Takes the value of a control and links it to the corresponding operator and operand.
		/// </summary>
		/// <param name="control">The GUI control which takes user input.</param>
		protected void captureControlValue(object control) {
			if (fendevoOp == null || fendevoOp.OperandsInfo == null) { return; }
			OperatorPin pin = null;

			if (control is SingleComboTrackBar) {
				SingleComboTrackBar rangebar = (SingleComboTrackBar)control;
				pin = (OperatorPin)rangebar.Tag;
				fendevoOp.SetParameter(pin, rangebar.Value);
			} else if (control is FloatComboTrackBar) {
				FloatComboTrackBar rangebar = (FloatComboTrackBar)control;
				pin = (OperatorPin)rangebar.Tag;
				fendevoOp.SetParameter(pin, rangebar.Value);
			} else if (control is ComboRangeBar) {
				ComboRangeBar rangebar = (ComboRangeBar)control;
				pin = (OperatorPin)rangebar.Tag;
				fendevoOp.SetParameter(pin, new Range<int>((int)rangebar.LowerValue, (int)rangebar.UpperValue));
			} else if (control is System.Windows.Forms.ComboBox) {
				System.Windows.Forms.ComboBox combo = (System.Windows.Forms.ComboBox)control;
				pin = (OperatorPin)combo.Tag;
				fendevoOp.SetParameter(pin, combo.SelectedItem);
			} else if (control is CheckBox) {
				CheckBox checkbox = (CheckBox)control;
				if (checkbox.Tag is OperatorPin) {
					pin = (OperatorPin)checkbox.Tag;
					fendevoOp.SetParameter(pin, checkbox.Checked);
				} else if (checkbox.Tag is System.Windows.Forms.Control) {
					// A parameterize checkbox only reaches the pin through its editor; no value is
					// set, and the block below records its state.
					System.Windows.Forms.Control tag = (System.Windows.Forms.Control)checkbox.Tag;
					pin = (OperatorPin)tag.Tag;
				}
			} else if (control is TextBox) {
				TextBox tbox = (TextBox)control;
				if (tbox.Tag is OperatorPin) {
					pin = (OperatorPin)tbox.Tag;
					fendevoOp.SetParameter(pin, tbox.Text);
				} else if (tbox.Tag is System.Windows.Forms.Control) {
					System.Windows.Forms.Control tag = (System.Windows.Forms.Control)tbox.Tag;
					pin = (OperatorPin)tag.Tag;
					fendevoOp.SetParameter(pin, tbox.Text);
				} else if (tbox.Tag is string) {
					string str = tbox.Tag as string;

					// A string Tag is resolved by pin name. If no pin matches, SetParameter
					// receives a null pin.
					foreach (OperatorPin varpin in fendevoOp.op.Inputs) {
                        if (varpin.Name == str) {
                            pin = varpin;
                            break;
                        }
                    }

					fendevoOp.SetParameter(pin, tbox.Text);
				}
			} else if (control is FendevoOpInputOutput) {
                (control as FendevoOpInputOutput).CaptureValue();
            }

            // Each capture also records the pin's updateable flag under its name, for later
            // execution.
            if (pin != null && operandsParametized[pin] != null && operandsParametized[pin] is CheckBox) {
                CheckBox cb = (CheckBox)operandsParametized[pin];
                fendevoOp.parametizedOperands[pin.Name] = cb.Checked;
            }
		}

		/// <summary>
		/// Capture and update the TOffsetParams associated with the ImageOperand associated with this event.
		/// </summary>
		/// <param name="sender">A TOffsetParamsPanel holding the params</param>
		/// <param name="e">Event arguments</param>
		protected void HandleTParamsChanged(object sender, EventArgs e) {
			TOffsetParamsPanel tParams = (TOffsetParamsPanel)sender;
			FendevoImageOperand imageOperand = (FendevoImageOperand)fendevoOp.OperandsInfo[((OperatorPin)tParams.Tag).Name];

			imageOperand.IsOffset = tParams.IsOffset;
			imageOperand.TOffset.Value = tParams.OffsetValue;
			imageOperand.TOffset.Variable = tParams.OffsetVariable;
			imageOperand.TOffset.Type = tParams.OffsetBase;

			// The offset changes which frame is read, so validity is re-resolved; 0, 0 are passed
			// but the current frame is what gets read.
			handleInputChange(0, 0);
		}

		/// <summary>
		/// Executes an operation on the currently active Field.
		/// </summary>
		protected virtual void previewOp() {
			// A preview runs only when enabled and visible, and always into temporary outputs
			// (finalOutput false).
			if (previewCheckbox.Checked && Visible) {
				ExecuteOp(false);

				OnOpPreviewed();
			}
		}

		/// <summary>
		/// Executes an operation on the currently active Field with the right framesync for the current status
		/// </summary>
		/// <param name="finalOutput">If true, applies effects to the original Channel/Mask; otherwise, apply to a temporary Channel/Mask.</param>
		public virtual bool ExecuteOp(bool finalOutput) {
			RecognitionFrame frame = MainForm.GetParentForm(this) as RecognitionFrame;
			if (frame == null || frame.ActiveFov == null) {
				return false;
			}
			// Wizard mode never executes from this panel; the return value false reports that.
			if (ViewMode == OpViewMode.Wizard) {
				return false;
			}
			// A 1x1 range at the frame's current Z and T, with step 1 on both axes.
			ZTRange currRange = new ZTRange(frame.Z, frame.T, frame.Z, frame.T, 1, 1);
			return ExecuteOp(finalOutput, currRange);
		}

		/// <summary>
		/// Executes an operation on the currently active Field within the provided Z/T range
		/// </summary>
		/// <param name="finalOutput">If true, applies effects to the original Channel/Mask; otherwise, apply to a temporary Channel/Mask.</param>
		public virtual bool ExecuteOp(bool finalOutput, ZTRange applyRange) {
			RecognitionFrame frame = MainForm.GetParentForm(this) as RecognitionFrame;
			if (frame == null || frame.ActiveFov == null) {
				return false;
			}
			if (ViewMode == OpViewMode.Wizard) {
				return false;
			}

			Field fov = frame.ActiveFov;
			// The requested range is clipped to the field's extent. An empty intersection means
			// there is nothing to do and counts as success.
			ZTRange range = ZTRange.GetRange(fov);
			if (applyRange != null) {
				range = range.GetIntersection(applyRange);
			}
			if (range.IsEmpty) {
				return true;
			}

			Image activeImage = null;
			// The first bound input image gives the reference for resolving operands.
			foreach (OperatorPin pin in fendevoOp.op.Inputs) {
				if (!pin.IsOutput && pinToImage.TryGetValue(pin, out activeImage)) {
					break;
				}
			}

			this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
			//Normalize our operation's results
			ObjectManager.Instance.BeginObjectsRegistered();
			try {
				// A null IterateDims iterates both axes; otherwise only the letters it contains.
				bool iterateZ = fendevoOp.op.IterateDims == null || fendevoOp.op.IterateDims.ToUpper().Contains("Z");
				bool iterateT = fendevoOp.op.IterateDims == null || fendevoOp.op.IterateDims.ToUpper().Contains("T");

				Hashtable executionContext = new Hashtable();
				List<Image> changedImages = new List<Image>();

				for (int Z = range.Z.Min; Z <= range.Z.Max; Z += range.Z.Interval) {
					for (int T = range.T.Min; T <= range.T.Max; T += range.T.Interval) {
						Hashtable parametizedOperands = new Hashtable();

						//Operation's inputted parameters
						if (SVEnhancement.ResolveOpOperands(fov, activeImage, finalOutput ? null : previews, fendevoOp, parametizedOperands, Z, T, range, executionContext)) {
                            ObjectManager.Instance.Invoke(fendevoOp.op, parametizedOperands);

							bool changed = false;
							foreach (OperatorPin outPin in fendevoOp.op.Inputs) {
								if (parametizedOperands[outPin] is Image) {
									Image image = parametizedOperands[outPin] as Image;

									// Only images aliasing a source are collected; outputs among
									// them are marked modified and pushed back to the source after
									// the loop.
									if (image.AliasSource != null) {
										if (!changedImages.Contains(image))
											changedImages.Add(image);
										if (outPin.IsOutput) {
											image.Modified = true;
											changed = true;
										}
									}
								}
							}

							if (!changed) {
								changed = false;
							}

							if (!iterateT) {
								break;
							}

							// After the first T, the T loop stops if no image input uses a block
							// offset, since every frame would produce the same result.
							if (T == range.T.Min) {
								bool singleFrame = true;
								var operandsInfo = fendevoOp.OperandsInfo;
								foreach (OperatorPin input in fendevoOp.op.Inputs) {
									String inName = input.Name.ToLower();
									if (inName == "t" || inName == "tlen" || inName == "z" || inName == "zlen")
										continue;

									String varTypeName = input.Type.FullName.Trim(new[] { '&' });
									if (varTypeName == typeof(Image).ToString()) {
										FendevoImageOperand ioperand = operandsInfo[input.Name] as FendevoImageOperand;

										// A missing offset counts as a block offset, forcing the
										// full T sweep.
										if (ioperand != null && (ioperand.TOffset == null || ioperand.TOffset.Type == OffsetType.Block)) {
											singleFrame = false;
											break;
										}
									}
								}
								if (singleFrame) {
									break;
								}
							}
						}
					}
					if (!iterateZ) {
						break;
					}
				}
				foreach (Image resultImage in changedImages) {
					if (resultImage != null) {
						// The caches are cleared for every collected image, but only modified ones
						// update their source, and the flag is reset for the next run.
						FENDEVOManagedInterface.ClearCachedSVImage(resultImage, 0, 0, resultImage.Modified);

						if (resultImage.Modified) {
							resultImage.AliasSource.Update(null);
						}

						resultImage.Modified = false;
					}
				}

				//Update the preview
				if (finalOutput) {
					ShowOp(fendevoOp);
				}
			} catch (Exception ex) {
				Msg.Debug(ex);
				Msg.Error("Failed to execute {0} operation.", fendevoOp.op.Name);
				return false;
			} finally {
				ObjectManager.Instance.EndObjectsRegistered();
				this.Cursor = System.Windows.Forms.Cursors.Default;
				// The field and viewer are refreshed even when the run failed part way.
				fov.Update(null);
				frame.Viewer.RefreshPixels();
				frame.Refresh();
			}
			return true;
		}

		protected virtual void fieldPanel_MouseMove(object sender, MouseEventArgs e) {
			PictureBox panel = sender as PictureBox;
			if (e.Button != MouseButtons.Left || panel == null || !(panel.Tag is OperatorPin)) {
				return;
			}
			var input = (OperatorPin)panel.Tag;
			// Only output pins can be dragged out; inputs accept drops instead.
			if (!input.IsOutput) {
				return;
			}

			Size dragSize = SystemInformation.DragSize;
			// The drag box is centred on the mouse-down point; leaving it starts the drag, so
			// small jitters do not.
			Rectangle dragRect = new Rectangle(new Point(mouseDownLocation.X - (dragSize.Width / 2),
				mouseDownLocation.Y - (dragSize.Height / 2)), dragSize);

			if (!dragRect.Contains(e.X, e.Y)) {
				try {
					DoDragDrop(new DataObject("op param", input), DragDropEffects.Copy);
				} catch (Exception ex) {
					Msg.ErrorWithData("Exception encountered during drag-drop operation.", ex);
				}
			}
		}

		protected void fieldPanel_MouseDown(object sender, MouseEventArgs e) {
			mouseDownLocation = new Point(e.X, e.Y);
		}

		/// <summary>
		/// Handler for drag events, stores mouse position once actual dragging begins.
		/// </summary>
		protected void fieldPanel_DragEnter(object sender, DragEventArgs e) {
			PictureBox panel = sender as PictureBox;
			if (panel == null || !(panel.Tag is OperatorPin)) {
				return;
			}

			var input = (OperatorPin)panel.Tag;
			if (input.IsOutput) {
				return;
			}
			if (e.Data.GetDataPresent("FOV Viewer Tab")) {
				var tabItem = e.Data.GetData("FOV Viewer Tab") as TabItem;
				// Combined tabs do not map to a single channel or mask, so they are refused.
				if (tabItem == null || !(tabItem.Tag is Image) || FieldViewer.IsCombinedTabItem(tabItem)) {
					return;
				}
				e.Effect = DragDropEffects.Copy;
			}
		}

		/// <summary>
		/// Handles dragging and dropping Channels/Masks from a FOV onto the inputs of
		/// the OperationParameters window.
		/// </summary>
		protected void fieldPanel_DragDrop(object sender, DragEventArgs e) {
			PictureBox imageBox = sender as PictureBox;
			if (imageBox == null) {
				return;
			}

			var tabItem = e.Data.GetData("FOV Viewer Tab") as TabItem;
			if (tabItem == null) {
				return;
			}
			RecognitionFrame frame = MainForm.GetParentForm((Control)tabItem.Parent) as RecognitionFrame;
			if (frame == null) {
				return;
			}
			FieldViewer viewer = frame.Viewer;

			int channelIndex = -1, maskIndex = -1;
			if (!viewer.LookupChannelMaskIndices(tabItem, ref channelIndex, ref maskIndex)) {
				return;
			}

			// A lookup with neither a channel nor a mask leaves the pin unchanged.
			if (channelIndex == -1 &&
				maskIndex == -1) {
				return;
			}

			int Z = viewer.Z;
			int T = viewer.T;

			OperatorPin input = (OperatorPin)imageBox.Tag;

			// The operand object is mutated in place, so the op sees the new channel and mask at
			// once.
			FendevoImageOperand ioperand = (FendevoImageOperand)fendevoOp.OperandsInfo[input.Name];
			ioperand.ChannelIndex = channelIndex;
			ioperand.MaskIndex = maskIndex;

			Image sourceImage = null;

			//Build control label
			if (ioperand.MaskIndex > -1) {
				sourceImage = ImagingUtility.GetMask(viewer.ActiveFov, ioperand.ChannelIndex, ioperand.MaskIndex);
			} else {
				sourceImage = ImagingUtility.GetChannel(viewer.ActiveFov, ioperand.ChannelIndex);
			}

			if (sourceImage != null) {
				pinToImage[input] = sourceImage;
				imageBox.Image = ImageVis.ToBitmap(sourceImage, Z, T, imageBox.Size, GlobalOperations.GetChannelMapping(sourceImage, false), OnMissing.DrawSpecial);
			} else {
				imageBox.Image = null;
			}

			//Find and update control label
			PanelEx label = operandsSourceLabels[imageBox] as PanelEx;
			if (label != null && label.Tag != null) {
				if (sourceImage != null && !string.IsNullOrEmpty(sourceImage.Name)) {
					label.Text = string.Format("{0}: {1}", label.Tag, sourceImage.Name);
				} else {
					label.Text = label.Tag.ToString();
				}
			}

			handleInputChange(Z, T);
			previewOp();
		}

		/// <summary>
		/// Handler for drag events on a TabStrip, stores mouse position once actual dragging begins
		/// </summary>
		public void HandleTabStripDragEnter(object sender, DragEventArgs e) {
			var strip = sender as TabStripEx;

			if (strip == null) {
				return;
			}

			Point loc = strip.PointToClient(new Point(e.X, e.Y));
			TabItem tabItem = strip.HitTest(loc.X, loc.Y);

			// Combined tabs cannot receive an output.
			if (tabItem != null && FieldViewer.IsCombinedTabItem(tabItem)) { return; }

			RecognitionFrame frame = (RecognitionFrame)MainForm.GetParentForm(strip);
			// Drops are taken only in the active frame.
			if (frame == null || frame != MainForm.Instance.ActiveMdiChild) { return; }

			if (e.Data.GetDataPresent("op param")) {
				OperatorPin input = e.Data.GetData("op param") as OperatorPin;

				if (input != null && input.IsOutput) {
					e.Effect = DragDropEffects.Copy;
				}
			}
		}

		/// <summary>
		/// Handles dragging and dropping input values from an OperationsPanel onto the NavigationStrips of
		/// the open FOVs.
		/// </summary>
		public void HandleTabStripDragDrop(object sender, DragEventArgs e) {
			var strip = sender as TabStripEx;
			if (strip == null) {
				return;
			}

			RecognitionFrame frame = (RecognitionFrame)MainForm.GetParentForm(strip);
			if (frame == null || frame != MainForm.Instance.ActiveMdiChild) { return; }

			if (frame.ActiveFov == null) {
				return;
			}

			FieldViewer viewer = frame.Viewer;
			Point loc = strip.PointToClient(new Point(e.X, e.Y));
			TabItem tabItem = strip.HitTest(loc.X, loc.Y);

			int channelIndex = -1, maskIndex = -1;

			if (tabItem != null) {
				if (!viewer.LookupChannelMaskIndices(tabItem, ref channelIndex, ref maskIndex)) {
					return;
				}
			} else if (strip == viewer.ChanTabs) {
				Image image = viewer.AddChannel(ref channelIndex, false);
				image.CreationType = DravoNia.Imaging.Objects.CreationType.User;

				viewer.UpdateTabs();

				viewer.LookupTabItem(channelIndex, maskIndex, ref tabItem);
			} else if (strip == viewer.MaskTabs) {
				channelIndex = viewer.ActiveChannelIndex;

				Image image = viewer.AddMask(channelIndex, out maskIndex, false);
				image.CreationType = DravoNia.Imaging.Objects.CreationType.User;

				viewer.UpdateTabs();

				viewer.LookupTabItem(image, ref tabItem);
			}

			dotNetBarDragDrop(e, viewer, tabItem, channelIndex, maskIndex);
		}

		private void dotNetBarDragDrop(DragEventArgs e, FieldViewer viewer, TabItem tabItem, int channelIndex, int maskIndex) {
			OperatorPin input = e.Data.GetData("op param") as OperatorPin;
			FendevoImageOperand ioperand = (FendevoImageOperand)fendevoOp.OperandsInfo[input.Name];

			ioperand.ChannelIndex = channelIndex;
			ioperand.MaskIndex = maskIndex;

			PictureBox imageBox = (PictureBox)operandsSource[input];
			Image outputImage = ShowOutput(imageBox, input, viewer.ActiveFov, ioperand, viewer.Z, viewer.T);

			if (tabItem != null) {
				viewer.LastClickedTabItem = tabItem;
				viewer.UpdateImages();
			}

			PanelEx label = operandsSourceLabels[imageBox] as PanelEx;
			if (label != null) {
				label.Text = string.Format("{0}: {1}", label.Tag, outputImage.Name);
			}

			handleOutputChange();
		}

		protected void handleOutputChange() {
			if (executeButton == null) { return; }
			resolveInputDependentSettings();
		}

		private void handleInputChange(int z, int t) {
			RecognitionFrame frame = MainForm.GetParentForm(this) as RecognitionFrame;
			if (frame == null || frame.ActiveFov == null) { return; }
			Field activeFov = frame.ActiveFov;
			// The operands are resolved against the current frame without running the op. The
			// result decides whether Execute and Preview are enabled.
			bool valid = SVEnhancement.ResolveOpOperands(activeFov, previews, fendevoOp, new Hashtable(), frame.Z, frame.T, siblingPanel.Variables);

			if (executeButton != null) {
				executeButton.Enabled = valid;
			}
			if (previewCheckbox != null) {
				previewCheckbox.Enabled = valid;
			}

			resolveInputDependentSettings();
		}

		private void resolveInputDependentSettings() {
			foreach (OperatorPin input in inputDependentParameters.Keys) {
				System.Windows.Forms.Control control = inputDependentParameters[input] as System.Windows.Forms.Control;

				if (control != null) {
					if (control is FendevoOpInputOutput) {
						((FendevoOpInputOutput)control).ResolveOperand();
						continue;
					}

					// A fresh attribute is used, so bounds come only from equations or the
					// description, not from the pin defaults.
					InputAttribute attr = new InputAttribute();
					resolveInputAttributes(fendevoOp.op, input, ref attr);

					if (control is SingleComboTrackBar) {
						SingleComboTrackBar temp = control as SingleComboTrackBar;

						if (!double.IsNaN(attr.MinValue)) {
							temp.Minimum = (int)attr.MinValue;
						}

						if (!double.IsNaN(attr.MaxValue)) {
							temp.Maximum = (int)attr.MaxValue;
						}
					} else if (control is FloatComboTrackBar) {
						FloatComboTrackBar temp = control as FloatComboTrackBar;

						if (!double.IsNaN(attr.MinValue)) {
							temp.Minimum = (float)attr.MinValue;
						}

						if (!double.IsNaN(attr.MaxValue)) {
							temp.Maximum = (float)attr.MaxValue;
						}
					}
				}
			}
		}

		/// <summary>
		/// Raises the OpPreviewed event.
		/// </summary>
		protected virtual void OnOpPreviewed() {
			OpPreviewed?.Invoke(this, EventArgs.Empty);
		}

		protected void button_Click(object sender, EventArgs e) {
			ButtonClicked?.Invoke(this, new DataEventArgs(sender));
		}

		/// <summary>
		/// Renames a variable associated with this panel, and any sibling/child panels.
		/// </summary>
		/// <param name="oldName">The prior name of the variable.</param>
		/// <param name="newName">The new name of the variable.</param>
		public void RenameVariable(string oldName, string newName) {
			// The rename goes to the sibling panel and child controls, and only boxes showing the
			// old name change.
			variableNames.Remove(oldName);
			variableNames.Add(newName);
			SiblingPanel.RenameVariable(oldName, newName);

			foreach (System.Windows.Forms.Control control in panel.Controls) {
				if (control is FendevoOpInputOutput) {
					(control as FendevoOpInputOutput).HandleVariableRename(oldName, newName);
				}
			}

			foreach (System.Windows.Forms.ComboBox box in variableNameEntries) {
				if (box.Text.Equals(oldName)) {
					box.Text = newName;
				}
			}
		}

		/// <summary>
		/// Deletes a variable associated with this panel, and any sibling/child panels.
		/// </summary>
		/// <param name="deletedName">The name of the variable.</param>
		public virtual void DeleteVariable(string deletedName) {
			variableNames.Remove(deletedName);
			SiblingPanel.DeleteVariable(deletedName);

			foreach (System.Windows.Forms.Control control in panel.Controls) {
				if (control is FendevoOpInputOutput) {
					(control as FendevoOpInputOutput).HandleVariableDeleted(deletedName);
				}
			}

			foreach (System.Windows.Forms.ComboBox box in variableNameEntries) {
				if (box.Text.Equals(deletedName)) {
					box.Text = NO_ENTRY;
				}
			}
		}

		#endregion

		#region Properties
		/// <summary>
		/// The op described by this panel.
		/// </summary>
		public FendevoOp OpInfo {
			get {
				return this.fendevoOp;
			}
		}

		/// <summary>
		/// Whether the preview should be generated or not
		/// </summary>
		public bool AllowPreview {
			get {
				return this.previewCheckbox.Visible;
			}
			set {
				previewCheckbox.Visible = value;
				// Hiding the preview also unchecks it; showing it keeps the current state.
				previewCheckbox.Checked = value && previewCheckbox.Checked;
			}
		}

		/// <summary>
		/// Updates the view mode of this enhancement panel.
		/// </summary>
		public OpViewMode ViewMode {
			get {
				return this.opViewMode;
			}
			set {
				this.opViewMode = value;

				if (executeButton == null || cancelButton == null) {
					return;
				}
				// Execute and Wizard leave the enabled state to input validation. Insert starts
				// disabled.
				if (opViewMode == OpViewMode.Execute || opViewMode == OpViewMode.Wizard) {
					executeButton.Text = "Execute";
					this.handleOutputChange();
					ShowExecuteButtonSubItems = true;
					cancelButton.Enabled = false;
					buttonsPanel.Visible = true;
				} else if (opViewMode == OpViewMode.Update) {
					executeButton.Text = "Update";
                    executeButton.Enabled = true;
                    ShowExecuteButtonSubItems = true;
					cancelButton.Enabled = true;
					buttonsPanel.Visible = true;
				} else if (opViewMode == OpViewMode.Insert) {
					executeButton.Text = "Insert";
					executeButton.Enabled = false;
					ShowExecuteButtonSubItems = true;
					cancelButton.Enabled = true;
					buttonsPanel.Visible = true;
                } else if (opViewMode == OpViewMode.Parameterize) {
                    executeButton.Text = "Update";
                    executeButton.Enabled = true;
                    // Parameterize mode removes the Z/T range entry; other modes recreate it if
                    // missing.
                    ShowExecuteButtonSubItems = false;
                    cancelButton.Enabled = false;
                    buttonsPanel.Visible = true;
                } else if (opViewMode == OpViewMode.None) {
					buttonsPanel.Visible = false;
				}
			}
		}

		private bool ShowExecuteButtonSubItems {
			get {
				return executeButton != null && executeButton.SubItems != null && executeButton.SubItems.Count > 0;
			}
			set {
				if (executeButton == null) { return; }
				if (value) {
					// The entry is only added when none exists, so repeated mode changes do not
					// stack entries.
					if (executeButton.SubItems.Count <= 0) {
						ButtonItem applyTRangeButton = new ButtonItem("executeRangeButton", "Apply ZT range");
						applyTRangeButton.PopupType = ePopupType.Container;
						applyTRangeButton.PopupSide = ePopupSide.Bottom;
						executeButton.SubItems.Add(applyTRangeButton);
						applyTRangeButton.Click += new EventHandler(applyTRangeButton_Click);
					}
				} else {
					executeButton.SubItems.Clear();
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the preview should be generated.
		/// </summary>
		public virtual bool Preview {
			get {
				return this.previewCheckbox.Checked;
			}
			set {
				this.previewCheckbox.Checked = value;
			}
		}

        public EnhancementOpsPanel SiblingPanel
        {
            get { return siblingPanel; }
            set { siblingPanel = value; }
        }

        public FieldListSource FieldSource { get; private set; }

        /// <summary>
        /// Occurs when the operation has been previewed
        /// </summary>
        public event EventHandler OpPreviewed;

        /// <summary>
        /// Occurs when the operation is executed
        /// </summary>
        public event EventHandler OpExecuted;

        /// <summary>
        /// Occurs when the preview state is changed
        /// </summary>
        public event EventHandler PreviewStateChanged;

        /// <summary>
        /// Occurs when one of the buttons is clicked in a subflow
        /// </summary>
        public event EventHandler ButtonClicked;

        /// <summary>
        /// Indicates that the close panel button has been clicked
        /// </summary>
        public event EventHandler ClosePanelClick;
        #endregion

        /// <summary>
        /// The modes in which this panel can be displayed.
        /// </summary>
        public enum OpViewMode : int {
            None = 0,
            Execute = 1,
            Update = 2,
            Insert = 3,
            Parameterize = 4,
            Wizard = 5,
            Modeling = 6,
            Debug = 7,
            AutoPreview = 8,
            IconSelect = 9,
            PINNED = 10,
            Bit = 11,
            Analysis = 12,
            Modal = 13,
        }
    }
}
