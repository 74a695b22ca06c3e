/*
 * Builds the display model of a well plate. The constructor converts the well diameter and every
 * well position from the vessel's unit to μm and doubles them. It then shifts the positions so the
 * smallest X and Y become zero and wraps each one in a WellViewModel. Finally it attaches to each
 * well the sample from plate.Samples whose Position equals the well's ID. Each well mirrors its
 * sample's selection in both directions, so the well and the shared BioSampleViewModel agree.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using ValbeVio.MainGUI.Model.BioCT;
using SVCell.Service;
using SVCell.Service.Concrete;
using DravoNia.Imaging;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.ViewModels.BioCT
{
    /// <summary>
    /// All state is built in the constructor; the collections are private, and no other member of
    /// this class changes them.
    /// </summary>
    public class WellPlateVesselViewModel : VesselViewModelBase
    {
        public const string WellDiameterKey = "WellDiameter";
        public const string ColumnCountKey = "ColumnCount";
        public const string RowCountKey = "RowCount";

        #region Public Properties

        public WellPlateVessel WellPlateVessel { get; private set; }

        public override Vessel Vessel
        {
            get { return this.WellPlateVessel; }
        }

        public ReadOnlyObservableCollection<String> ColumnHeaders
        {
            get { return this.readonlyColumnHeaders; }
        }

        public ReadOnlyObservableCollection<String> RowHeaders
        {
            get { return this.readonlyRowHeaders; }
        }

        public ReadOnlyObservableCollection<WellViewModel> Wells
        {
            get { return this.readonlyWells; }
        }

        /// <summary>
        /// Same scale as the well positions (μm times 2), so wells can be sized and placed in one
        /// coordinate system.
        /// </summary>
        public float WellDiameter
        {
            get
            {
                return this.wellDiameter;
            }
            private set
            {
                if (this.wellDiameter != value)
                {
                    this.wellDiameter = value;
                    this.OnPropertyChanged(WellDiameterKey);
                }
            }
        }
        #endregion Public Properties

        #region private

        private ObservableCollection<String> columnHeaders;
        private ReadOnlyObservableCollection<String> readonlyColumnHeaders;

        private ObservableCollection<String> rowHeaders;
        private ReadOnlyObservableCollection<String> readonlyRowHeaders;

        private ObservableCollection<WellViewModel> wells;
        private ReadOnlyObservableCollection<WellViewModel> readonlyWells;

        private float wellDiameter;

        #endregion private

        #region Public Constructors

        public WellPlateVesselViewModel(WellPlateVessel vessel, PlateViewModel plate)
            : base(plate)
        {
            // The μm conversion and doubling here match what is applied to every position below.
            // Setting through the property raises WellDiameterKey, because the field starts at 0.
            this.WellDiameter = (float)FourRes.Convert(vessel.WellDiameter, vessel.Unit, DistanceUnit.μm) * 2;
            this.WellPlateVessel = vessel;

            this.rowHeaders = new ObservableCollection<String>();
            // The read-only wrapper is a live view over rowHeaders, so the letters added below
            // appear through RowHeaders.
            this.readonlyRowHeaders = new ReadOnlyObservableCollection<String>(this.rowHeaders);
            for (int i = 0; i < this.WellPlateVessel.RowCount; i++)
            {
                // Row i is labelled with the character 'A' + i, so row 0 gives "A" and row 7 gives
                // "H".
                this.rowHeaders.Add(((char)('A' + i)).ToString());
            }

            this.columnHeaders = new ObservableCollection<String>();
            this.readonlyColumnHeaders = new ReadOnlyObservableCollection<String>(this.columnHeaders);
            for (int i = 0; i < this.WellPlateVessel.ColumnCount; i++)
            {
                // Columns are numbered from 1, so column 0 gives "1" and column 11 gives "12".
                this.columnHeaders.Add((i + 1).ToString());
            }

            this.wells = new ObservableCollection<WellViewModel>();
            this.readonlyWells = new ReadOnlyObservableCollection<WellViewModel>(this.wells);

            // Wells get a digits-only label only when the vessel has six or fewer items; otherwise
            // their DisplayPosition stays null.
            var displayPosition = vessel.ItemCount <= 6;

            // temp holds the converted positions until the minimum X and Y are known; dict maps
            // each well ID to its view model for the sample matching step.
            var dict = new Dictionary<String, WellViewModel>();
            var temp = new List<SamplePosition>();
            var minX = float.MaxValue;
            var minY = float.MaxValue;
            for (int r = 0; r < vessel.RowCount; r++)
            {
                for (int c = 0; c < vessel.ColumnCount; c++)
                {
                    var pos = vessel.GetPosition(r, c);

                    // Only X and Y are converted and doubled; Width and Height are copied
                    // unchanged.
                    pos = new SamplePosition(pos.ID,
                        (float)FourRes.Convert(pos.X, vessel.Unit, DistanceUnit.μm) * 2,
                        (float) FourRes.Convert(pos.Y, vessel.Unit, DistanceUnit.μm) * 2,
                        pos.Width,
                        pos.Height);

                    // These are running minima over all wells. With zero rows or columns the loops
                    // never run, no wells are created and the minima go unused.
                    minX = Math.Min(minX, pos.X);
                    minY = Math.Min(minY, pos.Y);
                    temp.Add(pos);
                }
            }

            foreach (var pos in temp)
            {                
                // Subtracting the minima puts the smallest X and Y at 0; for example, converted X
                // values 9000 and 18000 become 0 and 9000.
                var p = new SamplePosition(pos.ID, pos.X - minX, pos.Y - minY, pos.Width, pos.Height);
                var wellViewModel = new WellViewModel(p, this.WellDiameter, displayPosition);
                this.wells.Add(wellViewModel);
                // Dictionary.Add throws ArgumentException on a repeated key, so every well ID must
                // be unique.
                dict.Add(p.ID, wellViewModel);
            }            

            // Samples whose Position matches no well ID are skipped. If two samples share a
            // Position, the later one replaces the earlier on that well.
            foreach (BioSampleViewModel x in plate.Samples)
            {
                if (dict.ContainsKey(x.Position))
                {
                    dict[x.Position].Sample = x;
                }
            }
        }

        #endregion Public Constructors
    }

    /// <summary>
    /// Display model for one well: a fixed position and diameter, plus an optional sample whose
    /// selection it mirrors.
    /// </summary>
    public class WellViewModel : ViewModelBase
    {
        #region Public Properties

        public const string SampleKey = "Sample";
        public const string IsEmptyKey = "IsEmpty";
        public const string IsSelectedKey = "IsSelected";
        public const string DiameterKey = "Diameter";

        public String SamplePosition
        {
            get { return this.position.ID; }
        }

        public String DisplayPosition { get; private set; }

        /// <summary>
        /// Moves the PropertyChanged subscription from the old sample to the new one, so the well
        /// listens only to its current sample. It then raises Sample, IsEmpty and IsSelected
        /// together, because all three depend on it.
        /// </summary>
        public BioSampleViewModel Sample
        {
            get
            {
                return this.sample;
            }
            set
            {
                if (this.sample != value)
                {
                    if (this.sample != null)
                    {
                        this.sample.PropertyChanged -= sample_PropertyChanged;
                    }

                    this.sample = value;

                    if (this.sample != null)
                    {
                        this.sample.PropertyChanged += sample_PropertyChanged;
                    }

                    this.OnPropertyChanged(SampleKey, IsEmptyKey, IsSelectedKey);                    
                }
            }
        }

        /// <summary>
        /// Only a change named IsSelected is forwarded; every other sample property change is
        /// ignored.
        /// </summary>
        private void sample_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case IsSelectedKey:
                    this.OnPropertyChanged(IsSelectedKey);
                    break;
            }
        }

        public bool IsEmpty
        {
            get
            {
                return this.sample == null;
            }
        }

        /// <summary>
        /// Reads and writes pass through to the sample. With no sample, it reads false and writes
        /// are dropped. After a write, the well's own IsSelected notification comes only from the
        /// sample's report, through sample_PropertyChanged.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                if (this.sample == null)
                {
                    return false;
                }
                return this.sample.IsSelected;
            }
            set
            {
                if (this.sample == null)
                {
                    return;
                }
                if (this.sample.IsSelected != value)
                {
                    this.sample.IsSelected = value;
                }
            }
        }

        public float Diameter
        {
            get
            {
                return this.diameter;
            }
            private set
            {
                if (this.diameter != value)
                {
                    this.diameter = value;
                    this.OnPropertyChanged(DiameterKey);
                }
            }
        }

        /// <summary>
        /// These are the coordinates exactly as passed to the constructor; WellPlateVesselViewModel
        /// passes them already shifted.
        /// </summary>
        public float PosX
        {
            get
            {
                return this.position.X;
            }
        }

        public float PosY
        {
            get
            {
                return this.position.Y;
            }
        }
        #endregion Public Properties

        #region private

        private BioSampleViewModel sample;
        private SamplePosition position;
        private float diameter;

        #endregion private

        #region Public Constructors

        public WellViewModel(SamplePosition position, float diameter, Boolean displayThePosition)
        {
            this.position = position;
            this.Diameter = diameter;
            if (displayThePosition)
            {
                // Keeps only the digit characters of the ID, so "B12" gives "12".
                this.DisplayPosition = new string(position.ID.Where(c => Char.IsDigit(c)).ToArray());
            }
        }

        #endregion Public Constructors


    }
}
