/*
 * Builds an options control for a histogram plot and binds it to a new HistogramOptionsViewModel,
 * which writes each edit straight to the plot. The control can also be shown inside an OK dialog.
 */
using System.Windows;
using System.Windows.Controls;
using ValbeVio.MainGUI.Views;

namespace ValbeVio.MainGUI.Plots {
  public static class HistogramOptionsPresenter {
    public static HistogramOptionsControl CreateControl(IHistogramPlot plot) {
      var control = new HistogramOptionsControl();
      var vm = new HistogramOptionsViewModel(plot);
      control.DataContext = vm;
      return control;
    }

    public static void ShowInDialog(IHistogramPlot plot) {
      var control = CreateControl(plot);
      OkCancelDialogPresenter.ShowOkDialog(control);
    }
  }
}
