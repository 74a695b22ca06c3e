/*
 * Holds a pair of threshold parameter view models, T and Z, for a dialog that saves thresholds to
 * a mask, and exposes their bounds as integers. ConfirmCmd runs onConfirm, which sets Confirmed
 * and raises the Confirmd event, so a caller can either handle the event or read Confirmed after
 * the dialog closes. setupCmds must run before ConfirmCmd is bound, because the command is only
 * created there.
 */
using System;
using System.Windows;
using System.Windows;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

using DravoNia.Imaging;

using ValbeVio.MainGUI.ViewModels;

namespace ValbeVio.SVRecognition.ViewModels
{
    public class SaveThresholdToMaskViewModel : ViewModelBase
    {
        public const string TThresholdPropertyName = "TThreshold";
        public const string ZThresholdPropertyName = "ZThreshold";

        private ThresholdParamsViewModel _tThreshold = null;
        private ThresholdParamsViewModel _zThreshold = null;

        public ThresholdParamsViewModel TThreshold
        {
            get
            {
                return _tThreshold;
            }
            set
            {
                if (_tThreshold != value)
                {
                    _tThreshold = value;

                    RaisePropertyChanged(TThresholdPropertyName);
                }
            }
        }
        public ThresholdParamsViewModel ZThreshold
        {
            get
            {
                return _zThreshold;
            }
            set
            {
                if (_zThreshold != value)
                {
                    _zThreshold = value;

                    RaisePropertyChanged(ZThresholdPropertyName);
                }
            }
        }

        public bool Confirmed
        {
            get;
            private set;
        }
        /// <summary>
        /// Math.Round uses banker's rounding by default, so an UpperThreshold of 12.5 gives 12 and
        /// 13.5 gives 14. A null TThreshold yields 0.
        /// </summary>
        public int TUpper
        {
            get
            {
                if (TThreshold != null)
                    return (int)Math.Round(TThreshold.UpperThreshold);
                return 0;
            }
        }
        /// <summary>
        /// Math.Floor rounds toward negative infinity, so 3.9 gives 3 and -0.5 gives -1. A null
        /// TThreshold yields 0.
        /// </summary>
        public int TLower
        {
            get
            {
                if (TThreshold != null)
                    return (int)Math.Floor(TThreshold.LowerThreshold);
                return 0;
            }
        }

        /// <summary>
        /// Uses the same rounding as TUpper, applied to ZThreshold, and yields 0 when ZThreshold is
        /// null.
        /// </summary>
        public int ZUpper
        {
            get
            {
                if (ZThreshold != null)
                    return (int)Math.Round(ZThreshold.UpperThreshold);
                return 0;
            }
        }
        /// <summary>
        /// Uses the same flooring as TLower, applied to ZThreshold, and yields 0 when ZThreshold is
        /// null.
        /// </summary>
        public int ZLower
        {
            get
            {
                if (ZThreshold != null)
                    return (int)Math.Floor(ZThreshold.LowerThreshold);
                return 0;
            }
        }

        /// <summary>
        /// Assigning through the properties raises change notifications even during construction.
        /// </summary>
        public SaveThresholdToMaskViewModel(ThresholdParamsViewModel tViewModel, ThresholdParamsViewModel zViewModel)
        {
            TThreshold = tViewModel;
            ZThreshold = zViewModel;
            setupCmds();
        }

        public event EventHandler Confirmd;
        public RelayCommand ConfirmCmd
        {
            get;
            private set;
        }

        private void setupCmds()
        {
            this.ConfirmCmd = new RelayCommand(() => onConfirm());

        }

        /// <summary>
        /// Confirmed is set before the event fires, so handlers that read it see true. The event is
        /// raised with null EventArgs.
        /// </summary>
        private void onConfirm()
        {
            Confirmed = true;
            if (Confirmd != null)
                Confirmd(this, null);
        }
    }
}
