/*
 * WinForms control that binds a threshold slider and a cell-size range bar to a
 * NewPartitionRecipeViewModel in both directions. The view model's change events set the slider
 * and range bar, and the controls' own change events write SeedMaskThreshold, MinCellSize and
 * MaxCellSize back. Assigning ViewModel unhooks the previous model before hooking the new one, and
 * disposing the control sets it to null so its handlers are detached.
 */
using System;
using System.Windows.Forms;
using ValbeVio.MainGUI.Utility;
using ValbeVio.SVRecognition.DataModels;
using DravoNia.Utility;

namespace ValbeVio.SVRecognition.Partition
{
    public partial class FloatUpPartitionView : UserControl
    {
        private NewPartitionRecipeViewModel viewModel;

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        public NewPartitionRecipeViewModel ViewModel
        {
            get { return viewModel; }
            set
            {
                // Unhooking first stops the old model's events from moving these controls once it
                // is replaced; assigning null only detaches.
                if (viewModel != null)
                {
                    // Unhook old view model
                    unhookViewModel(viewModel);
                    viewModel = null;
                }
                if (value != null)
                {
                    // Hook up new view model
                    hookupViewModel(value);
                    viewModel = value;
                }
            }
        }

        public FloatUpPartitionView()
        {
            InitializeComponent();
        }

        public FloatUpPartitionView(NewPartitionRecipeViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
        }

        private void hookupViewModel(NewPartitionRecipeViewModel viewModel)
        {
            // The range bar is reset to its full span before syncing, so values left from a
            // previous model don't remain.
            rngCellSize.LowerValue = rngCellSize.Minimum;
            rngCellSize.UpperValue = rngCellSize.Maximum;

            viewModel.MinCellSizeChanged += HandleMinCellSizeChanged;
            viewModel.MaxCellSizeChanged += HandleMaxCellSizeChanged;
            viewModel.SeedMaskThresholdChanged += HandleSeedMaskThresholdChanged;
            
            // Called after the handlers are attached so any change events it raises reach them.
            viewModel.SynchViews();

            Disposed += delegate
            {
                ViewModel = null;
            };
        }

        private void unhookViewModel(NewPartitionRecipeViewModel viewModel)
        {
            viewModel.MinCellSizeChanged -= HandleMinCellSizeChanged;
            viewModel.MaxCellSizeChanged -= HandleMaxCellSizeChanged;
            viewModel.SeedMaskThresholdChanged -= HandleSeedMaskThresholdChanged;
        }

        private void HandleMinCellSizeChanged(object sender, EventArg<int> arg)
        {
            rngCellSize.LowerValue = arg.Value;
        }

        private void HandleMaxCellSizeChanged(object sender, EventArg<int> arg)
        {
            rngCellSize.UpperValue = arg.Value;
        }

        private void HandleSeedMaskThresholdChanged(object sender, EventArg<double> arg)
        {
            // The cast truncates, e.g. 127.9 becomes 127.
            trkThreshold.Value = (int)arg.Value;
        }
        
        #region UI Event Handlers

        private void trkThreshold_ValueChanged(object sender, EventArgs e)
        {
            // Changes made while no model is attached are ignored.
            if (ViewModel != null)
            {
                ViewModel.SeedMaskThreshold = trkThreshold.Value;
            }
        }
        
        private void rngCellSize_LowerValueChanged(object sender, EventArgs e)
        {
            if (ViewModel != null)
            {
                // The cast truncates to int, e.g. 12.7 becomes 12.
                ViewModel.MinCellSize = (int)rngCellSize.LowerValue;
            }
        }

        private void rngCellSize_UpperValueChanged(object sender, EventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.MaxCellSize = (int)rngCellSize.UpperValue;
            }
        }

        #endregion
    }
}
