/*
 * Builds a sorted legend from the series of a set of Dundas charts. AddChartData collects charts
 * in a hash set and ClearChartData empties it, and each of them rebuilds Entries from scratch
 * through UpdateLegend. Each visible series yields an entry named by its legend text or, failing
 * that, its series name. The entry carries the series color, tooltip and a dash style mapped to
 * the entry's own enum. When ExcludeDuplicates is true, series sharing a text are merged into one
 * entry. Entries end up ordered by text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using System.Collections.ObjectModel;
using ValbeVio.MainGUI.Plots;
using System.Windows;
using System.Windows.Media;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Plots.SubViewModels;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.ViewModels
{
    public class FloatingLegendViewModel : ViewModelBase
    {
        public const string EntriesKey = "Entries";
        public ObservableCollection<FloatingLegendEntryViewModel> Entries
        {
            get { return _Entries; }
            private set
            {
                if (_Entries != value)
                {
                    _Entries = value;
                    OnPropertyChanged(EntriesKey);
                }
            }
        }

        public const string ExcludeDuplicatesKey = "ExcludeDuplicates";
        public bool ExcludeDuplicates
        {
            get { return _ExcludeDuplicates;}
            // Changing ExcludeDuplicates doesn't rebuild the legend. The new value takes effect at
            // the next AddChartData or ClearChartData.
            set
            {
                if (_ExcludeDuplicates != value)
                {
                    _ExcludeDuplicates = value;
                    OnPropertyChanged(ExcludeDuplicatesKey);   
                }
            }
        }


        /// <summary>
        /// A hash set, so adding the same chart again doesn't list its series twice.
        /// </summary>
        protected HashSet<Dundas.Charting.WinControl.Chart> charts = new HashSet<Dundas.Charting.WinControl.Chart>();
        public void AddChartData(Dundas.Charting.WinControl.Chart chart)
        {
            // The single chart is wrapped in a list, so both overloads share one add-and-rebuild
            // path.
            this.AddChartData(new List<Dundas.Charting.WinControl.Chart>() { chart });
        }
        public void AddChartData(List<Dundas.Charting.WinControl.Chart> chartList)
        {
            foreach (var chart in chartList)
            {
                charts.Add(chart);
            }
            // The legend is rebuilt once, after all charts in the list are added.
            UpdateLegend();
        }

        public void ClearChartData()
        {
            charts.Clear();
            UpdateLegend();
        }

        protected ObservableCollection<FloatingLegendEntryViewModel> _Entries = new ObservableCollection<FloatingLegendEntryViewModel>();
        /// <summary>
        /// Keyed by legend text. It is used during a rebuild to see whether a text is already
        /// listed.
        /// </summary>
        protected Dictionary<string, FloatingLegendEntryViewModel> indexedEntries = new Dictionary<string, FloatingLegendEntryViewModel>();

        protected bool _ExcludeDuplicates = true;

        private void UpdateLegend()
        {
            // Both collections are cleared first, so the rebuild reflects only the charts now in
            // the set.
            Entries.Clear();
            indexedEntries.Clear();

            List<FloatingLegendEntryViewModel> tempEntries = new List<FloatingLegendEntryViewModel>();

            foreach (var chart in charts)
            {
                foreach (var series in chart.Series)
                {
                    // An empty legend text falls back to the series name. Series hidden from the
                    // legend, or with both texts empty, are skipped.
                    string legendText = series.LegendText != String.Empty ? series.LegendText : series.Name;
                    if (series.ShowInLegend && legendText != String.Empty)
                    {
                        // With ExcludeDuplicates true, a text already listed is skipped. The first
                        // series met with that text supplies the color, tooltip and dash style.
                        if (!ExcludeDuplicates || !indexedEntries.ContainsKey(legendText))
                        {
                            FloatingLegendEntryViewModel entry = new FloatingLegendEntryViewModel();
                            entry.Text = legendText;
                            entry.Color = series.Color;
                            entry.Tooltip = series.LegendToolTip;
                            // Border styles without a matching entry style fall back to Solid.
                            switch (series.BorderStyle)
                            {
                                case Dundas.Charting.WinControl.ChartDashStyle.Solid:
                                    entry.DashType = FloatingLegendEntryViewModel.DashStyle.Solid;
                                    break;
                                case Dundas.Charting.WinControl.ChartDashStyle.Dot:
                                    entry.DashType = FloatingLegendEntryViewModel.DashStyle.Dot;
                                    break;
                                case Dundas.Charting.WinControl.ChartDashStyle.Dash:
                                    entry.DashType = FloatingLegendEntryViewModel.DashStyle.Dash;
                                    break;
                                case Dundas.Charting.WinControl.ChartDashStyle.DashDot:
                                    entry.DashType = FloatingLegendEntryViewModel.DashStyle.DashDot;
                                    break;
                                case Dundas.Charting.WinControl.ChartDashStyle.DashDotDot:
                                    entry.DashType = FloatingLegendEntryViewModel.DashStyle.DashDotDot;
                                    break;
                                default:
                                    entry.DashType = FloatingLegendEntryViewModel.DashStyle.Solid;
                                    break;
                            }

                            indexedEntries.Add(entry.Text, entry);
                            tempEntries.Add(entry);
                        }
                    }
                }
            }

            // Entries are sorted by text with the default string comparer, so legend order doesn't
            // follow chart or series order.
            tempEntries = tempEntries.OrderBy<FloatingLegendEntryViewModel, string>((entry) => { return entry.Text; }).ToList();

            foreach (var entry in tempEntries)
            {
                Entries.Add(entry);
            }

            // Entries is filled in place and its reference never changes. Raising the notification
            // here makes bindings refresh the whole list once it is complete.
            this.OnPropertyChanged(EntriesKey);
        }


    } // FloatingLegendViewModel
}
