// Replaces LZ4mm (a managed LZ4 block codec). Every call hands on to K4os.Compression.LZ4's
// block codec (LZ4 block format); the 64 suffix of the old API names the platform variant only.
using System;
using K4os.Compression.LZ4;

namespace LZ4mm
{
    public static class LZ4Codec
    {
        public static int MaximumOutputLength(int inputLength) => K4os.Compression.LZ4.LZ4Codec.MaximumOutputSize(inputLength);

        public static byte[] Encode64(byte[] input, int inputOffset, int inputLength) => Encode(input, inputOffset, inputLength, LZ4Level.L00_FAST);

        public static int Encode64(byte[] input, int inputOffset, int inputLength, byte[] output, int outputOffset, int outputLength)
            => K4os.Compression.LZ4.LZ4Codec.Encode(input, inputOffset, inputLength, output, outputOffset, outputLength, LZ4Level.L00_FAST);

        public static byte[] Encode64HC(byte[] input, int inputOffset, int inputLength) => Encode(input, inputOffset, inputLength, LZ4Level.L09_HC);

        public static int Encode64HC(byte[] input, int inputOffset, int inputLength, byte[] output, int outputOffset, int outputLength)
            => K4os.Compression.LZ4.LZ4Codec.Encode(input, inputOffset, inputLength, output, outputOffset, outputLength, LZ4Level.L09_HC);

        static byte[] Encode(byte[] input, int offset, int length, LZ4Level level)
        {
            var buf = new byte[K4os.Compression.LZ4.LZ4Codec.MaximumOutputSize(length)];
            int n = K4os.Compression.LZ4.LZ4Codec.Encode(input, offset, length, buf, 0, buf.Length, level);
            if (n < 0) throw new ArgumentException("LZ4 encoding failed.");
            Array.Resize(ref buf, n);
            return buf;
        }

        /// <summary>Decodes a block whose decoded length is known.</summary>
        public static byte[] Decode64(byte[] input, int inputOffset, int inputLength, int outputLength)
        {
            var output = new byte[outputLength];
            int n = K4os.Compression.LZ4.LZ4Codec.Decode(input, inputOffset, inputLength, output, 0, outputLength);
            if (n != outputLength) throw new ArgumentException("LZ4 block is corrupt or of another length.");
            return output;
        }

        /// <summary>Decodes into output; with knownOutputLength the block must fill outputLength exactly. Returns the decoded length.</summary>
        public static int Decode64(byte[] input, int inputOffset, int inputLength, byte[] output, int outputOffset, int outputLength, bool knownOutputLength)
        {
            int n = K4os.Compression.LZ4.LZ4Codec.Decode(input, inputOffset, inputLength, output, outputOffset, outputLength);
            if (n < 0 || (knownOutputLength && n != outputLength)) throw new ArgumentException("LZ4 block is corrupt or of another length.");
            return n;
        }
    }
}
