using System;
using DravoNia.Imaging;
using SVCell.ZenreRo;
using Xunit;

namespace ValbeVio.Tests.ZenreRo
{
    /// <summary>The module's "ITK Thinning 2D" operator: a binary shape reduced to a one-pixel skeleton.</summary>
    public class SkeletonTests
    {
        [Fact]
        public void BarThinsToOnePixelLine()
        {
            var field = new Field();
            var input = new Image(field, 9, 5, 1, 1, 8) { Name = "C0", ID = Guid.NewGuid() };
            var px = new byte[45];
            for (int y = 1; y <= 3; y++)
                for (int x = 1; x <= 7; x++) px[y * 9 + x] = 255;
            input.SetPixels(0, 0, px);
            var output = new Image(field, 9, 5, 1, 1, 8) { Name = "S", ID = Guid.NewGuid() };

            new ZenreRoOps().DetectSkeletonITK2D(input, ref output);

            var skel = output.GetSVImage();
            int on = 0, offRow = 0;
            for (int y = 0; y < 5; y++)
                for (int x = 0; x < 9; x++)
                    if (skel.GetPixel(x, y) != 0) { on++; if (y != 2) offRow++; }
            Assert.True(on >= 3);
            Assert.Equal(0, offRow);
        }
    }
}
