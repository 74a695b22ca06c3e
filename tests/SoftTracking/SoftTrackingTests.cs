using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using SoftTracking_m;
using Xunit;

namespace ValbeVio.Tests.SoftTracking
{
    public class SoftTrackingTests
    {
        // Recipes save their learned parameters; a loaded copy keeps the values and Clone does not share the block.
        [Fact]
        public void LearnedParametersSurviveSavingAndCloning()
        {
            SoftTrackingParamsWrapper p = new SoftTrackingParamsWrapper();
            Assert.Equal(5, p.TrackPointRadius);
            p.TrackPointRadius = 7;
            p.setAppendTrackZoneParameters(false, 2.0, 3.0, 4.0, 1.0);

            SoftTrackingParamsWrapper loaded;
            using (MemoryStream ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, p);
                ms.Position = 0;
                loaded = (SoftTrackingParamsWrapper)new BinaryFormatter().Deserialize(ms);
            }
            Assert.Equal(7, loaded.TrackPointRadius);
            Assert.False(loaded.AppendEnabled);
            Assert.Equal(3.0f, loaded.AppendMajorAxisFactor);

            SoftTrackingParamsWrapper clone = (SoftTrackingParamsWrapper)loaded.Clone();
            clone.TrackPointRadius = 9;
            Assert.Equal(7, loaded.TrackPointRadius);

            LineageTracking_m.LineageTrackingParamsWrapper lineage = new LineageTracking_m.LineageTrackingParamsWrapper();
            using (MemoryStream ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, lineage);
                ms.Position = 0;
                var back = (LineageTracking_m.LineageTrackingParamsWrapper)new BinaryFormatter().Deserialize(ms);
                Assert.Equal(Bytes(lineage.WrappedData, 16), Bytes(back.WrappedData, 16));
            }
        }

        private static byte[] Bytes(IntPtr p, int n)
        {
            byte[] b = new byte[n];
            System.Runtime.InteropServices.Marshal.Copy(p, b, 0, n);
            return b;
        }
    }
}
