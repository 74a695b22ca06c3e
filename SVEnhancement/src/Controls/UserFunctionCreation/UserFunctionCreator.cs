/*
 * Lets the user build a plugin function definition and save it as a JSON file. Choosing a function
 * type resets the shared newFunc object to that type's preset parameters. Add, edit and remove
 * change newFunc.paramList through a parameter editor dialog, and after each change the grid is
 * rebuilt from that list; each row's Tag holds the parameter it shows, which is how edit and
 * remove find their target. Create converts the list into an ExternalFunction, wraps it in a
 * one-item list and serializes it to a file chosen in a save dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using DravoNia.Utility;
using FENDEVO;
using ValbeVio.MainGUI;
using ValbeVio.SVEnhancement.ExternalFunctions;

namespace ValbeVio.SVEnhancement.Controls.UserFunctionCreation
{
    using PluginInterface_m;

    public partial class UserFunctionCreator : Form
    {
        //pick parameters which are standard primitive types
        public static readonly UserFIDType[] USERFUNCTION_INPUTS_FOR_USER_TO_ADD = new UserFIDType[] { UserFIDType.Bool, UserFIDType.Float, UserFIDType.Int, UserFIDType.Enum };
        /// <summary>
        /// No output types are offered for non-ImageJ functions, and SwitchToMode also disables the
        /// Add Output button outside ImageJ mode.
        /// </summary>
        public static readonly UserFIDType[] USERFUNCTION_OUTPUTS_FOR_USER_TO_ADD = new UserFIDType[] { };

        //images and primitive types are allowed for ImageJ
        public static readonly UserFIDType[] IMAGEJ_INPUTS_FOR_USER_TO_ADD = new UserFIDType[] { UserFIDType.Image, UserFIDType.Bool, UserFIDType.Float, UserFIDType.Int, UserFIDType.Enum};
        public static readonly UserFIDType[] IMAGEJ_OUTPUTS_FOR_USER_TO_ADD = new UserFIDType[1];

        /// <summary>
        /// Picks the list by the combo's current value: ImageJ_Function gets the ImageJ list and
        /// every other type gets the user-function list. Unboxing SelectedValue needs a selection,
        /// which the constructor's DataSource assignment provides.
        /// </summary>
        public Array AllowedUserInputTypesToAdd
        {
            get
            {
                return ((UserFIDFunctionType)this.comboBox_functionType.SelectedValue != UserFIDFunctionType.ImageJ_Function) ? USERFUNCTION_INPUTS_FOR_USER_TO_ADD : IMAGEJ_INPUTS_FOR_USER_TO_ADD;
            }
        }
        public Array AllowedUserOutputTypesToAdd
        {
            get
            {
                return ((UserFIDFunctionType)this.comboBox_functionType.SelectedValue != UserFIDFunctionType.ImageJ_Function) ? USERFUNCTION_OUTPUTS_FOR_USER_TO_ADD : IMAGEJ_OUTPUTS_FOR_USER_TO_ADD;
            }
        }

        /// <summary>
        /// Reads newFunc.functionType rather than the combo; SwitchToMode copies the combo value
        /// into it on every change, so the two agree. The result feeds both the dialog filter and
        /// its title.
        /// </summary>
        public string ExtensionForCurrentFunction {
            get {
                return (newFunc.functionType != UserFIDFunctionType.ImageJ_Function)? "FID": "PID";
            }
        }

        /// <summary>
        /// Chooses the save dialog's starting folder with the same ImageJ versus non-ImageJ split
        /// as the extension.
        /// </summary>
        public string DefaultSaveFolder
        {
            get
            {
                return (newFunc.functionType != UserFIDFunctionType.ImageJ_Function) ? GlobalInfo.UserPluginDLLPath : GlobalInfo.ImageJFunctionDefinitionPath;
            }
        }

        /// <summary>
        /// The working definition shared by every handler. SwitchToMode clears and refills its
        /// paramList, and the grid is always rebuilt from that list.
        /// </summary>
        private UserFIDBase newFunc = new UserFIDBase();

        public UserFunctionCreator()
        {
            InitializeComponent();
            // The order here sets the default type. Assigning the data source selects the first
            // entry, which raises SelectedIndexChanged and runs SwitchToMode for Image
            // Binarization before the form is shown.
            this.comboBox_functionType.DataSource = new UserFIDFunctionType[] {
                UserFIDFunctionType.Function_Image_Binarization,
                UserFIDFunctionType.Function_Determine_Area_Ratio,
                UserFIDFunctionType.Function_Determine_Area_Ratio2,
                UserFIDFunctionType.Function_Find_Contours,
                UserFIDFunctionType.Function_Image_Inversion,
                UserFIDFunctionType.Function_Enhance_Contrast,
                UserFIDFunctionType.Function_Image_Resize,
                UserFIDFunctionType.Function_Image_Cropping_by_Size,
                UserFIDFunctionType.Function_Image_Crop,
                UserFIDFunctionType.Function_Gaussian_Blur,
                UserFIDFunctionType.Function_Multiple_Input_Output,
                UserFIDFunctionType.ImageJ_Function
            };

            // set the measurement unit dropdown.
            this.comboBox1_unitType.DataSource = new DegreeCombo[]
            {
                DegreeCombo.Empty, DegreeCombo.Length, DegreeCombo.Area, DegreeCombo.Volume, DegreeCombo.Duration, DegreeCombo.Velocity, DegreeCombo.Acceleration
            };
        }

        /// <summary>
        /// Clears and rebuilds every row from newFunc.paramList instead of patching rows, so the
        /// grid always mirrors the list. Each row's Tag keeps the parameter object for the edit,
        /// remove and selection handlers. Required parameters are shaded grey and the rest white.
        /// </summary>
        void UpdateGridFromList()
        {
            this.dataGrid_params.ClearSelection();
            this.dataGrid_params.Rows.Clear();
            if (newFunc.paramList != null && newFunc.paramList.Count != 0)
            {
                foreach (UserFIDParam eachRow in newFunc.paramList)
                {
                    string[] columnValues = new string[4];
                    int rowIdx = this.dataGrid_params.Rows.Add();
                    this.dataGrid_params.Rows[rowIdx].ReadOnly = eachRow.readOnly;
                    // Shows the display name when it is set and otherwise falls back to the
                    // internal name.
                    columnValues[0] = eachRow.displayname ?? eachRow.name;
                    columnValues[1] = eachRow.paramType.ToString();
                    columnValues[2] = eachRow.isInput ? "Input" : "Output";
                    // The Misc column is filled only for Enum parameters, where it lists their
                    // options.
                    columnValues[3] = eachRow.paramType == UserFIDType.Enum ? getEnumFormattedString(eachRow) : "";
                    this.dataGrid_params.Rows[rowIdx].SetValues(columnValues);
                    this.dataGrid_params.Rows[rowIdx].Tag = eachRow;
                    this.dataGrid_params.Rows[rowIdx].DefaultCellStyle.BackColor = eachRow.requiredParam ? Color.Gainsboro : Color.White;
                }
            }
        }
        /// <summary>
        /// Appends each option followed by a comma and a space; for example, options A and B give
        /// "A, B, ".
        /// </summary>
        string getEnumFormattedString(UserFIDParam param)
        {
            var retStr = "";
            param.enumTypes.ForEach(n => retStr = retStr + n + ", ");
            return retStr;
        }

        /// <summary>
        /// Resets newFunc for the chosen type, throwing away any parameters the user added, and
        /// fills the grid with that type's presets. It sets newFunc.name and category, but
        /// ConvertToExternalFunction takes the name and category from the text boxes.
        /// </summary>
        void SwitchToMode(UserFIDFunctionType mode)
        {
            // Only ImageJ functions may have outputs added by the user.
            this.button_AddOutput.Enabled = (mode == UserFIDFunctionType.ImageJ_Function);
            this.newFunc.paramList.Clear();
            this.newFunc.category = "UserCategory";
            this.newFunc.functionType = mode;
            this.newFunc.name = "MyNewFunction";
            // ImageJ functions start with an empty parameter list and leave this method before any
            // presets are added.
            if (mode == UserFIDFunctionType.ImageJ_Function)
            {
                UpdateGridFromList();
                return;
            }

            // Each non-ImageJ preset starts with the DLL name entry; ConvertToExternalFunction
            // copies its name into DLLName and never adds it as an input or output.
            UserFIDParam DLLName = new UserFIDParam("dllNameExample", UserFIDType.DLLName, true, true);
            newFunc.paramList.Add(DLLName);

            // All candidate parameters are built up front, each case below adds only the ones it
            // needs, and the rest are dropped.
            UserFIDParam ChannelImage = new UserFIDParam("Channel Image", UserFIDType.Image, true, true);
            UserFIDParam PrimaryMaskImage = new UserFIDParam("Primary Mask Image", UserFIDType.Image, true, true);
            UserFIDParam MaskImage = new UserFIDParam("Mask Image", UserFIDType.Image, true, true);
            UserFIDParam Input1 = new UserFIDParam("Input 1", UserFIDType.Image, true, true);
            UserFIDParam Input2 = new UserFIDParam("Input 2", UserFIDType.Image, true, true);
            UserFIDParam Input3 = new UserFIDParam("Input 3", UserFIDType.Image, true, true);
            UserFIDParam Output = new UserFIDParam("Output", UserFIDType.Image, true, false);
            UserFIDParam Output1 = new UserFIDParam("Output 1", UserFIDType.Image, true, false);
            UserFIDParam Output2 = new UserFIDParam("Output 2", UserFIDType.Image, true, false);
            UserFIDParam Output3 = new UserFIDParam("Output 3", UserFIDType.Image, true, false);

            // For example, Function_Image_Resize ends with four entries: DLL name, Input 1, Output
            // Size Percentage and Output. Function_Find_Contours gets only the DLL name and
            // Output.
            switch (mode)
            {
                case UserFIDFunctionType.Function_Image_Binarization:
                    this.newFunc.paramList.Add(ChannelImage);
                    this.newFunc.paramList.Add(MaskImage);
                    break;
                case UserFIDFunctionType.Function_Determine_Area_Ratio:
                    this.newFunc.paramList.Add(ChannelImage);
                    this.newFunc.paramList.Add(MaskImage);
                    break;
                case UserFIDFunctionType.Function_Determine_Area_Ratio2:
                    this.newFunc.paramList.Add(ChannelImage);
                    this.newFunc.paramList.Add(MaskImage);
                    this.newFunc.paramList.Add(PrimaryMaskImage);
                    break;
                case UserFIDFunctionType.Function_Image_Inversion:
                    this.newFunc.paramList.Add(Input1);
                    this.newFunc.paramList.Add(Output);
                    break;
                case UserFIDFunctionType.Function_Image_Resize:
                    this.newFunc.paramList.Add(Input1);
                    UserFIDParam percentageScaleParam = new UserFIDParam("Output Size Percentage", UserFIDType.Float, true, true);
                    // The scale percentage is given a lower bound of 1.
                    percentageScaleParam.rangeMin = 1;
                    this.newFunc.paramList.Add(percentageScaleParam);
                    this.newFunc.paramList.Add(Output);
                    break;
                case UserFIDFunctionType.Function_Image_Cropping_by_Size:
                    this.newFunc.paramList.Add(Input1);
                    UserFIDParam outputWidth = new UserFIDParam("Output Width", UserFIDType.Int, true, true);
                    UserFIDParam outputHeight = new UserFIDParam("Output Height", UserFIDType.Int, true, true);
                    // Both crop dimensions are given a lower bound of 1.
                    outputWidth.rangeMin = outputHeight.rangeMin = 1;
                    this.newFunc.paramList.Add(outputWidth);
                    this.newFunc.paramList.Add(outputHeight);
                    this.newFunc.paramList.Add(Output);
                    break;
                case UserFIDFunctionType.Function_Image_Crop:
                    this.newFunc.paramList.Add(Input1);
                    UserFIDParam referenceParam = new UserFIDParam("Reference Image", UserFIDType.Image, true, true);
                    this.newFunc.paramList.Add(referenceParam);
                    this.newFunc.paramList.Add(Output);
                    break;
                case UserFIDFunctionType.Function_Enhance_Contrast:
                    this.newFunc.paramList.Add(Input1);
                    UserFIDParam depthParam = new UserFIDParam("Output Depth", UserFIDType.Enum, true, true);
                    // The enum options are the names of every ImageDepth value, so the Misc column
                    // lists them.
                    Array.ForEach((ImageDepth[])Enum.GetValues(typeof(ImageDepth)), delegate (ImageDepth val)
                    {
                        depthParam.enumTypes.Add(val.ToString());
                    });
                    this.newFunc.paramList.Add(depthParam);
                    this.newFunc.paramList.Add(Output);
                    break;
                case UserFIDFunctionType.Function_Gaussian_Blur:
                    this.newFunc.paramList.Add(Input1);
                    this.newFunc.paramList.Add(Input2);
                    this.newFunc.paramList.Add(Output);
                    break;
                case UserFIDFunctionType.Function_Multiple_Input_Output:
                    this.newFunc.paramList.Add(Input1);
                    this.newFunc.paramList.Add(Input2);
                    this.newFunc.paramList.Add(Input3);
                    this.newFunc.paramList.Add(Output1);
                    this.newFunc.paramList.Add(Output2);
                    this.newFunc.paramList.Add(Output3);
                    break;
                case UserFIDFunctionType.Function_Find_Contours:
                    this.newFunc.paramList.Add(Output);
                    break;
            }
            // The unit picker is enabled only for binarization and the two area-ratio types. Its
            // value is saved only when the converted function reports IsMeasurement.
            bool usesUnit = mode == UserFIDFunctionType.Function_Image_Binarization || mode == UserFIDFunctionType.Function_Determine_Area_Ratio || mode == UserFIDFunctionType.Function_Determine_Area_Ratio2;
            this.label2.Enabled =  this.comboBox1_unitType.Enabled = usesUnit;
            UpdateGridFromList();
        }

        /// <summary>
        /// Builds the filter and title from the extension; for example, "FID" gives the filter "FID
        /// |*.FID" and the title "Save a FID File". Returns the opened stream when the dialog ends
        /// with OK and null otherwise.
        /// </summary>
        FileStream GetSaveFilePath(string extension, string defaultFolder)
        {
            FileStream ret = null;
            SaveFileDialog fileDiag = new SaveFileDialog();
            fileDiag.InitialDirectory = defaultFolder;
            fileDiag.Filter = string.Format("{0} |*.{0}", extension);
            fileDiag.Title = string.Format("Save a {0} File", extension);
            if (fileDiag.ShowDialog() == DialogResult.OK)
            {
                ret = (FileStream)fileDiag.OpenFile();
            }
            return ret;
        }

        private void UserFunctionCreator_Load(object sender, EventArgs e)
        {
        }

        private void btn_AddParam_Click(object sender, EventArgs e)
        {
            addParamDialog(true);
        }

        private void button_AddOutput_Click(object sender, EventArgs e)
        {
            addParamDialog(false);
        }

        void addParamDialog(bool input)
        {
            // The editor only offers the types allowed for this direction and the current function
            // type.
            Array typeArray = input ? this.AllowedUserInputTypesToAdd : this.AllowedUserOutputTypesToAdd;
            UserFunctionParamEditor editor = new UserFunctionParamEditor(typeArray);
            DialogResult retVal = editor.ShowDialog();
            if (retVal == DialogResult.OK)
            {
                // The direction comes from which button was clicked, not from the dialog.
                editor.Parameter.isInput = input;
                this.newFunc.paramList.Add(editor.Parameter);
            }

            // The grid is rebuilt even when the dialog is cancelled.
            UpdateGridFromList();
        }

        /// <summary>
        /// Enables Edit and Remove from the flags of the parameter in the first selected cell's
        /// row: read-only parameters cannot be edited and required ones cannot be removed.
        /// </summary>
        private void dataGrid_params_SelectionChanged(object sender, EventArgs e)
        {
            if (this.dataGrid_params.SelectedCells.Count > 0)
            {
                DataGridViewRow row = this.dataGrid_params.Rows[this.dataGrid_params.SelectedCells[0].RowIndex];
                if (row.Tag != null)
                {
                    UserFIDParam selectedParam = (UserFIDParam)row.Tag;
                    this.btn_EditParam.Enabled = !selectedParam.readOnly;
                    this.btn_RemoveParam.Enabled = !selectedParam.requiredParam;
                }
            }
        }

        private void btn_RemoveParam_Click(object sender, EventArgs e)
        {
            // The grid is rebuilt only after this loop, so the selected-cell row indexes stay
            // valid while the list shrinks. Several selected cells in one row give the same
            // parameter, and a repeated List.Remove simply returns false.
            for (int i = 0; i < this.dataGrid_params.SelectedCells.Count; i++)
            {
                DataGridViewRow row = this.dataGrid_params.Rows[this.dataGrid_params.SelectedCells[i].RowIndex];
                if (row.Tag != null)
                {
                    UserFIDParam selectedParam = (UserFIDParam)row.Tag;
                    // When a required parameter is in the selection, the loop stops here with a
                    // message.
                    if (selectedParam.requiredParam)
                    {
                        ValbeVio.MainGUI.MainForm.ShowMessageBox("Cannot remove a default required parameter.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                        return;
                    }
                    this.newFunc.paramList.Remove(selectedParam);
                }
            }
            UpdateGridFromList();
        }

        private void btn_CreateFID_Click(object sender, EventArgs e)
        {
        }

        private void btn_EditParam_Click(object sender, EventArgs e)
        {
            if (this.dataGrid_params.SelectedCells.Count == 0)
                return;
            DataGridViewRow row = this.dataGrid_params.Rows[this.dataGrid_params.SelectedCells[0].RowIndex];
            if (row.Tag == null)
                return;
            UserFIDParam selectedParam = (UserFIDParam)row.Tag;
            // Required parameters may be changed to any UserFIDType; other parameters are limited
            // to the types allowed for their direction and the current function type.
            Array validParams = selectedParam.requiredParam ? Enum.GetValues(typeof(UserFIDType)) : (selectedParam.isInput ? this.AllowedUserInputTypesToAdd : this.AllowedUserOutputTypesToAdd);
            UserFunctionParamEditor editor = new UserFunctionParamEditor(selectedParam, validParams);
            DialogResult retVal = editor.ShowDialog();
            if (retVal == DialogResult.OK)
            {
                // Replaces the parameter at its old position, since the editor may return a
                // different object, so the parameter order and the grid row order stay the same.
                int paramIdx = this.newFunc.paramList.IndexOf(selectedParam);
                if (paramIdx >= 0)
                    this.newFunc.paramList[paramIdx] = editor.Parameter;
                row.Tag = editor.Parameter;
                UpdateGridFromList();
            }
        }

        private void btn_cancel_Click(object sender, EventArgs e)
        {
            this.Close();
            base.Dispose();
        }

        private void comboBox_functionType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Every type change rebuilds the preset list, so parameters the user added under the
            // previous type are lost.
            this.SwitchToMode((UserFIDFunctionType)this.comboBox_functionType.SelectedValue);
        }

        private void btn_SaveFunction_Click(object sender, EventArgs e)
        {
            // The file always holds a list, here with exactly one function in it.
            List<ExternalFunction> fids = new List<ExternalFunction>();
            ExternalFunction extfunc = ConvertToExternalFunction();
            fids.Add(extfunc);
            JsonUtil.serializeToJSON(fids, GetSaveFilePath(this.ExtensionForCurrentFunction, this.DefaultSaveFolder));
        }

        /// <summary>
        /// ImageJ functions become a plain ExternalFunction; every other type becomes an
        /// ExternalUserFunction that records its type and, when IsMeasurement is true, the selected
        /// unit. Each call creates a new Guid, so saving twice gives two different IDs.
        /// </summary>
        ExternalFunction ConvertToExternalFunction()
        {
            ExternalFunction retval = null;
            if (this.newFunc.functionType == UserFIDFunctionType.ImageJ_Function)
            {
                retval = new ExternalFunction();
            }
            else
            {
                retval = new ExternalUserFunction();
                (retval as ExternalUserFunction).FIDType = this.newFunc.functionType;
                if ((retval as ExternalUserFunction).IsMeasurement)
                {
                    (retval as ExternalUserFunction).MeasurementType = (DegreeCombo)this.comboBox1_unitType.SelectedItem;
                }
            }
            retval.ID = Guid.NewGuid();
            retval.Name = this.textBox_Name.Text;
            retval.Category = this.textBox_category.Text;
            retval.MatchInputOutput = this.cbxMatchDimensions.Checked;
            // Parameters are added in list order, keyed by their type name in lower case; for
            // example, Float becomes "float" and Image becomes "image".
            foreach (UserFIDParam param in this.newFunc.paramList)
            {
                object paramtoAdd = param;
                switch (param.paramType)
                {
                    // The DLL name entry only sets DLLName, and only on a user function, and is
                    // never added as an input or output.
                    case UserFIDType.DLLName:
                        if (retval is ExternalUserFunction)
                        {
                            (retval as ExternalUserFunction).DLLName = param.name;
                        }
                        continue;
                    case UserFIDType.Enum:
                        // An enum is stored as a one-entry dictionary from its name to its
                        // options; for example, Output Depth maps to the list of ImageDepth names.
                        paramtoAdd = new Dictionary<string, List<string>>() { { param.name, param.enumTypes } };
                        break;
                    case UserFIDType.Image:
                        break;
                    // FIDType and Category parameters are skipped.
                    case UserFIDType.FIDType:
                    case UserFIDType.Category:
                        continue;
                }


                if (param.isInput)
                {
                    retval.addInput(param.paramType.ToString().ToLower(), paramtoAdd);
                }
                else
                {
                    retval.addOutput(param.paramType.ToString().ToLower(), paramtoAdd);
                }
            }
            return retval;
        }
    }
}
