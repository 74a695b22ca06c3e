/*
 * Builds the "Advanced" settings page: it tags controls with the values they stand for, pairs each
 * control or container with a "General:" configuration key through Link, and adds tooltips. Which
 * keys get linked depends on two flags: Settings.IsSupportLicensed gates most display, export and
 * mask options, and Settings.IsDomainUser gates the extra-shortcuts option. Options that are not
 * linked are hidden rather than removed.
 */
using System.Windows.Media.Effects;
using ValbeVio.MainGUI.Masking;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using ValbeVio.MainGUI.Helpers;
using SVCell.Recipe;
using System.Windows.Forms;
using SVCell.Measurement;
using SVCell.Rules;
using SVCell.YieldModel;
using SVCell.Recipe.Masking;
using SVCell.Recipe.Alignment;
using ValbeVio.MainGUI.DisplayItem;
using DravoNia.Recipe;
using DravoNia.Imaging;
using DevComponents.DotNetBar;
using ValbeVio.MainGUI.Display.Masking;
using DravoNia.Utility;
using PageSetupDialog = DevComponents.DotNetBar.PageSetupDialog;
using ValbeVio.MainGUI.Log;
using SVCell.Recipe.Visualization;

namespace ValbeVio.MainGUI.Configuration
{
	public partial class AdvancedSettingsPanel : SettingsPanel
	{
		/// <summary>
		/// Overrides the base panel's category so this page is listed under "Advanced".
		/// </summary>
		public override string CategoryPath { get { return "Advanced"; } }

		public AdvancedSettingsPanel()
		{
			InitializeComponent();

			// Tags give each control's meaning inside the container it is linked through.
			// checkBox3 sits inside defaultCompressionpanel, which is linked to DefaultCompression
			// below. radioButton1, radioButton2 and radioButton3 are the None, Basic and Prompt
			// choices in groupBox2.
			checkBox3.Tag = CompressionType.Compressed;
			radioButton1.Tag = Tristate.False;
			radioButton2.Tag = Tristate.Neither;
			radioButton3.Tag = Tristate.True;
			// The mask compression choices map High to 2, Low to 1 and None to 0 as the
			// MaskCompressionLevel values read through groupBox4.
			radioButton7.Tag = 2;
			radioButton8.Tag = 1;
			radioButton9.Tag = 0;

			Link(new ConfigKey("General: ShowCalibrationOnLoad"), calibrationOnLoadCheckBox);
			Link(new ConfigKey("General: SaveCalibratedSettings"), ApplySavedCalibration);
			Link(new ConfigKey("General: DelayLoading"), delayLoading);
			Link(new ConfigKey("General: ForceNameAsFile"), forceNameAsFileCheckBox);
			Link(new ConfigKey("General: ActivityMemLimit"), activityMemLimitUpDown);
			Link(new ConfigKey("General: StoragePath"), storagePathTextBox);
			Link(new ConfigKey("General: DefaultCompression"), defaultCompressionpanel);
			Link(new ConfigKey("General: SaveOldMaskFormat"), saveOldMaskFormatCheckBox);

			// Only licensed installs get these keys linked. The else branch hides the same
			// checkboxes so unlicensed users never see unlinked options.
			if (Settings.IsSupportLicensed)
			{
				Link(new ConfigKey("General: TurboSoftMatchTeaching"), turboSoftMatchTeachingCheckBox);
				Link(new ConfigKey("General: CreateMasksAsImageBitDepth"), createMasksAsImageBitDepth);
				Link(new ConfigKey("General: ImageJLocation"), imageJLocationTextBox);
				Link(new ConfigKey("General: HideExtremeValues"), hideExtremeValuesCheckBox);
				Link(new ConfigKey("General: ShowChartTooltipInWhitespace"), showChartTooltipCheckBox);
				Link(new ConfigKey("General: Excel2003Compat"), excel2003CompatCheckBox);
				Link(new ConfigKey("General: FasterDisplayDefaults"), fasterDisplayDefaultsCheckBox);
				Link(new ConfigKey("General: AutoSaveStitchedData"), autoSaveStitchedDataCheckBox);
				Link(new ConfigKey("General: CloneImagesOnApply"), cloneImagesOnApplyCheckBox);

				// The ImageJ label and its path chooser are built by InitializeComponent but never
				// added to the layout there. Adding them here places them at the end of the
				// top-down flow, and only for licensed installs.
				flowLayoutPanel1.Controls.Add(label5);
				flowLayoutPanel1.Controls.Add(flowLayoutPanel4);
				// The key is linked to the group box rather than to a single radio button, so all
				// three tagged buttons share one setting.
				Link(new ConfigKey("General: MaskCompressionLevel"), groupBox4);
			}
			else
			{
				turboSoftMatchTeachingCheckBox.Visible = false;
				createMasksAsImageBitDepth.Visible = false;
				hideExtremeValuesCheckBox.Visible = false;
				showChartTooltipCheckBox.Visible = false;
				excel2003CompatCheckBox.Visible = false;
				fasterDisplayDefaultsCheckBox.Visible = false;
				autoSaveStitchedDataCheckBox.Visible = false;
				cloneImagesOnApplyCheckBox.Visible = false;
				groupBox4.Visible = false;
			}
			// Only domain users get the extra-shortcuts key linked; for everyone else the checkbox
			// is hidden.
			if (Settings.IsDomainUser)
			{
				Link(new ConfigKey("General: EnableExtraShortcuts"), secretShortcutsCheckbox);
			}
			else 
			{
				secretShortcutsCheckbox.Visible = false;
			}

			System.Windows.Forms.ToolTip tt = new System.Windows.Forms.ToolTip();
			tt.SetToolTip(this.maximumAllowedLabel, "Maximum allowed");
			tt.SetToolTip(this.maximumAllowedLabel2, "Maximum allowed");
			tt.SetToolTip(this.maximumExeededLabel, "Enforced after maximum exceeded");
			tt.SetToolTip(this.maximumExeededLabel2, "Enforced after maximum exceeded");
			tt.SetToolTip(this.collectFreedMemoryLabel, "Collect freed memory if not automatically collected");
			tt.SetToolTip(this.hideExtremeValuesCheckBox, "Exclude values outside the range [-4e28, 4e28]");
			tt.SetToolTip(this.forceNameAsFileCheckBox, "Copies the file name over the metadata name on both load and save");
			tt.SetToolTip(this.excel2003CompatCheckBox, "Excel 2007 and later support the newer XLSX format, which allows Export to Excel to fit more data in a single worksheet");
			tt.SetToolTip(this.saveOldMaskFormatCheckBox, "Saves masks in the form of additional channels, instead of in a proprietary data block");
		}
	}
}
