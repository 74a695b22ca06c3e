using System;
using System.Collections;
using DravoNia.Imaging;
using ValbeVio.SVMeasurement.WizardRecipes;
using Xunit;

namespace ValbeVio.Tests.SVMeasurement
{
    /// <summary>A wizard recipe's field measurement as the recipe invokes it: every channel measured as one object per frame.</summary>
    public class FieldMeasureTests
    {
        [Fact]
        public void ChannelPlaneIsMeasuredAsFieldSeries()
        {
            var field = new Field();
            var channel = new Image(field, 2, 2, 1, 2, 8) { Name = "C0", ID = Guid.NewGuid() };
            channel.SetPixels(0, 0, new byte[] { 10, 20, 30, 40 });
            channel.SetPixels(0, 1, new byte[] { 0, 0, 0, 8 });
            field.AddChannel(channel);

            WizardMeasureOperationForField.Instance.Invoke(new Hashtable { { "FOV", field } }, null);

            int id = DataManager.Instance.GetSampleID(field);
            Assert.Equal(25.0, DataManager.Instance.GetValueAt("C0 Field Mean", id, 0, 0), 6);
            Assert.Equal(100.0, DataManager.Instance.GetValueAt("C0 Field Total", id, 0, 0), 6);
            Assert.Equal(8.0, DataManager.Instance.GetValueAt("C0 Field Max", id, 0, 1), 6);
        }

        [Fact]
        public void MissingFieldIsRefused()
        {
            Assert.ThrowsAny<Exception>(() => WizardMeasureOperationForField.Instance.Invoke(new Hashtable(), null));
        }
    }
}
