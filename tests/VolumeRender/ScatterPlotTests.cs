/*
 * Checks the 3D scatter plot panel: its chart range runs from the per-axis minimum to maximum of
 * the X, Y and Z data it is given, and its ellipse list keeps the selection on the same ellipse
 * when an earlier one is removed. The panel is disposed by the using block.
 */
using System.Drawing;
using DravoNia.Imaging;
using DravoNia.Utility;
using VolumeRender;
using Xunit;

namespace ValbeVio.Tests.VolumeRender
{
    public class ScatterPlotTests
    {
        [Fact]
        public void GatingPanelKeepsItsDataRangeAndEllipses()
        {
            using (var panel = new ScatterPlot3DPanel())
            {
                // One series of two points per axis, giving the points (1,-2,0) and (4,3,5).
                panel.SetDisplayedData(new[] { new double[] { 1, 4 } }, new[] { new double[] { -2, 3 } }, new[] { new double[] { 0, 5 } });
                Assert.Equal(2, panel.PointCount);
                Assert.Equal(new Point3F(1, -2, 0), panel.ChartRangeStart);
                Assert.Equal(new Point3F(4, 3, 5), panel.ChartRangeEnd);

                var a = new Ellipse3DPlotRegion(new Point3F(1, 1, 1), new Point3F(1, 1, 1), Color.Red);
                var b = new Ellipse3DPlotRegion(new Point3F(3, 3, 3), new Point3F(2, 2, 2), Color.Blue);
                panel.AddEllipse(a);
                panel.AddEllipse(b);
                panel.SelectedEllipseIndex = 1;
                // Removing index 0 shifts b down, and the selected index follows it from 1 to 0.
                panel.RemoveEllipse(0);
                Assert.Equal(b.Ellipse.Position, panel.GetEllipse(0).Ellipse.Position);
                Assert.Equal(0, panel.SelectedEllipseIndex);
                Assert.Single(panel.GetReadOnlyEllipseList());
            }
        }
    }
}
