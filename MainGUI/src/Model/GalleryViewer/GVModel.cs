/*
 * Gallery-viewer item for one sample, built on GVModelBase from its IGVData source. Setting the
 * sorting value or the examined flag sends a property-change notification only when the value
 * really changes, and the flag also raises IsExamineChanged. Selection raises Selected only on the
 * step from unselected to selected, and DeleteCmd only raises DeleteRequested for a listener to
 * act on.
 */
using System;
using GalaSoft.MvvmLight.Command;
using ValbeVio.MainGUI.Interfaces.GalleryViewer;

namespace ValbeVio.MainGUI.Model.GalleryViewer
{
    /// <summary>
    /// Gallery viewer model of one sample: sortable, can be marked examined, asks to be deleted
    /// through DeleteCmd.
    /// </summary>
    public class GVModel : GVModelBase, IGVModel
    {
        public const string SortingValuePropertyName = "SortingValue";
        public const string IsExaminedPropertyName = "IsExamined";

        /// <summary>Display size of new models, in pixels.</summary>
        public static int DisplayImgSize = 100;

        private double sortingValue;
        private bool isExamined;
        private RelayCommand deleteCmd;

        public event EventHandler IsExamineChanged;
        public event EventHandler DeleteRequested;
        public event EventHandler SelectedAnnotationChanged;
        public event EventHandler Selected;

        public GVModel(IGVData srcData) : base(srcData)
        {
            // DisplayImgSize is read once here, so changing it later affects only models created
            // afterwards.
            DisplaySize = DisplayImgSize;
        }

        public double SortingValue
        {
            get { return sortingValue; }
            set
            {
                if (sortingValue == value) return;
                sortingValue = value;
                NotifyPropertyChanged(SortingValuePropertyName);
            }
        }

        public bool IsExamined
        {
            get { return isExamined; }
            set
            {
                if (isExamined == value) return;
                isExamined = value;
                NotifyPropertyChanged(IsExaminedPropertyName);
                IsExamineChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Selecting the model raises Selected.</summary>
        public override bool IsSelected
        {
            get { return base.IsSelected; }
            set
            {
                // Computed before the base setter runs, because afterwards base.IsSelected would
                // already be true; setting true on an already selected model raises nothing.
                bool raise = value && !base.IsSelected;
                base.IsSelected = value;
                if (raise)
                    Selected?.Invoke(this, EventArgs.Empty);
            }
        }

        public RelayCommand DeleteCmd
        {
            // Created on first access and reused; the command deletes nothing itself.
            get { return deleteCmd ?? (deleteCmd = new RelayCommand(() => DeleteRequested?.Invoke(this, EventArgs.Empty))); }
        }
    }
}
