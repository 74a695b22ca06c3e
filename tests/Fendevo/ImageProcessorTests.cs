using System;
using FENDEVO;
using Xunit;

namespace ValbeVio.Tests.Fendevo
{
    public class ImageProcessorTests
    {
        static SVImage Image(int width, params byte[] pixels)
        {
            return new SVImage(pixels, width, pixels.Length / width);
        }

        [Fact]
        public void MissingInputDataIsRejected()
        {
            Assert.Throws<ArgumentException>(() => SVImageProcessor.Default.CheckInput((SVImage)null));
            Assert.Throws<ArgumentException>(() => SVImageProcessor.Default.Dilate(new SVImage(), 3, new SVImage()));
        }

        [Fact]
        public void InputsOfDifferentSizesAreRejected()
        {
            Assert.Throws<ArgumentException>(() => SVImageProcessor.Default.Add(Image(2, 1, 2), Image(3, 1, 2, 3), new SVImage()));
        }
    }
}
