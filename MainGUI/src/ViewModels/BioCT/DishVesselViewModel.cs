/*
 * Builds the display model of a dish vessel. The well diameter and each sample position are
 * converted to inches and doubled. The positions are then shifted so the smallest X and Y become
 * zero, and one WellViewModel is created per position. Finally, the plate's samples are attached
 * to the wells whose ID matches each sample's position.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;

using ValbeVio.MainGUI.Model.BioCT;

using DravoNia.Utility;
using DravoNia.Imaging;

namespace ValbeVio.MainGUI.ViewModels.BioCT
{
    public class DishVesselViewModel : VesselViewModelBase
    {
        public const string WellDiameterKey = "WellDiameter";

        private ObservableCollection<WellViewModel> wells;
        private ReadOnlyObservableCollection<WellViewModel> readonlyWells;
        private float wellDiameter;

        public DishVessel dishVessel { get; private set; }

        public override Vessel Vessel
        {
            get { return dishVessel; }
        }

        public ReadOnlyObservableCollection<WellViewModel> Wells
        {
            get { return readonlyWells; }
        }

        public float WellDiameter
        {
            get { return wellDiameter; }
            private set
            {
                if (wellDiameter != value)
                {
                    wellDiameter = value;
                    OnPropertyChanged(WellDiameterKey);
                }
            }
        }

        public DishVesselViewModel(DishVessel vessel, PlateViewModel plate) : base(plate)
        {
            // Convert diameter to display units
            WellDiameter = (float)FourRes.Convert(vessel.WellDiameter, vessel.Unit, DistanceUnit.Inches) * 2;

            dishVessel = vessel;
            wells = new ObservableCollection<WellViewModel>();
            readonlyWells = new ReadOnlyObservableCollection<WellViewModel>(wells);

            // For single well bioct, use waffle cutter rings
            bool useWaffleCutter = vessel.ItemCount <= 6;

            Dictionary<string, WellViewModel> createdWells = new Dictionary<string, WellViewModel>();

            // Convert item positions
            var displayPositions = new List<SamplePosition>();
            // An empty vessel leaves these at float.MaxValue and creates no wells.
            float minX = float.MaxValue, minY = float.MaxValue;
            for (int i = 0; i < vessel.ItemCount; i++)
            {
                var p = vessel.GetPosition(i);
                p = new SamplePosition(p.ID,
                    (float)FourRes.Convert(p.X, vessel.Unit, DistanceUnit.Inches) * 2,
                    (float)FourRes.Convert(p.Y, vessel.Unit, DistanceUnit.Inches) * 2,
                    p.Width, p.Height);
                minX = Math.Min(minX, p.X);
                minY = Math.Min(minY, p.Y);
                displayPositions.Add(p);
            }

            // Shift positions to wells start at 0,0
            foreach (var p in displayPositions)
            {
                // For example, converted X values 1.5 and 3.5 become 0 and 2.
                var offsetPos = new SamplePosition(p.ID, p.X - minX, p.Y - minY, p.Width, p.Height);
                var well = new WellViewModel(offsetPos, WellDiameter, useWaffleCutter);
                wells.Add(well);
                // Dictionary.Add throws ArgumentException if two positions share an ID.
                createdWells.Add(offsetPos.ID, well);
            }

            // Attach matching samples to wells
            foreach (var s in plate.Samples)
            {
                // Samples whose position matches no well are ignored; if several samples share a
                // position, the last one is kept.
                if (createdWells.ContainsKey(s.Position))
                    createdWells[s.Position].Sample = s;
            }
        }
    }
}
