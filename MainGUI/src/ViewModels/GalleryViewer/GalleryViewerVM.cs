/*
 * Coordinates the gallery viewer's child view models: a film strip, a subregion gallery and a
 * whole image view. Assigning ServiceManger subscribes to its view mode service, and each view
 * mode change turns gallery mode on or off. Turning it on builds the children from the manager's
 * four services, creating the film strip and subregion gallery once and reusing them later, while
 * the whole image view is rebuilt every time. Turning it off calls Cleanup on the two reused
 * children but keeps the instances. Scale mode and padding changes on the subregion gallery are
 * copied into the film strip.
 */
using System.Windows.Media;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ValbeVio.MainGUI.Interfaces.GalleryViewer;
using DravoNia.Imaging;
using DravoNia.Utility;
using System;
using System.Linq;
using System.Collections.Generic;
using SVImage = DravoNia.Imaging.Image;
using System.ComponentModel;
using ViewModelBase = GalaSoft.MvvmLight.ViewModelBase;

namespace ValbeVio.MainGUI.ViewModels.GalleryViewer
{
    public class GalleryViewerVM : ViewModelBase, IGVControl
    {
        /// <summary>
        /// Builds a fresh list on every read of the source objects of selected gallery models, and
        /// an empty list when the subregion gallery or its models are missing.
        /// </summary>
        public IList<IGVData> GatedGVData
        {
            get
            {
                if (SubregionGalleryVM == null || SubregionGalleryVM.GVModels == null)
                    return new List<IGVData>();
                var rs = SubregionGalleryVM.GVModels.Where(x => x.IsSelected).Select(x => x.SrcObject).ToList();
                return rs;
            }
        }

        public const  string SubregionGalleryVMPropertyName= "SubregionGalleryVM";
        public const  string FilmStripVMPropertyName= "FilmStripVM";
        public const  string WholeImageVMMPropertyName= "WholeImageVM";

        #region Static

        /// <summary>
        /// Static fields, so these frame colors are shared by every instance and any change affects
        /// all of them.
        /// </summary>
        public static Color EventFrameColor = Colors.Red;
        public static Color FirstFrameColor = Colors.Brown;
        public static Color LastFrameColor = Colors.Blue;
        public static Color MidFramecolor = Colors.Purple;
        public static Color RegularFrameColor = Colors.Black;

        #endregion

        #region Customized Properties

        private SubregionGalleryVM _subregionGalleryVm;

        /// <summary>
        /// Unlike the other view models in this code, the setters here raise their notification on
        /// every assignment, even when the value is unchanged.
        /// </summary>
        public SubregionGalleryVM SubregionGalleryVM
        {
            get { return _subregionGalleryVm; }
            set
            {
                _subregionGalleryVm = value;
                this.RaisePropertyChanged(SubregionGalleryVMPropertyName);
            }
        }

        private FilmStripVM _filmStripVm;

        public FilmStripVM FilmStripVM
        {
            get { return _filmStripVm; }
            set
            {
                _filmStripVm = value;
                this.RaisePropertyChanged(FilmStripVMPropertyName);
            }
        }

        private WholeImageVM _wholeImageVm;

        public WholeImageVM WholeImageVM
        {
            get { return _wholeImageVm; }
            set
            {
                _wholeImageVm = value;
                this.RaisePropertyChanged(WholeImageVMMPropertyName);
            }
        }

        private IGVServiceManger _serviceManger;

        /// <summary>
        /// Assigning a manager validates it and its view mode service, then hooks both view mode
        /// events, which is what drives TurnOnGVMode and TurnOffGVMode.
        /// </summary>
        public IGVServiceManger ServiceManger
        {
            get { return _serviceManger; }
            set
            {
                if (value == null) throw new NullReferenceException("value shouldn't be null. You can give it a new manger, but do not feed it a null.");

                if(value.ViewModeService == null) { throw new NullReferenceException("ViewModeService is null."); }

                this._serviceManger = value;
                this._serviceManger.ViewModeService.ViewModeChanged += GVViewModeChangedHandler;
                this._serviceManger.ViewModeService.PreivewViewModeChanged += HandlePreviewVewModeChanged;
            }
        }

        /// <summary>
        /// Guards against building or cleaning the children twice when the same view mode is
        /// reported again.
        /// </summary>
        public bool IsInGVMode { get; private set; } = false;

        #endregion

        #region Constructor

        public GalleryViewerVM()
        {


        }

        #endregion

        #region Public Function

        /// <summary>
        /// Each read wraps HandleViewModeChanged in a delegate; the ServiceManger setter subscribes
        /// through this property.
        /// </summary>
        public EventHandler<EventArg<DravoNia.Imaging.ViewMode>> GVViewModeChangedHandler
        {
            get { return HandleViewModeChanged; }
        }

