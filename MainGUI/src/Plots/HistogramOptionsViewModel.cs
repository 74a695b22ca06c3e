using System;
using System.ComponentModel;
using DravoNia.Imaging;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Plots {
  /// <summary>
  /// Holds histogram options for one plot and pushes every change back to that plot. The
  /// constructor copies the plot's current settings into the properties. The PropertyChanged
  /// subscription is attached last, so building the view model does not rewrite the plot.
  /// </summary>
  public class HistogramOptionsViewModel : ViewModelBase {
    private DynamicModeType _DynamicMode;
    public DynamicModeType DynamicMode {
      get { return _DynamicMode; }
      set {
        if (_DynamicMode == value) return;
        _DynamicMode = value;
        OnPropertyChanged("DynamicMode");
      }
    }

    private BinLayoutMode _BinMode;
    public BinLayoutMode BinMode {
      get { return _BinMode; }
      set {
        // Unlike most of the other setters, this one raises PropertyChanged even when the value is
        // unchanged, so the plot's layout is reapplied each time.
        _BinMode = value;
        OnPropertyChanged("BinMode");
      }
    }

    public bool IsStatic {
      get { return _BinMode == BinLayoutMode.Static; }
    }

    private double _RangeMax;
    private double _RangeMin;
    private int _NumBuckets;
    private IHistogramPlot plot;
    public double RangeMin {
      get { return _RangeMin; }
      set {
        _RangeMin = value;
        OnPropertyChanged("RangeMin");
      }
    }

    public double RangeMax {
      get { return _RangeMax; }
      set {
        if (_RangeMax == value) return;
        _RangeMax = value;
        OnPropertyChanged("RangeMax");
      }
    }

    public int NumBins {
      get { return _NumBuckets; }
      set {
        if (_NumBuckets == value) return;
        _NumBuckets = value;
        OnPropertyChanged("NumBins");
      }
    }

    public HistogramOptionsViewModel(IHistogramPlot plot) {
      this.plot = plot;
      this.BinMode = plot.BinMode;
      this.RangeMin = plot.LastMin;
      this.RangeMax = plot.LastMax;
      this.NumBins = plot.Bins;
      
      // The dynamic mode is copied from the plot's current calculator when it is dynamic, and
      // defaults to Decimal otherwise. It is set on the field directly, so no notification is
      // raised.
      if(plot.LayoutCalculator is DynamicBinLayoutCalculator) {
        _DynamicMode = ((DynamicBinLayoutCalculator)plot.LayoutCalculator).Mode;
      } else {
        _DynamicMode = DynamicModeType.Decimal;
      }

      this.PropertyChanged += HistogramOptionsViewModel_PropertyChanged;
    }
    /// <summary>
    /// Any property change rebuilds the calculator from all current values and reassigns Bins. For
    /// example, editing RangeMax while BinMode is Dynamic still replaces the calculator with a new
    /// dynamic one.
    /// </summary>
    void HistogramOptionsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      if (BinMode == BinLayoutMode.Dynamic) {
        plot.LayoutCalculator = new DynamicBinLayoutCalculator(DynamicMode);
      } else {
        plot.LayoutCalculator = new StaticBinLayoutCalculator(RangeMin, RangeMax);
      }
      plot.Bins = NumBins;
    }
  }
}
