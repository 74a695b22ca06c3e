/*
 * An active-zone feature that copies its ID, volume and surface area from an ActiveZoneWrapper
 * when it is built. The setters are private, so the values cannot change afterward.
 */
using System;

using DravoNia.Imaging;

using GarraNor;
using DravoNia.Utility;
using ValbeVio.MainGUI.Views;
using System.Diagnostics;
using SVCell.ZenreRo.Neuron;
using SVCell.ZenreRo.Views;

namespace SVCell.ZenreRo.Neuron
{
    [DravoNia.Modeling.ModelAttribute(Name = "ActiveZone")]
    [Serializable]
    public class ActiveZone: DravoNia.Imaging.ConfocalFeature
    {
        #region Neuron fields

        public int ID { get; private set; }
        public float Volume { get;  private set; }
        public float SurfaceArea { get; private set; }

        #endregion

        public ActiveZone(ActiveZoneWrapper azWrapper)
        {
            CheckInput(azWrapper);

            this.ID = azWrapper.ID;
            this.Volume = azWrapper.Volume;
            this.SurfaceArea = azWrapper.SurfaceArea;
        }

        /// <summary>
        /// Marked Conditional("DEBUG"), so the call in the constructor is compiled only into DEBUG
        /// builds.
        /// </summary>
        [Conditional("DEBUG")]
        private static void CheckInput(ActiveZoneWrapper wrapper)
        {
        }
    }
}
