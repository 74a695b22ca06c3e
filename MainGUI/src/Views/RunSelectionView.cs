/*
 * Dialog for choosing a range and a channel. The channel list writes into the shared
 * RecipeWizardViewModel as the selection changes, while the range is read back through
 * SelectedRange. WasCancelled stays true unless Apply is pressed, so closing by Cancel or the
 * window frame counts as cancelled.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.Presentation.Interfaces;
using ValbeVio.Presentation.ViewModels;
using DravoNia.Imaging;

namespace ValbeVio.MainGUI.Views
{
  public partial class RunSelectionView : Form
  {
    private RecipeWizardViewModel wizardViewModel;

    public ZTRange SelectedRange {
      get {
        return ztRangeControl1.GetZTRange();
      }
      set {
        ztRangeControl1.Ranges = value;
      }
    }

    public bool WasCancelled {
      get;
      private set;
    }

    public RunSelectionView(IFieldListViewModel fieldList, RecipeWizardViewModel viewModel)
    {
      InitializeComponent();

      WasCancelled = true;
      ShowIcon = false;

      this.wizardViewModel = viewModel;

      // With no fields the channel list stays empty and the range control keeps its designer
      // limits.
      if (fieldList.Fields.Length > 0)
      {
        foreach(var c in viewModel.Channels)
        {
          cmbChannels.Items.Add(c);
        }

        var selectedChannel = viewModel.Channels.FirstOrDefault(channel => channel.Index == viewModel.SelectedChannelIndex);

        cmbChannels.SelectedItem = selectedChannel;
        // Subscribing after setting the initial selection keeps that selection from being written
        // back to the view model.
        cmbChannels.SelectedIndexChanged += cmbChannels_SelectedIndexChanged;

        var field = fieldList.Fields[0].Field;
        // The upper limits are zero-based; e.g. BaseDepth 10 and BaseSpan 5 give maxima 9 and 4.
        this.ztRangeControl1.Limits = new ZTRange(
          0, 0, field.BaseDepth - 1, field.BaseSpan - 1, 1, 1);
      }
    }

    void cmbChannels_SelectedIndexChanged(object sender, EventArgs e)
    {
      wizardViewModel.SelectedChannelIndex = (cmbChannels.SelectedItem as ChannelDataItem).Index;
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
      this.Close();
    }

    private void btnApply_Click(object sender, EventArgs e)
    {
      this.WasCancelled = false;
      this.Close();
    }
  }
}
