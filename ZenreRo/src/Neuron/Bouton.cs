using System;
using System.Collections.Generic;
using System.Linq;
using GarraNor;
using SVCell.ZenreRo.Views;
using ValbeVio.MainGUI;
using System.Drawing;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Utility;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace SVCell.ZenreRo.Neuron {
    [Serializable]
    [ModelAttribute(Name = "Bouton")]
    public class Bouton : ConfocalFeature {
        private readonly int m_totalPixelCounts;
        private readonly IEnumerable<ActiveZone> m_activeZones;

        public override Dictionary<String, double> Measurements {
            get {
                var m = new Dictionary<String, double> {
                    {"Active Zone Counts", ActiveZones.Count()},
                    {ScaleConverter.ActiveZonesVolumeName, ActiveZones.Sum(x => x.Volume)},
                    {ScaleConverter.ActiveZonesSurfaceName, ActiveZones.Sum(x => x.SurfaceArea)},
                    {ScaleConverter.BoutonVolumeName, m_totalPixelCounts}
                };

                return m;
            }
        }

        public override ConfocalType ConfocalType {
            get { return ConfocalType.Bouton; }
        }

        public Bouton(BoutonWrapper boutonWrapper) {
            m_activeZones =
                            boutonWrapper.ActiveZones.Select(x => new ActiveZone(x)).ToList();
            ID = boutonWrapper.ID;
            SVPoint3D4AlgNeuron[] pixels = boutonWrapper.Pixels;
            m_totalPixelCounts = boutonWrapper.Volume;
            // Split into slices
            var dec = new Dictionary<int, List<PointF>>();
            for (int i = 0; i < pixels.Count(); i++) {
                int z = (int)pixels[i].Z;
                if (!dec.ContainsKey(z)) { dec.Add(z, new List<PointF>()); }
                dec[z].Add(new PointF(pixels[i].X, pixels[i].Y));
            }

            int maxZ = dec.Keys.Max();
            int minZ = dec.Keys.Min();
            base.slices = new Cluster[1, maxZ + 1];

            for (int i = 0; i <= maxZ; i++) {
                if (dec.ContainsKey(i)) {
                    var pts = dec[i];
                    if (pts.Count == 0) continue;
                    float minX = float.MaxValue;
                    float minY = float.MaxValue;
                    float maxX = 0;
                    float maxY = 0;
                    foreach (PointF pt in pts) {
                        if (pt.X < minX) minX = pt.X;
                        if (pt.Y < minY) minY = pt.Y;
                        if (pt.X > maxX) maxX = pt.X;
                        if (pt.Y > maxY) maxY = pt.Y;
                    }
                    slices[0, i] = new Cluster();
                    slices[0, i].AddComponent(new Outline(new PointF[] { new PointF(minX, minY),
                                                                                    new PointF(maxX, minY), 
                                                                                    new PointF(maxX, maxY), 
                                                                                    new PointF(minX, maxY)}));

                }
            }

        }

        public ReadOnlyCollection<ActiveZone> ActiveZones {
            get {
                return
                    new ReadOnlyCollection<ActiveZone>(
                        m_activeZones.ToList());
            }
        }

        public int ID { get; private set; }

        public override bool IsFixedT {
            get {
                return false;
            }
        }

        public override bool IsFixedZ {
            get {
                return false;
            }
        }

        [Conditional("DEBUG")]
        private static void CheckInput(BoutonWrapper wrapper) {
#if (DEBUG)
            if (wrapper.ActiveZones.Length > 0) {
                List<ActiveZoneWrapper> activeZones
                    = wrapper.ActiveZones.ToList();

                ActiveZoneWrapper first = activeZones.First();
                PointF firstCentroid = first.Centroid;

                if (activeZones.Any(az => az.Centroid != firstCentroid))
                    throw new ArgumentException("Centroids must match!");
            }
            else throw new ArgumentException("Active Zone Counts must be greater than 0");
#endif
        }

    }

}
