/*
 * Defines sealed region-drawing tools. Each one passes its own name string to the RegionTool base
 * and reports through Mode which RegionType it draws. The freehand, line and freehand-line tools
 * carry Spec(520); the line tool reports HLine, the rectangle and ellipse tools both report Rect,
 * and the circle tool reports InnerCircle.
 */
using ValbeVio.MainGUI.Utility;
using ValbeVio.SVRecognition.Recipes;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Recipe;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace ValbeVio.SVRecognition
{
    [Spec(520)]
    public sealed class FreehandRegionTool : RegionTool
    {
        public override RegionType Mode
        {
            get
            {
                return RegionType.Freehand;
            }
        }

        public FreehandRegionTool()
            : base("FreehandRegion")
        {
        }
    }

    [Spec(520)]
    public sealed class LineRegionTool : RegionTool
    {
        public override RegionType Mode
        {
            get
            {
                return RegionType.HLine;
            }
        }

        public LineRegionTool()
            : base("LineRegion")
        {
        }
    }

    [Spec(520)]
    public sealed class FreehandLineRegionTool : RegionTool
    {
        public override RegionType Mode
        {
            get
            {
                return RegionType.FreehandLine;
            }
        }

        public FreehandLineRegionTool()
            : base("FreehandLineRegion")
        {
        }
    }

    public sealed class RectangularRegionTool : RegionTool
    {
        public override RegionType Mode
        {
            get
            {
                return RegionType.Rect;
            }
        }

        public RectangularRegionTool()
            : base("RectangularRegion")
        {
        }
    }

    public sealed class EllipseRegionTool : RegionTool
    {
        public override RegionType Mode
        {
            get
            {
                // Reports Rect, the same as RectangularRegionTool, so Mode alone does not tell the
                // two apart; only the name passed to the base differs.
                return RegionType.Rect;
            }
        }

        public EllipseRegionTool()
            : base("EllipseRegion")
        {
        }
    }

    public sealed class CircleRegionTool : RegionTool
    {
        public override RegionType Mode
        {
            get
            {
                return RegionType.InnerCircle;
            }
        }

        public CircleRegionTool()
            : base("CircleRegion")
        {
        }
    }
}
