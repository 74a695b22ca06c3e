/*
 * Builds a 40x20 binary mask holding two separate bars, adds it to a field, runs the Analyze
 * Mitochondria operator on it through a transient model manager, and checks that the field then
 * holds two mitochondria objects.
 */
using System;
using System.Linq;
using DravoNia.Imaging;
using DravoNia.Modeling;
using SVCell.ZenreRo;
using ValbeVio.Tests.MainGUI;
using Xunit;

namespace ValbeVio.Tests.ZenreRo
{
    /// <summary>ZenreRo's Analyze Mitochondria operator, extracted by ID and invoked through a model manager; the main window provides the object manager.</summary>
    public class MitochondriaTests
    {
        [Fact]
        public void TwoSeparateRodsBecomeTwoMitochondria()
        {
            MainWindow.Get();
            var field = new Field { Name = "Rods" };
            var mask = new Image(field, 40, 20, 1, 1, 8) { Name = "Mask", ID = Guid.NewGuid() };
            var px = new byte[40 * 20];
            // Two bars, 31 pixels long (x 4 to 34) and 3 rows high, at rows 4 to 6 and 12 to 14;
            // rows 7 to 11 stay zero, so the bars do not touch.
            for (int y = 0; y < 3; y++)
                for (int x = 4; x < 35; x++) { px[(4 + y) * 40 + x] = 255; px[(12 + y) * 40 + x] = 255; }
            mask.SetPixels(0, 0, px);
            field.AddChannel(mask);

            IOperator op = RemotingProxyOperator.ExtractOp(new Guid("1C53FB96-C9FE-4D65-A46E-818D89A1E43A"), typeof(ZenreRoOps));
            using (var mm = new TransientModelManager(new TransientResourceManager()))
                mm.Invoke(op, new object[] { mask, 0, new Image(null, 40, 20, 1, 1, 8) });

            // The results are read back from the field that owns the mask.
            Assert.Equal(2, field.Objects.OfType<SVCell.ZenreRo.Mitochondria.Mitochondria>().Count());
        }
    }
}
