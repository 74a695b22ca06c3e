using System;
using System.Reflection;
using DravoNia.Imaging;
using ValbeVio.MainGUI;
using ValbeVio.RalnoTec;
using ValbeVio.Tests.MainGUI;
using Image = DravoNia.Imaging.Image;
using Xunit;

namespace ValbeVio.Tests.RalnoTec
{
    /// <summary>
    /// RalnoTecOps operators run on a field made here. The main window provides the object manager; naming a new object
    /// syncs the object explorer's selection, and under Mono the window has no explorer (it holds a WPF control), so the
    /// window is out of sight (MainForm.Instance null) while an operator names its output.
    /// </summary>
    public class RalnoTecOpsTests
    {
        /// <summary>Crop X/Y of an 8x8 field to x/y 2-5: a 4x4 field carrying the field measurement of the original and only the objects inside the area.</summary>
        [Fact]
        public void CropXYKeepsTheFieldsMeasurements()
        {
            MainWindow.Get();
            var field = new Field { Name = "Cells" };
            var channel = new Image(field, 8, 8, 1, 1, 8) { Name = "C0", ID = Guid.NewGuid() };
            field.AddChannel(channel);
            DataManager.Instance.AddStat("Cell Count", DataManager.Instance.AcquireSampleID(field), 7);
            field.AddObject(new Feature(field, null, new System.Drawing.RectangleF(3, 3, 1, 1)) { Label = 1, ID = Guid.NewGuid() });
            field.AddObject(new Feature(field, null, new System.Drawing.RectangleF(0, 0, 1, 1)) { Label = 2, ID = Guid.NewGuid() });

            Field crop;
            FieldInfo instance = typeof(MainForm).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);
            object window = instance.GetValue(null);
            instance.SetValue(null, null);
            try { new RalnoTecOps().CropXY(channel, 2, 2, 5, 5, out crop); }
            finally { instance.SetValue(null, window); }
            Assert.Equal(4, crop.Width);
            Assert.Equal(7, DataManager.Instance.GetValue("Cell Count", crop));
            Assert.Equal(1, Assert.Single(crop.Objects).Label);
        }
    }
}
