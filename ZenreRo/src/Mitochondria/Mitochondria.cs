/*
 * A mitochondrion feature that counts as a line feature. It builds its drawing outline from one of
 * three sources, in order: a cached outline array, the XY projection of the skeleton, or the four
 * corners of its unit bounds.
 */
using System;
using System.Drawing;
using DravoNia.Imaging;

namespace SVCell.ZenreRo.Mitochondria
{
    [Serializable, DravoNia.Modeling.ModelAttribute(Name = "Mitochondria")]
    public class Mitochondria : ConfocalFeature
    {
        public Mitochondria()
            :base()
        {

        }

        public Mitochondria(Field featureField, RectangleF bound, FENDEVO.SVPolygon outline)
            : base(featureField, bound, outline)
        {

        }

        #region additional section ---- drawing section

        public override bool IsLineFeature
        {
            get
            {
                return true;
            }
        }

        #endregion
        #region getter, setter
        public override PointF[] GetOutline()
        {
            //outlines are stored for drawing; this is set to null when not being used (i.e. value not being cached)
            if (outline != null)
            {
                // Returns a copy, so a caller that edits the result leaves the cached outline
                // unchanged.
                return outline.Clone() as PointF[];
            }

            if (skeleton != null)
            {
                // Z is dropped: each skeleton point keeps only its X and Y.
                PointF[] outline = new PointF[skeleton.Length];
                for (int j = 0; j < outline.Length; j++)
                {
                    outline[j] = new PointF(skeleton[j].X, skeleton[j].Y);
                }
                return outline;
            }

            //default value should only occur when outline and trace are both null
            Rectangle r = GetUnitBounds();
            // Corners run top-left, top-right, bottom-right, bottom-left. For r = (2, 3, 10, 4)
            // that gives (2,3), (12,3), (12,7) and (2,7).
            return new PointF[]
                {                
                    new PointF(r.X,                 r.Y),
                    new PointF(r.X + r.Width,      r.Y),
                    new PointF(r.X + r.Width,      r.Y + r.Height),      
                    new PointF(r.X,                 r.Y + r.Height)
                };
        }

        #endregion
    }
}