        public void TurnOnGVMode()
        {
            // Throws before the mode check, so calling this without a service manager fails even
            // if gallery mode were already on.
            if (ServiceManger == null) throw new NullReferenceException("Service shouldn't be null when GV Mode is on.");

            {
                if (IsInGVMode)
                    return;
            }

            var mService = ServiceManger.MeasurementServiceProvider;
            var fService = ServiceManger.FrameServiceProvider;
            var vService = ServiceManger.VisualServiceProvider;
            var dlService = ServiceManger.DataLinkService;

            // The mode flag is set only after setup returns, so if setup throws the viewer stays
            // marked as off.
            setupViewModels(mService, fService, vService, dlService);
            IsInGVMode = true;
        }

        public void TurnOffGVMode()
        {
            {
                if (!IsInGVMode)
                    return;
            }

            //Cleanup
            {
                cleanViewModels();
            }
            IsInGVMode = false;
        }

        #endregion

        #region Private Functions
        /// <summary>
        /// Setup all the view models.
        /// </summary>
        private void setupViewModels(IGVMeasurementService measurementService, IGVFrameService frameService,
            IGVVisualService visualService, IGVDataLinkingService dataLinkingService)
        {
            // Setup the three view model in the order of their place in the user inteface.

            setupFilmStripVM(measurementService, frameService, visualService, dataLinkingService);
            // The film strip is built in the line before, because this gallery's property change
            // handler writes into FilmStripVM.
            setupSubregionGalleryVM(measurementService, frameService, visualService, dataLinkingService);
            // Called on every activation, so a new whole image view replaces the previous one each
            // time gallery mode turns on.
            this.setupWholeImageVM(visualService, dataLinkingService);
        }

        private void setupSubregionGalleryVM(IGVMeasurementService measurementService,
            IGVFrameService frameService,
            IGVVisualService visualService, IGVDataLinkingService dataLinkingService)
        {
            if (SubregionGalleryVM == null)
            {
                this.SubregionGalleryVM = new SubregionGalleryVM(measurementService, frameService,
                    visualService, dataLinkingService);
                // Subscribed only when the gallery is first created; on later activations the
                // existing subscription stays and SetupModels reloads its models.
                this.SubregionGalleryVM.PropertyChanged += HandleSubregionGalleryVMPropertyChanged;
            }
            else
            {
                this.SubregionGalleryVM.SetupModels();
            }
        }

        private void setupFilmStripVM(IGVMeasurementService measurementService, IGVFrameService frameService,
            IGVVisualService visualService, IGVDataLinkingService dataLinkingService)
        {
            // An existing film strip is kept as is; the services passed in are only used on first
            // creation.
            if (FilmStripVM != null) return;

            this.FilmStripVM = new FilmStripVM(visualService, frameService, measurementService, dataLinkingService);
        }

        private void setupWholeImageVM(IGVVisualService visualService, IGVDataLinkingService dataLinkingService)
        {
            this.WholeImageVM = new WholeImageVM(visualService, dataLinkingService);
        }

        /// <summary>
        /// The whole image view gets no cleanup here and is simply replaced on the next activation.
        /// </summary>
        private void cleanViewModels()
        {
            this.cleaSubregionGalleryVM();
            this.cleanGalleryFilmstripVM();
        }

        private void cleaSubregionGalleryVM()
        {
            if (SubregionGalleryVM != null) 
                SubregionGalleryVM.Cleanup();
        }

        private void cleanGalleryFilmstripVM()
        {
            if (FilmStripVM != null) FilmStripVM.Cleanup();
        }

        public void HandleSubregionGalleryVMPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var vm = sender as SubregionGalleryVM;
            if (vm == null) return;

            switch (e.PropertyName)
            {
                // Only scale mode and padding are mirrored to the film strip; other property
                // changes are ignored.
                case nameof(SubregionGalleryVM.ScaleMode):
                    {
                        FilmStripVM.ScaleMode = vm.ScaleMode;
                        break;
                    }
                case nameof(SubregionGalleryVM.Padding):
                    {
                        FilmStripVM.Padding = vm.Padding;
                        break;
                    }
            }
        }

        #endregion

        #region Event Handler

        public void HandleViewModeChanged(object sender, DravoNia.Utility.EventArg<DravoNia.Imaging.ViewMode> e)
        {
            // Any mode other than GalleryViewer turns gallery mode off; both calls return early
            // when the mode is already in that state.
            if (e.Value == DravoNia.Imaging.ViewMode.GalleryViewer)
            {
                this.TurnOnGVMode();
            }
            else
            {
                this.TurnOffGVMode();
            }
        }
        public void HandlePreviewVewModeChanged(object sender, EventArg<DravoNia.Imaging.ViewMode> e)
        {
        }


        #endregion
    }
}
