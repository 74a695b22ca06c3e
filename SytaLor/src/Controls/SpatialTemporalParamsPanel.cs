/*
 * Builds and runs a thresholding side panel for the spatial-temporal decomposition channels of one
 * channel image. Init lays out a single-column table of controls once for each new image. It then
 * hands a threshold control panel to the object explorer's controls tab and holds that tab's lock
 * under the CPLS key while the panel is shown. UpdateControls reads a two-dimensional image array
 * tagged on the field's main channel, lists its images in the combo box row by row, and keeps the
 * array in the combo's Tag. Choosing an entry decodes the flat index back into a spatial and a
 * temporal level and makes that image the source shown in the input panel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using DravoNia.Imaging;
using DravoNia.Modeling;
using DevComponents.DotNetBar;
using ValbeVio.MainGUI.Views.Imaging;

using ValbeVio.RalnoTec;
using ValbeVio.SVRecognition.SoftMatching;
using Thresholding = ValbeVio.MainGUI.Examination.Thresholding;
using Image = DravoNia.Imaging.Image;

namespace SVCell.SytaLor.Controls
{
   // 003 also declares a top-level namespace MainGUI; the main window's namespace is meant.
   using MainGUI = ValbeVio.MainGUI;

   public class SpatialTemporalParamsPanel : SMThresholdParamsPanel
   {
      /// <summary>
      /// The image the layout was last built for. Init compares against it by reference to decide
      /// whether to rebuild, and UpdateControls uses its Field to find the decomposition array.
      /// </summary>
      protected Image currentChannelImage;

      public STDParamsPanel paramsPanel;
      protected PanelEx generateButton;
      protected ComboBox stdChannelComboBox;

      public int SelectedSpatialLevel
      {
         get
         {
            int selectedItemIndex = stdChannelComboBox.SelectedIndex;
            Image[,] imageArray = stdChannelComboBox.Tag as Image[,];
            if (imageArray == null)
               return 0;

            int temporalImageCount = imageArray.GetLength(1);
            // Decodes the flat combo index row-major over [spatial, temporal]: with a 3 by 4
            // array, index 6 gives 6 / 4 = 1. With no selection the index is -1, and C# integer
            // division truncates toward zero, so this returns 0.
            int level = selectedItemIndex / temporalImageCount;
            return level;
         }
      }
      public int SelectedTemporalLevel
      {
         get
         {
            int selectedItemIndex = stdChannelComboBox.SelectedIndex;
            Image[,] imageArray = stdChannelComboBox.Tag as Image[,];
            if (imageArray == null)
               return 0;

            int temporalImageCount = imageArray.GetLength(1);
            // With the same 3 by 4 array, index 6 gives 6 % 4 = 2, so item 6 names image [1, 2].
            // With no selection, -1 % 4 yields -1.
            int level = selectedItemIndex % temporalImageCount;

            return level;
         }
      }

      public bool OutputFilteredOnly
      {
         get { return this.paramsPanel.OutputFilteredOnly; }
      }

      /// <summary>
      /// Set while UpdateControls rewrites the combo box, so the selection handler ignores the
      /// change events that clearing and refilling raise.
      /// </summary>
      protected bool updating;

      public SpatialTemporalParamsPanel()
         : base()
      {
         // Key under which this panel locks and unlocks the explorer's controls panel in Init and
         // HandleFrameDeactivate.
         CPLS = "Spatial Temporal Decomp";
      }

      /// <summary>
      /// Drops the operation, the operands and every row of the layout, so that Init can add rows
      /// again to an empty table. The child controls stay in their fields and are reused. Does
      /// nothing before the first successful Init.
      /// </summary>
      protected void reset()
      {
         if (!initialized)
            return;

         fendevoOp = null;
         operandsSource.Clear();

         panel.Controls.Clear();
         panel.RowStyles.Clear();

         initialized = false;
      }

      /// <summary>
      /// UpdateControls clears this around its own call to the selection handler, so a refresh
      /// updates the source image without calling displayTaggedImage.
      /// </summary>
      protected bool autoShowSTDChannel = true;

      public virtual void Init(DravoNia.Imaging.Image channelImage)
      {
         // A threshold of 5 gives a direct, absolute range from 5 to 255. A value of -1 would pass
         // null instead, and the two-argument Init then keeps whatever ThresholdParams the control
         // panel already holds.
         int initialThreshold = 5;
         Thresholding.ThresholdParams initialParams = (initialThreshold == -1) ? null :
             new Thresholding.ThresholdParams(
                 Thresholding.ThresholdMode.Direct,
                 Thresholding.ThresholdType.Range,
                 Thresholding.ThresholdScale.Absolute,
                 initialThreshold, 255, true);
          Init(channelImage, initialParams);
 	   }
      /// <summary>
      /// Only the layout block depends on the image changing. The threshold panel setup,
      /// UpdateControls and the explorer hand-off below run on every call, so calling again with
      /// the same image refreshes the combo and shows the controls again.
      /// </summary>
      public void Init(DravoNia.Imaging.Image channelImage, Thresholding.ThresholdParams initialParams)
      {
         // If we are initializing this control with a different object, reset
         if (this.currentChannelImage != channelImage)
         {
            // Stored before the frame check and cleared again if no frame is found, so a later call
            // with the same image still builds the layout.
            this.currentChannelImage = channelImage;

            this.SuspendLayout();
            // reset runs before the frame lookup, so a change of image clears the old layout even
            // when no RecognitionFrame is found.
            this.reset();

            // The panel must sit inside a RecognitionFrame. Without one nothing is built and
            // initialized stays false.
            this.frame = MainGUI.MainForm.GetParentForm(this) as RecognitionFrame;
            if (this.frame == null)
            {
               this.currentChannelImage = null;
               this.ResumeLayout();
               return;
            }

            initialized = true;

            // Removing the handler before adding it keeps exactly one attached, however many times
            // Init rebuilds the layout. The preview checkbox below uses the same pair.
            this.frame.Deactivate -= new EventHandler(HandleFrameDeactivate);
            this.frame.Deactivate += new EventHandler(HandleFrameDeactivate);

            // Setup preview
            previewCheckbox.Text = "Preview";
            previewCheckbox.Size = new Size(60, 25);
            previewCheckbox.Dock = DockStyle.Top;
            previewCheckbox.CheckedChanged -= new EventHandler(previewCheckbox_CheckedChanged);
            previewCheckbox.CheckedChanged += new EventHandler(previewCheckbox_CheckedChanged);

            preview = previewCheckbox.Checked;

            // Add row to panel
            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            // Each row is added to RowStyles first, so Count - 1 is the index of that new row and
            // the control lands in it. Rows therefore appear in the order they are added here.
            panel.Controls.Add(previewCheckbox, 0, panel.RowStyles.Count - 1);


            // Setup spatial decomp recipe
            if (paramsPanel == null)
            {
               // Created once and reused across rebuilds, so its settings survive a change of
               // image. The same null checks guard the buttons and the combo box, which keeps
               // their Click and SelectedIndexChanged handlers from being attached twice.
               paramsPanel = new STDParamsPanel();
               paramsPanel.Dock = DockStyle.Bottom;
               paramsPanel.Anchor = AnchorStyles.None;
            }

            // Add row to panel
            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panel.Controls.Add(paramsPanel, 0, panel.RowStyles.Count - 1);


            // Setup generate button
            if (generateButton == null)
            {
               generateButton = new PanelEx();
               generateButton.Text = "Generate Channels";
               generateButton.Name = "generateChannels";
               generateButton.ApplyButtonStyle();
               generateButton.Size = new Size(100, 25);
               generateButton.Dock = DockStyle.Top;
               generateButton.Click += new EventHandler(button_Click);
            }

            // Add row to panel
            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panel.Controls.Add(generateButton, 0, panel.RowStyles.Count - 1);



            // Add spacer
            panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 10f));


            // Setup channel combo
            if (stdChannelComboBox == null)
            {
               stdChannelComboBox = new ComboBox();
               stdChannelComboBox.Dock = DockStyle.Top;
               stdChannelComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
               stdChannelComboBox.SelectedIndexChanged += new EventHandler(stdChannelComboBox_SelectedIndexChanged);
            }

            // Add row to panel
            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panel.Controls.Add(stdChannelComboBox, 0, panel.RowStyles.Count - 1);



            // Setup enhanced image button
            if (showEnhancedButton == null)
            {
               showEnhancedButton = new PanelEx();
               showEnhancedButton.Text = "Confidence Map";
               showEnhancedButton.ApplyButtonStyle();
               showEnhancedButton.Size = new Size(100, 25);
               showEnhancedButton.Dock = DockStyle.Top;
               showEnhancedButton.Click += new EventHandler(showEnhancedButton_Click);
            }

            // Add row to panel
            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panel.Controls.Add(showEnhancedButton, 0, panel.RowStyles.Count - 1);



            // Placeholder with no pixel data but with the channel image's geometry, units,
            // precision and type. It serves as both source and output until a channel is picked in
            // the combo box, which replaces source.
            Image maskImage = new Image(null, channelImage.IsFixedZ, channelImage.IsFixedZ, channelImage.Location, channelImage.Extent, channelImage.Units, channelImage.Precision, channelImage.ImageType);
            source = maskImage;
            output = maskImage;

            // The returned panels are kept so that the selection handler can put the chosen
            // channel into inputPanel through SetImage.
            inputPanel = AddImage(source, "Enhanced Image");
            outputPanel = AddImage(output, "Mask");

            if (executeButton == null)
            {
               executeButton = new ButtonX();
               executeButton.Size = new Size(60, 25);
               executeButton.Click += new EventHandler(executeButton_Click);
            }
            executeButton.Tag = null;

            if (cancelButton == null)
            {
               cancelButton = new PanelEx();
               cancelButton.Text = "Cancel";
               cancelButton.ApplyButtonStyle();
               cancelButton.Size = new Size(60, 25);
            }
            // Read before ViewMode is set to Modal further down, so it uses the mode the panel had
            // on entry to this block.
            cancelButton.Enabled = (this.ViewMode != OpViewMode.Modal);

            buttonsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            buttonsPanel.Controls.Add(this.executeButton, 0, 0);
            buttonsPanel.Dock = DockStyle.Top;

            // The last row takes the remaining height with a percent style, after all the
            // auto-sized rows.
            panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            panel.Controls.Add(this.buttonsPanel, 0, panel.RowStyles.Count - 1);

            this.ViewMode = OpViewMode.Modal;
            this.ResumeLayout();
         }

         // Built once with its change handlers. On later calls only its ThresholdParams are
         // replaced, and only when non-null params are passed.
         if (controlPanel == null)
         {
            controlPanel = new Thresholding.ThresholdControlPanel();
            controlPanel.LowerChanged += new EventHandler(HandleLowerChanged);
            controlPanel.UpperChanged += new EventHandler(HandleUpperChanged);
            controlPanel.ConfigChanged += new EventHandler(HandleConfigChanged);
         }

         if (initialParams != null)
            controlPanel.ThresholdParams = initialParams;

         // Runs after controlPanel exists, because UpdateControls enables or disables it.
         this.UpdateControls();

         // The lock is released so the tab can be reset and this panel displayed. It is taken
         // again under CPLS only when both steps succeed; on failure the panel is disabled and
         // stays unlocked.
         MainGUI.MainForm.Instance.SVCellObjectExplorer.SetControlsPanelLock(CPLS, false);
         if (!MainGUI.MainForm.Instance.SVCellObjectExplorer.ForceResetControlTab() ||
             !MainGUI.MainForm.Instance.SVCellObjectExplorer.DisplayControl(this, controlPanel, "ST-Decomp Thresholding", RalnoTec.ThresholdIcon))
         {
            this.Disable();
            this.ResumeLayout();
            return;
         }
         this.Enable();
         MainGUI.MainForm.Instance.SVCellObjectExplorer.SetControlsPanelLock(CPLS, true);
         this.previewOp();
      }

      public void UpdateControls()
      {
         if (!initialized)
            return;

         updating = true;

         // Stays null when there is no image or field, or when no array is tagged under
         // STDChannelsTag for the main channel. That disables the combo, the threshold panel and
         // the confidence map button.
         Image[,] stdImageArray = null;
         if (this.currentChannelImage != null && this.currentChannelImage.Field != null)
         {
            int mainChannelIndex = -1;
				int maskIndex = -1;
				// Finds the index of the channel that the current image belongs to within its
				// field. The tag lookup below is keyed on that index.
				ImagingUtility.LookupChannelMaskIndices(this.currentChannelImage.Field, this.currentChannelImage, ref mainChannelIndex, ref maskIndex);
            stdImageArray = ImagingUtility.GetChannelMaskTagObject(this.currentChannelImage.Field, mainChannelIndex, -1,
					      SytaLor.STDChannelsTag) as Image[,];
         }
         if (stdImageArray == null)
         {
            stdChannelComboBox.Items.Clear();
            stdChannelComboBox.Enabled = false;
            stdChannelComboBox.Tag = null;
            this.controlPanel.Enabled = false;
         }
         else
         {
            stdChannelComboBox.Enabled = true;
            this.controlPanel.Enabled = true;

            // Refills only when the combo is empty or the tagged array is a different object; the
            // comparison is by reference.
            if ((this.stdChannelComboBox.Items.Count == 0) ||
              (this.stdChannelComboBox.Tag != stdImageArray))
            {
               stdChannelComboBox.Items.Clear();

               // Adds names row by row, with spatial level outer and temporal level inner,
               // matching the divide-and-modulo decoding in the level properties. A 2 by 3 array
               // gives items [0,0], [0,1], [0,2], [1,0], [1,1], [1,2].
               for (int n = 0; n < stdImageArray.GetLength(0); ++n)
               {
                  for (int n2 = 0; n2 < stdImageArray.GetLength(1); ++n2)
                  {
                     Image img = stdImageArray[n, n2];
                     stdChannelComboBox.Items.Add(img.Name);
                  }
               }

               // Setting SelectedIndex raises SelectedIndexChanged, but updating is still true, so
               // the handler returns. Tag is set afterwards, and the explicit call below does the
               // actual selection work.
               stdChannelComboBox.SelectedIndex = 0;
               stdChannelComboBox.Tag = stdImageArray;
            }
         }
         showEnhancedButton.Enabled = (stdImageArray != null);

         updating = false;

         // Calls the handler directly with autoShowSTDChannel off, so the source and input panel
         // follow the current selection without calling displayTaggedImage.
         autoShowSTDChannel = false;
         this.stdChannelComboBox_SelectedIndexChanged(this.stdChannelComboBox, null);
         autoShowSTDChannel = true;

      }

      private void HandleViewerAnimation(object sender, FrameDims dims)
      {
      }

      /// <summary>
      /// When the recognition frame loses activation, releases the controls-panel lock and resets
      /// the explorer's tab. If the reset fails, the panel is disabled.
      /// </summary>
      private void HandleFrameDeactivate(object sender, EventArgs e)
      {
         this.SuspendLayout();

         MainGUI.MainForm.Instance.SVCellObjectExplorer.SetControlsPanelLock(CPLS, false);
         if (!MainGUI.MainForm.Instance.SVCellObjectExplorer.ForceResetControlTab())
         {
            this.Disable();
            return;
         }

         this.ResumeLayout();
      }
      /// <summary>
      /// Reports false when Init has not set source and output, and true otherwise.
      /// </summary>
      public override bool ExecuteOp(bool finalOutput)
      {
         // Error checking.
         if (source == null || output == null)
            return false;

         try
         {
            return true;
         }
         catch (Exception exception)
         {
            Msg.Debug(exception);
            return false;
         }
      }

      protected override void fieldPanel_MouseMove(object sender, MouseEventArgs e)
      {
      }

      protected void displayTaggedImage(Image image)
      {
      }
      private void showEnhancedButton_Click(object sender, EventArgs e)
      {
      }
      /// <summary>
      /// Does nothing while UpdateControls is refilling, or before an array has been tagged on the
      /// combo.
      /// </summary>
      private void stdChannelComboBox_SelectedIndexChanged(object sender, EventArgs e)
      {
         if (updating)
            return;

         Image[,] imageArray = stdChannelComboBox.Tag as Image[,];
         if (imageArray == null)
            return;

         int selectedItemIndex = stdChannelComboBox.SelectedIndex;

         // Same decoding as SelectedSpatialLevel and SelectedTemporalLevel. The range check
         // rejects a -1 selection, whose temporal part comes out as -1.
         int spatialLevel = selectedItemIndex / imageArray.GetLength(1);
			int temporalLevel = selectedItemIndex % imageArray.GetLength(1);
			if (spatialLevel < 0 || spatialLevel >= imageArray.GetLength(0) || temporalLevel < 0 || temporalLevel >= imageArray.GetLength(1))
			   return;

         // A null entry leaves the current source in place.
         Image enhancedImage = imageArray[spatialLevel, temporalLevel];
			if (enhancedImage == null)
				return;

			source = enhancedImage;
         this.SetImage(inputPanel, source);

         if (this.autoShowSTDChannel)
            this.displayTaggedImage(source);

         HandleViewerAnimation(frame.Viewer, 0);
      }
   }
}
