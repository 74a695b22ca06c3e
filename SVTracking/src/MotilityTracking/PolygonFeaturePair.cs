/*
 * Pairs a Polygon with a Feature; both constructors set only the polygon, so Feature stays null
 * until assigned.
 */
using ValbeVio.MainGUI.Utility;
using DravoNia.Imaging;

namespace ValbeVio.SVTracking.MotilityTracking
{
    public class PolygonFeaturePair
    {
        public Polygon Poly;
        public Feature Feature;

        public PolygonFeaturePair(Polygon p)
        {
            Poly = p;
        }

        public PolygonFeaturePair(System.Drawing.PointF[] points)
        {
            Poly = new Polygon(points);
        }
    }
}
