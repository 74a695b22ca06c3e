using System;
using System.IO;

namespace DravoNia.Utility
{
    /// <summary>
    /// Utility class for manipulating bytes.
    /// </summary>
    public static class ByteUtil
    {
        /// <summary>
        /// ThreadStatic fields get no per-thread initializer, so TEMP creates the array lazily on
        /// first use in each thread. Each thread then has its own 8-byte scratch space for the
        /// stream readers.
        /// </summary>
        [ThreadStatic]
        private static byte[] temp;
        private static byte[] TEMP
        {
            get
            {
                // Eight bytes covers the widest read, which is the 64-bit one.
                if (temp == null)
                {
                    temp = new byte[8];
                }
                return temp;
            }
        }

        /// <summary>
        /// Read 16-bits from a byte array, little-endian.
        /// </summary>
        /// <param name="buffer">Byte array.</param>
        /// <param name="offset">Starting offest.</param>
        /// <returns>Int.</returns>
        public static int Read16(byte[] buffer, int offset)
        {
            // Two bytes never reach the sign bit, so the result is always between 0 and 65535.
            return buffer[offset] | (buffer[offset + 1] << 8);
        }

        /// <summary>
        /// Read 16-bits from a byte array, either little-endian or reversed.
        /// </summary>
        /// <param name="buffer">Byte array.</param>
        /// <param name="offset">Starting offest.</param>
        /// <param name="reverse">Reverse order of bytes.</param>
        /// <returns>Int.</returns>
        public static int Read16(byte[] buffer, int offset, bool reverse)
        {
            if (reverse)
            {
                return buffer[offset + 1] | (buffer[offset] << 8);
            }
            return buffer[offset] | (buffer[offset + 1] << 8);
        }

        /// <summary>
        /// Read 24-bits from a byte array, little-endian.
        /// </summary>
        /// <param name="buffer">Byte array.</param>
        /// <param name="offset">Starting offest.</param>
        /// <returns>Int.</returns>
        public static int Read24(byte[] buffer, int offset)
        {
            // Three bytes never reach the sign bit, so the result is always between 0 and
            // 16777215.
            return buffer[offset] | (buffer[offset + 1] << 8) | (buffer[offset + 2] << 16);
        }

        /// <summary>
        /// Read 24-bits from a byte array, either little-endian or reversed.
        /// </summary>
        /// <param name="buffer">Byte array.</param>
        /// <param name="offset">Starting offest.</param>
        /// <param name="reverse">Reverse order of bytes.</param>
        /// <returns>Int.</returns>
        public static int Read24(byte[] buffer, int offset, bool reverse)
        {
            if (reverse)
            {
                return buffer[offset + 2] | (buffer[offset + 1] << 8) | (buffer[offset] << 16);
            }
            return buffer[offset] | (buffer[offset + 1] << 8) | (buffer[offset + 2] << 16);
        }

        /// <summary>
        /// Read 32-bits from a byte array, little-endian.
        /// </summary>
        /// <param name="buffer">Byte array.</param>
        /// <param name="offset">Starting offest.</param>
        /// <returns>Int.</returns>
        public static int Read32(byte[] buffer, int offset)
        {
            // Shifting the fourth byte by 24 can set the sign bit. For example, FF FF FF FF reads
            // as -1.
            return buffer[offset] | (buffer[offset + 1] << 8) | (buffer[offset + 2] << 16) | (buffer[offset + 3] << 24);
        }

        /// <summary>
        /// Read 32-bits from a byte array, either little-endian or reversed.
        /// </summary>
        /// <param name="buffer">Byte array.</param>
        /// <param name="offset">Starting offest.</param>
        /// <param name="reverse">Reverse order of bytes.</param>
        /// <returns>Int.</returns>
        public static int Read32(byte[] buffer, int offset, bool reverse)
        {
            if (reverse)
            {
                return buffer[offset + 3]
                    | (buffer[offset + 2] << 8)
                    | (buffer[offset + 1] << 16)
                    | (buffer[offset] << 24);
            }
            return buffer[offset]
                | (buffer[offset + 1] << 8)
                | (buffer[offset + 2] << 16)
                | (buffer[offset + 3] << 24);
        }

        /// <summary>
        /// Read 64-bits from a byte array, little-endian.
        /// </summary>
        /// <param name="buffer">Byte array.</param>
        /// <param name="offset">Starting offest.</param>
        /// <returns>Int.</returns>
        public static long Read64(byte[] buffer, int offset)
        {
            // Each byte is widened to long before shifting, because int shifts take the count
            // modulo 32.
            return buffer[offset] |
                ((long)buffer[offset + 1] << 8) |
                ((long)buffer[offset + 2] << 16) |
                ((long)buffer[offset + 3] << 24) |
                ((long)buffer[offset + 4] << 32) |
                ((long)buffer[offset + 5] << 40) |
                ((long)buffer[offset + 6] << 48) |
                ((long)buffer[offset + 7] << 56);
        }

        /// <summary>
        /// Read 64-bits from a byte array, either little-endian or reversed.
        /// </summary>
        /// <param name="buffer">Byte array.</param>
        /// <param name="offset">Starting offest.</param>
        /// <param name="reverse">Reverse order of bytes.</param>
        /// <returns>Int.</returns>
        public static long Read64(byte[] buffer, int offset, bool reverse)
        {
            if (reverse)
            {
                return buffer[offset + 7] |
                    ((long)buffer[offset + 6] << 8) |
                    ((long)buffer[offset + 5] << 16) |
                    ((long)buffer[offset + 4] << 24) |
                    ((long)buffer[offset + 3] << 32) |
                    ((long)buffer[offset + 2] << 40) |
                    ((long)buffer[offset + 1] << 48) |
                    ((long)buffer[offset] << 56);
            }
            return buffer[offset] |
                ((long)buffer[offset + 1] << 8) |
                ((long)buffer[offset + 2] << 16) |
                ((long)buffer[offset + 3] << 24) |
                ((long)buffer[offset + 4] << 32) |
                ((long)buffer[offset + 5] << 40) |
                ((long)buffer[offset + 6] << 48) |
                ((long)buffer[offset + 7] << 56);
        }

        /// <summary>
        /// Read 16-bits from a byte array, unsigned little-endian.
        /// </summary>
        /// <param name="buffer">Byte array.</param>
        /// <param name="offset">Starting offest.</param>
        /// <returns>Unsigned int.</returns>
        public static long Read16L(byte[] buffer, int offset)
        {
            // The 16-bit result is never negative, so this cast leaves the value unchanged.
            return (uint)Read16(buffer, offset);
        }

        /// <summary>
        /// Read 16-bits from a byte array, unsigned either little-endian or reversed.
        /// </summary>
        /// <param name="buffer">Byte array.</param>
        /// <param name="offset">Starting offest.</param>
        /// <param name="reverse">Reverse order of bytes.</param>
        /// <returns>Unsigned int.</returns>
        public static long Read16L(byte[] buffer, int offset, bool reverse)
        {
            return (uint)Read16(buffer, offset, reverse);
        }

        /// <summary>
        /// Read 24-bits from a byte array, unsigned little-endian.
        /// </summary>
        /// <param name="buffer">Byte array.</param>
        /// <param name="offset">Starting offest.</param>
        /// <returns>Unsigned int.</returns>
        public static long Read24L(byte[] buffer, int offset)
        {
            // The 24-bit result is never negative, so this cast leaves the value unchanged.
            return (uint)Read24(buffer, offset);
        }

        /// <summary>
        /// Read 24-bits from a byte array, unsigned either little-endian or reversed.
        /// </summary>
        /// <param name="buffer">Byte array.</param>
        /// <param name="offset">Starting offest.</param>
        /// <param name="reverse">Reverse order of bytes.</param>
        /// <returns>Unsigned int.</returns>
        public static long Read24L(byte[] buffer, int offset, bool reverse)
        {
            return (uint)Read24(buffer, offset, reverse);
        }

        /// <summary>
        /// Read 32-bits from a byte array, unsigned little-endian.
        /// </summary>
        /// <param name="buffer">Byte array.</param>
        /// <param name="offset">Starting offest.</param>
        /// <returns>Unsigned int.</returns>
        public static long Read32L(byte[] buffer, int offset)
        {
            // Casting through uint turns a negative 32-bit result into its unsigned value. For
            // example, FF FF FF FF gives 4294967295 and not -1.
            return (uint)Read32(buffer, offset);
        }

        /// <summary>
        /// Read 32-bits from a byte array, unsigned either little-endian or reversed.
        /// </summary>
        /// <param name="buffer">Byte array.</param>
        /// <param name="offset">Starting offest.</param>
        /// <param name="reverse">Reverse order of bytes.</param>
        /// <returns>Unsigned int.</returns>
        public static long Read32L(byte[] buffer, int offset, bool reverse)
        {
            return (uint)Read32(buffer, offset, reverse);
        }

        /// <summary>
        /// Read 16-bits from a byte stream, little-endian.
        /// </summary>
        /// <param name="stream">Byte stream.</param>
        /// <returns>Int.</returns>
        public static int Read16(Stream stream)
        {
            // Stream.Read may return fewer bytes than asked for. Any short read, including at the
            // end of the stream, throws instead of returning a partial value.
            if (stream.Read(TEMP, 0, 2) != 2)
            {
                throw new IOException("Read error.");
            }
            // The value comes from the scratch bytes just filled, before any other call on this
            // thread can overwrite them.
            return TEMP[0] | (TEMP[1] << 8);
        }

        /// <summary>
        /// Read 16-bits from a byte stream, either little-endian or reversed.
        /// </summary>
        /// <param name="stream">Byte stream.</param>
        /// <param name="reverse">Reverse order of bytes.</param>
        /// <returns>Int.</returns>
        public static int Read16(Stream stream, bool reverse)
        {
            if (stream.Read(TEMP, 0, 2) != 2)
            {
                throw new IOException("Read error.");
            }
            if (reverse)
            {
                return TEMP[1] | (TEMP[0] << 8);
            }
            return TEMP[0] | (TEMP[1] << 8);
        }

        /// <summary>
        /// Read 24-bits from a byte stream, little-endian.
        /// </summary>
        /// <param name="stream">Byte stream.</param>
        /// <returns>Int.</returns>
        public static int Read24(Stream stream)
        {
            if (stream.Read(TEMP, 0, 3) != 3)
            {
                throw new IOException("Read error.");
            }
            return TEMP[0] | (TEMP[1] << 8) | (TEMP[2] << 16);
        }

        /// <summary>
        /// Read 24-bits from a byte stream, either little-endian or reversed.
        /// </summary>
        /// <param name="stream">Byte stream.</param>
        /// <param name="reverse">Reverse order of bytes.</param>
        /// <returns>Int.</returns>
        public static int Read24(Stream stream, bool reverse)
        {
            if (stream.Read(TEMP, 0, 3) != 3)
            {
                throw new IOException("Read error.");
            }
            if (reverse)
            {
                return TEMP[2] | (TEMP[1] << 8) | (TEMP[0] << 16);
            }
            return TEMP[0] | (TEMP[1] << 8) | (TEMP[2] << 16);
        }

        /// <summary>
        /// Read 32-bits from a byte stream, little-endian.
        /// </summary>
        /// <param name="stream">Byte stream.</param>
        /// <returns>Int.</returns>
        public static int Read32(Stream stream)
        {
            if (stream.Read(TEMP, 0, 4) != 4)
            {
                throw new IOException("Read error.");
            }
            // Shifting the fourth byte by 24 can set the sign bit, so the result may be negative.
            return TEMP[0] | (TEMP[1] << 8) | (TEMP[2] << 16) | (TEMP[3] << 24);
        }

        /// <summary>
        /// Read 32-bits from a byte stream, either little-endian or reversed.
        /// </summary>
        /// <param name="stream">Byte stream.</param>
        /// <param name="reverse">Reverse order of bytes.</param>
        /// <returns>Int.</returns>
        public static int Read32(Stream stream, bool reverse)
        {
            if (stream.Read(TEMP, 0, 4) != 4)
            {
                throw new IOException("Read error.");
            }
            if (reverse)
            {
                return TEMP[3] | (TEMP[2] << 8) | (TEMP[1] << 16) | (TEMP[0] << 24);
            }
            return TEMP[0] | (TEMP[1] << 8) | (TEMP[2] << 16) | (TEMP[3] << 24);
        }

        /// <summary>
        /// Read 64-bits from a byte stream, little-endian.
        /// </summary>
        /// <param name="stream">Byte stream.</param>
        /// <returns>Int.</returns>
        public static long Read64(Stream stream)
        {
            if (stream.Read(TEMP, 0, 8) != 8)
            {
                throw new IOException("Read error.");
            }
            // Each byte is widened to long before shifting. An int shift by 32 or more would use
            // only the low five bits of the count.
            return TEMP[0] |
                ((long)TEMP[1] << 8) |
                ((long)TEMP[2] << 16) |
                ((long)TEMP[3] << 24) |
                ((long)TEMP[4] << 32) |
                ((long)TEMP[5] << 40) |
                ((long)TEMP[6] << 48) |
                ((long)TEMP[7] << 56);
        }

        /// <summary>
        /// Read 64-bits from a byte stream, either little-endian or reversed.
        /// </summary>
        /// <param name="stream">Byte stream.</param>
        /// <param name="reverse">Reverse order of bytes.</param>
        /// <returns>Int.</returns>
        public static long Read64(Stream stream, bool reverse)
        {
            if (stream.Read(TEMP, 0, 8) != 8)
            {
                throw new IOException("Read error.");
            }
            if (reverse)
            {
                return TEMP[7] |
                    ((long)TEMP[6] << 8) |
                    ((long)TEMP[5] << 16) |
                    ((long)TEMP[4] << 24) |
                    ((long)TEMP[3] << 32) |
                    ((long)TEMP[2] << 40) |
                    ((long)TEMP[1] << 48) |
                    ((long)TEMP[0] << 56);
            }
            return TEMP[0] |
                ((long)TEMP[1] << 8) |
                ((long)TEMP[2] << 16) |
                ((long)TEMP[3] << 24) |
                ((long)TEMP[4] << 32) |
                ((long)TEMP[5] << 40) |
                ((long)TEMP[6] << 48) |
                ((long)TEMP[7] << 56);
        }

        /// <summary>
        /// Read 16-bits from a byte stream, unsigned little-endian.
        /// </summary>
        /// <param name="stream">Byte stream.</param>
        /// <returns>Unsigned int.</returns>
        public static long Read16L(Stream stream)
        {
            return (uint)Read16(stream);
        }

        /// <summary>
        /// Read 16-bits from a byte stream, unsigned either little-endian or reversed.
        /// </summary>
        /// <param name="stream">Byte stream.</param>
        /// <param name="reverse">Reverse order of bytes.</param>
        /// <returns>Unsigned int.</returns>
        public static long Read16L(Stream stream, bool reverse)
        {
            return (uint)Read16(stream, reverse);
        }

        /// <summary>
        /// Read 24-bits from a byte stream, unsigned little-endian.
        /// </summary>
        /// <param name="stream">Byte stream.</param>
        /// <returns>Unsigned int.</returns>
        public static long Read24L(Stream stream)
        {
            return (uint)Read24(stream);
        }

        /// <summary>
        /// Read 24-bits from a byte stream, unsigned either little-endian or reversed.
        /// </summary>
        /// <param name="stream">Byte stream.</param>
        /// <param name="reverse">Reverse order of bytes.</param>
        /// <returns>Unsigned int.</returns>
        public static long Read24L(Stream stream, bool reverse)
        {
            return (uint)Read24(stream, reverse);
        }

        /// <summary>
        /// Read 32-bits from a byte stream, unsigned little-endian.
        /// </summary>
        /// <param name="stream">Byte stream.</param>
        /// <returns>Unsigned int.</returns>
        public static long Read32L(Stream stream)
        {
            // Casting through uint keeps the full unsigned 32-bit range, from 0 to 4294967295.
            return (uint)Read32(stream);
        }

        /// <summary>
        /// Read 32-bits from a byte stream, unsigned either little-endian or reversed.
        /// </summary>
        /// <param name="stream">Byte stream.</param>
        /// <param name="reverse">Reverse order of bytes.</param>
        /// <returns>Unsigned int.</returns>
        public static long Read32L(Stream stream, bool reverse)
        {
            return (uint)Read32(stream, reverse);
        }

        /// <summary>
        /// Write 16-bits to a byte array in little-endian order.
        /// </summary>
        /// <param name="buffer">Byte array.</param>
        /// <param name="offset">Starting offset.</param>
        /// <param name="bitField">Int.</param>
        public static void Write16(byte[] buffer, int offset, int bitField)
        {
            // Bits above the low 16 are dropped without any check.
            buffer[offset] = (byte)(bitField & 0xff);
            buffer[offset + 1] = (byte)((bitField >> 8) & 0xff);
        }

        /// <summary>
        /// Write 16-bits to a byte array in either little-endian order or reversed.
        /// </summary>
        /// <param name="buffer">Byte array.</param>
        /// <param name="offset">Starting offset.</param>
        /// <param name="bitField">Int.</param>
        /// <param name="reverse">Reverse order of bytes.</param>
        public static void Write16(byte[] buffer, int offset, int bitField, bool reverse)
        {
            if (reverse)
            {
                buffer[offset + 1] = (byte)(bitField & 0xff);
                buffer[offset] = (byte)((bitField >> 8) & 0xff);
                return;
            }
            buffer[offset] = (byte)(bitField & 0xff);
            buffer[offset + 1] = (byte)((bitField >> 8) & 0xff);
        }

        /// <summary>
        /// Write 24-bits to a byte array in little-endian order.
        /// </summary>
        /// <param name="buffer">Byte array.</param>
        /// <param name="offset">Starting offset.</param>
        /// <param name="bitField">Int.</param>
        public static void Write24(byte[] buffer, int offset, int bitField)
        {
            // Bits above the low 24 are dropped without any check.
            buffer[offset] = (byte)(bitField & 0xff);
            buffer[offset + 1] = (byte)((bitField >> 8) & 0xff);
            buffer[offset + 2] = (byte)((bitField >> 16) & 0xff);
        }

        /// <summary>
        /// Write 24-bits to a byte array in either little-endian order or reversed.
        /// </summary>
        /// <param name="buffer">Byte array.</param>
        /// <param name="offset">Starting offset.</param>
        /// <param name="bitField">Int.</param>
        /// <param name="reverse">Reverse order of bytes.</param>
        public static void Write24(byte[] buffer, int offset, int bitField, bool reverse)
        {
            if (reverse)
            {
                buffer[offset + 2] = (byte)(bitField & 0xff);
                buffer[offset + 1] = (byte)((bitField >> 8) & 0xff);
                buffer[offset + 0] = (byte)((bitField >> 16) & 0xff);
                return;
            }
            buffer[offset] = (byte)(bitField & 0xff);
            buffer[offset + 1] = (byte)((bitField >> 8) & 0xff);
            buffer[offset + 2] = (byte)((bitField >> 16) & 0xff);
        }

        /// <summary>
        /// Write 32-bits to a byte array in little-endian order.
        /// </summary>
        /// <param name="buffer">Byte array.</param>
        /// <param name="offset">Starting offset.</param>
        /// <param name="bitField">Int.</param>
        public static void Write32(byte[] buffer, int offset, int bitField)
        {
            buffer[offset] = (byte)(bitField & 0xff);
            buffer[offset + 1] = (byte)((bitField >> 8) & 0xff);
            buffer[offset + 2] = (byte)((bitField >> 16) & 0xff);
            // The byte cast keeps only the low 8 bits, so no mask is needed for the top byte.
            buffer[offset + 3] = (byte)(bitField >> 24);
        }

        /// <summary>
        /// Write 32-bits to a byte array in either little-endian order or reversed.
        /// </summary>
        /// <param name="buffer">Byte array.</param>
        /// <param name="offset">Starting offset.</param>
        /// <param name="bitField">Int.</param>
        /// <param name="reverse">Reverse order of bytes.</param>
        public static void Write32(byte[] buffer, int offset, int bitField, bool reverse)
        {
            if (reverse)
            {
                buffer[offset + 3] = (byte)(bitField & 0xff);
                buffer[offset + 2] = (byte)((bitField >> 8) & 0xff);
                buffer[offset + 1] = (byte)((bitField >> 16) & 0xff);
                buffer[offset + 0] = (byte)(bitField >> 24);
                return;
            }
            buffer[offset] = (byte)(bitField & 0xff);
            buffer[offset + 1] = (byte)((bitField >> 8) & 0xff);
            buffer[offset + 2] = (byte)((bitField >> 16) & 0xff);
            buffer[offset + 3] = (byte)(bitField >> 24);
        }

        /// <summary>
        /// Write 64-bits to a byte array in little-endian order.
        /// </summary>
        /// <param name="buffer">Byte array.</param>
        /// <param name="offset">Starting offset.</param>
        /// <param name="bitField">Long.</param>
        public static void Write64(byte[] buffer, int offset, long bitField)
        {
            buffer[offset] = (byte)(bitField & 0xff);
            buffer[offset + 1] = (byte)((bitField >> 8) & 0xff);
            buffer[offset + 2] = (byte)((bitField >> 16) & 0xff);
            buffer[offset + 3] = (byte)((bitField >> 24) & 0xff);
            buffer[offset + 4] = (byte)((bitField >> 32) & 0xff);
            buffer[offset + 5] = (byte)((bitField >> 40) & 0xff);
            buffer[offset + 6] = (byte)((bitField >> 48) & 0xff);
            // The byte cast truncates the shifted value, so the top byte needs no mask.
            buffer[offset + 7] = (byte)(bitField >> 56);
        }

        /// <summary>
        /// Write 64-bits to a byte array in either little-endian order or reversed.
        /// </summary>
        /// <param name="buffer">Byte array.</param>
        /// <param name="offset">Starting offset.</param>
        /// <param name="bitField">Long.</param>
        /// <param name="reverse">Reverse order of bytes.</param>
        public static void Write64(byte[] buffer, int offset, long bitField, bool reverse)
        {
            if (reverse)
            {
                buffer[offset + 7] = (byte)(bitField & 0xff);
                buffer[offset + 6] = (byte)((bitField >> 8) & 0xff);
                buffer[offset + 5] = (byte)((bitField >> 16) & 0xff);
                buffer[offset + 4] = (byte)((bitField >> 24) & 0xff);
                buffer[offset + 3] = (byte)((bitField >> 32) & 0xff);
                buffer[offset + 2] = (byte)((bitField >> 40) & 0xff);
                buffer[offset + 1] = (byte)((bitField >> 48) & 0xff);
                buffer[offset + 0] = (byte)(bitField >> 56);
                return;
            }
            buffer[offset] = (byte)(bitField & 0xff);
            buffer[offset + 1] = (byte)((bitField >> 8) & 0xff);
            buffer[offset + 2] = (byte)((bitField >> 16) & 0xff);
            buffer[offset + 3] = (byte)((bitField >> 24) & 0xff);
            buffer[offset + 4] = (byte)((bitField >> 32) & 0xff);
            buffer[offset + 5] = (byte)((bitField >> 40) & 0xff);
            buffer[offset + 6] = (byte)((bitField >> 48) & 0xff);
            buffer[offset + 7] = (byte)(bitField >> 56);
        }

        /// <summary>
        /// Write 16-bits to a byte stream in little-endian order.
        /// </summary>
        /// <param name="stream">Byte stream.</param>
        /// <param name="bitField">Int.</param>
        public static void Write16(Stream stream, int bitField)
        {
            // Bytes are written one at a time in the stated order, so the write is not atomic. A
            // failure part way through leaves a partial value in the stream.
            stream.WriteByte((byte)(bitField & 0xff));
            stream.WriteByte((byte)((bitField >> 8) & 0xff));
        }

        /// <summary>
        /// Write 16-bits to a byte stream in either little-endian order or reversed.
        /// </summary>
        /// <param name="stream">Byte stream.</param>
        /// <param name="bitField">Int.</param>
        /// <param name="reverse">Reverse order of bytes.</param>
        public static void Write16(Stream stream, int bitField, bool reverse)
        {
            if (reverse)
            {
                stream.WriteByte((byte)((bitField >> 8) & 0xff));
                stream.WriteByte((byte)(bitField & 0xff));
                return;
            }
            stream.WriteByte((byte)(bitField & 0xff));
            stream.WriteByte((byte)((bitField >> 8) & 0xff));
        }

        /// <summary>
        /// Write 24-bits to a byte stream in little-endian order.
        /// </summary>
        /// <param name="stream">Byte stream.</param>
        /// <param name="bitField">Int.</param>
        public static void Write24(Stream stream, int bitField)
        {
            stream.WriteByte((byte)(bitField & 0xff));
            stream.WriteByte((byte)((bitField >> 8) & 0xff));
            stream.WriteByte((byte)((bitField >> 16) & 0xff));
        }

        /// <summary>
        /// Write 24-bits to a byte stream in either little-endian order or reversed.
        /// </summary>
        /// <param name="stream">Byte stream.</param>
        /// <param name="bitField">Int.</param>
        /// <param name="reverse">Reverse order of bytes.</param>
        public static void Write24(Stream stream, int bitField, bool reverse)
        {
            if (reverse)
            {
                stream.WriteByte((byte)((bitField >> 16) & 0xff));
                stream.WriteByte((byte)((bitField >> 8) & 0xff));
                stream.WriteByte((byte)(bitField & 0xff));
                return;
            }
            stream.WriteByte((byte)(bitField & 0xff));
            stream.WriteByte((byte)((bitField >> 8) & 0xff));
            stream.WriteByte((byte)((bitField >> 16) & 0xff));
        }

        /// <summary>
        /// Write 32-bits to a byte stream in little-endian order.
        /// </summary>
        /// <param name="stream">Byte stream.</param>
        /// <param name="bitField">Int.</param>
        public static void Write32(Stream stream, int bitField)
        {
            stream.WriteByte((byte)(bitField & 0xff));
            stream.WriteByte((byte)((bitField >> 8) & 0xff));
            stream.WriteByte((byte)((bitField >> 16) & 0xff));
            stream.WriteByte((byte)(bitField >> 24));
        }

        /// <summary>
        /// Write 32-bits to a byte stream in either little-endian order or reversed.
        /// </summary>
        /// <param name="stream">Byte stream.</param>
        /// <param name="bitField">Int.</param>
        /// <param name="reverse">Reverse order of bytes.</param>
        public static void Write32(Stream stream, int bitField, bool reverse)
        {
            if (reverse)
            {
                // In reversed order the most significant byte goes out first.
                stream.WriteByte((byte)(bitField >> 24));
                stream.WriteByte((byte)((bitField >> 16) & 0xff));
                stream.WriteByte((byte)((bitField >> 8) & 0xff));
                stream.WriteByte((byte)(bitField & 0xff));
                return;
            }
            stream.WriteByte((byte)(bitField & 0xff));
            stream.WriteByte((byte)((bitField >> 8) & 0xff));
            stream.WriteByte((byte)((bitField >> 16) & 0xff));
            stream.WriteByte((byte)(bitField >> 24));
        }

        /// <summary>
        /// Write 64-bits to a byte stream in little-endian order.
        /// </summary>
        /// <param name="stream">Byte stream.</param>
        /// <param name="bitField">Long.</param>
        public static void Write64(Stream stream, long bitField)
        {
            stream.WriteByte((byte)(bitField & 0xff));
            stream.WriteByte((byte)((bitField >> 8) & 0xff));
            stream.WriteByte((byte)((bitField >> 16) & 0xff));
            stream.WriteByte((byte)((bitField >> 24) & 0xff));
            stream.WriteByte((byte)((bitField >> 32) & 0xff));
            stream.WriteByte((byte)((bitField >> 40) & 0xff));
            stream.WriteByte((byte)((bitField >> 48) & 0xff));
            stream.WriteByte((byte)(bitField >> 56));
        }

        /// <summary>
        /// Write 64-bits to a byte stream in either little-endian order or reversed.
        /// </summary>
        /// <param name="stream">Byte stream.</param>
        /// <param name="bitField">Long.</param>
        /// <param name="reverse">Reverse order of bytes.</param>
        public static void Write64(Stream stream, long bitField, bool reverse)
        {
            if (reverse)
            {
                // In reversed order the most significant byte goes out first.
                stream.WriteByte((byte)(bitField >> 56));
                stream.WriteByte((byte)((bitField >> 48) & 0xff));
                stream.WriteByte((byte)((bitField >> 40) & 0xff));
                stream.WriteByte((byte)((bitField >> 32) & 0xff));
                stream.WriteByte((byte)((bitField >> 24) & 0xff));
                stream.WriteByte((byte)((bitField >> 16) & 0xff));
                stream.WriteByte((byte)((bitField >> 8) & 0xff));
                stream.WriteByte((byte)(bitField & 0xff));
                return;
            }
            stream.WriteByte((byte)(bitField & 0xff));
            stream.WriteByte((byte)((bitField >> 8) & 0xff));
            stream.WriteByte((byte)((bitField >> 16) & 0xff));
            stream.WriteByte((byte)((bitField >> 24) & 0xff));
            stream.WriteByte((byte)((bitField >> 32) & 0xff));
            stream.WriteByte((byte)((bitField >> 40) & 0xff));
            stream.WriteByte((byte)((bitField >> 48) & 0xff));
            stream.WriteByte((byte)(bitField >> 56));
        }

        /// <summary>
        /// Split an array of bytes into two arrays with a 16-bit split between elements.
        /// Even bytes of the src buffer go to the least significant buffer and odd bytes
        /// to the most significant buffer.
        /// </summary>
        /// <param name="buffer">Src input buffer</param>
        /// <param name="lsb">Dest byte array, LSB of split.</param>
        /// <param name="msb">Dest byte array, MSB of split.</param>
        public static void Split(byte[] buffer, ref byte[] lsb, ref byte[] msb)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }
            // Inputs shorter than two bytes or of odd length are rejected, so every even byte has
            // an odd partner.
            if (buffer.Length < 2 || (buffer.Length & 0x1) != 0)
            {
                throw new ArgumentException("Split requires even size input array.");
            }
            int size = buffer.Length / 2;
            // The destination arrays are reused only when they already hold exactly half the
            // input. Otherwise new arrays are assigned through ref, so callers must use the values
            // that come back.
            if (lsb == null || lsb.Length != size)
            {
                lsb = new byte[size];
            }
            if (msb == null || msb.Length != size)
            {
                msb = new byte[size];
            }
            unsafe
            {
                fixed (byte* bPtr = buffer)
                {
                    fixed (byte* lsbPtr = lsb)
                    {
                        fixed (byte* msbPtr = msb)
                        {
                            byte* bPtr16 = bPtr;
                            byte* bPtrLim = bPtr + buffer.Length;
                            byte* lsbPtr16 = lsbPtr;
                            byte* msbPtr16 = msbPtr;
                            // Each pass consumes two input bytes. Example: {1, 2, 3, 4} gives lsb
                            // {1, 3} and msb {2, 4}.
                            while (bPtr16 < bPtrLim)
                            {
                                // 16-bit technique takes values out even first.
                                *lsbPtr16 = *bPtr16;
                                ++bPtr16;
                                ++lsbPtr16;
                                *msbPtr16 = *bPtr16;
                                ++bPtr16;
                                ++msbPtr16;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Splice two buffers into one, interspersed byte to byte.
        /// </summary>
        /// <param name="lsb">Out region to LSB position.</param>
        /// <param name="msb">Out region to MSB position.</param>
        /// <returns>Splice of regions by interspersed bytes.</returns>
        public static byte[] Splice(byte[] lsb, byte[] msb)
        {
            byte[] buffer = null;
            Splice(lsb, msb, ref buffer);
            return buffer;
        }

        /// <summary>
        /// Splice two buffers into one, interspersed byte to byte.
        /// </summary>
        /// <param name="lsb">Out region to LSB position.</param>
        /// <param name="msb">Out region to MSB position.</param>
        /// <param name="buffer">Splice of regions, interspersed bytes.</param>
        public static void Splice(byte[] lsb, byte[] msb, ref byte[] buffer)
        {
            if (msb == null || lsb == null)
            {
                throw new ArgumentNullException();
            }
            int size = msb.Length;
            // Empty inputs are rejected as well as mismatched lengths.
            if (size < 1 || size != lsb.Length)
            {
                throw new ArgumentException("Splice requires same size input arrays.");
            }
            // The caller's buffer is reused only when it is exactly twice the input length;
            // otherwise the ref is replaced.
            if (buffer == null || buffer.Length != size * 2)
            {
                buffer = new byte[size * 2];
            }
            unsafe
            {
                fixed (byte* bPtr = lsb)
                {
                    fixed (byte* cPtr = msb)
                    {
                        fixed (byte* outPtr = buffer)
                        {
                            byte* leastSignificant = bPtr;
                            byte* mostSignificant = cPtr;
                            byte* dPtrOut = outPtr;
                            byte* dPtrOutLim = dPtrOut + buffer.Length;
                            // Both input pointers advance once per pair of output bytes. Example:
                            // lsb {1, 3} and msb {2, 4} give {1, 2, 3, 4}.
                            for (; dPtrOut < dPtrOutLim; ++leastSignificant, ++mostSignificant)
                            {
                                *dPtrOut = *leastSignificant;
                                ++dPtrOut;
                                *dPtrOut = *mostSignificant;
                                ++dPtrOut;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Spreads the input bytes over every second byte of a new buffer of twice the length, starting at index 1.
        /// </summary>
        /// <param name="lsb">Input bytes.</param>
        /// <returns>Spliced output with the remaining bytes zero.</returns>
        public static byte[] SpliceInNullMsb(byte[] lsb)
        {
            if (lsb == null)
            {
                throw new ArgumentNullException();
            }
            // A new array is always allocated here, so no caller buffer is reused.
            byte[] buffer = new byte[lsb.Length * 2];
            unsafe
            {
                fixed (byte* bPtr = lsb)
                {
                    fixed (byte* outPtr = buffer)
                    {
                        byte* leastSignificant = bPtr;
                        // Input bytes go to the odd indexes and the even indexes stay zero.
                        // Example: {7, 8} becomes {0, 7, 0, 8}.
                        byte* mostSignificant = outPtr + 1;
                        // The limit is one past the end of the buffer plus one. The pointer starts
                        // at 1 and steps by 2, so it writes exactly lsb.Length bytes. An empty
                        // input gives an empty output and the loop never runs.
                        for (byte* dPtrOut = mostSignificant + buffer.Length; mostSignificant < dPtrOut; mostSignificant += 2)
                        {
                            *mostSignificant = *leastSignificant++;
                        }
                    }
                }
            }
            return buffer;
        }

        /// <summary>
        /// Interleaves the input array of "buffers" byte to byte.
        /// </summary>
        /// <param name="bufs">Buffer as as jagged array.</param>
        public static byte[] Splice(byte[][] bufs)
        {
            byte[] buffer = null;
            Splice(bufs, ref buffer);
            return buffer;
        }

        /// <summary>
        /// Interleaves the input array of "buffers" byte to byte.
        /// </summary>
        /// <param name="bufs">Buffer as as jagged array.</param>
        /// <param name="buffer">Buffer as an array.</param>
        public static void Splice(byte[][] bufs, ref byte[] buffer)
        {
            // A null outer array or null first buffer throws without a parameter name.
            if (bufs == null || bufs[0] == null)
            {
                throw new ArgumentNullException();
            }
            int size = bufs[0].Length;
            // Every inner buffer must match the first one's length. A null inner buffer past index
            // 0 fails when its Length is read.
            for (int i = 1; i < bufs.Length; ++i)
            {
                if (bufs[i].Length != size)
                {
                    throw new ArgumentException("Splice requires same size input arrays.");
                }
            }
            // An existing buffer is reused only when its length is exactly size times the buffer
            // count; otherwise the ref receives a new array.
            if (buffer == null || buffer.Length != size * bufs.Length)
            {
                buffer = new byte[size * bufs.Length];
            }
            unsafe
            {
                fixed (byte* outPtr = buffer)
                {
                    byte* dPtrOut = outPtr;
                    // The limit is fixed for the whole output, while the start is reset for each
                    // input buffer.
                    byte* dPtrOutLim = dPtrOut + buffer.Length;
                    for (int i = 0; i < bufs.Length; ++i)
                    {
                        fixed (byte* bPtr = bufs[i])
                        {
                            byte* lsbPtr = bPtr;
                            // Buffer i supplies every n-th output byte starting at i. Example with
                            // 3 buffers of length 2: A0 B0 C0 A1 B1 C1.
                            for (dPtrOut = outPtr + i; dPtrOut < dPtrOutLim; dPtrOut += bufs.Length)
                            {
                                *dPtrOut = *lsbPtr;
                                ++lsbPtr;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Interleaves the input array of "buffers" short to short.
        /// </summary>
        /// <param name="bufs">Buffer as as jagged array.</param>
        public static byte[] Splice16(byte[][] bufs)
        {
            byte[] buffer = null;
            Splice16(bufs, ref buffer);
            return buffer;
        }

        /// <summary>
        /// Interleaves the input array of "buffers" 16-bit to 16-bit.
        /// </summary>
        /// <param name="bufs">Buffer as as jagged array.</param>
        /// <param name="buffer">Buffer as an array.</param>
        public static void Splice16(byte[][] bufs, ref byte[] buffer)
        {
            // A null or empty outer array fails here or at bufs[0], before any length check.
            if (bufs == null || bufs[0] == null)
            {
                throw new ArgumentNullException();
            }
            // A null or empty outer array fails here or at bufs[0], before any length check.
            int size = bufs[0].Length;
            for (int i = 1; i < bufs.Length; ++i)
            {
                if (bufs[i].Length != size)
                {
                    throw new ArgumentException("Splice requires same size input arrays.");
                }
            }
            // Lengths must be even, because this operated on "ushort" elements.
            if ((size & 0x1) != 0)
            {
                throw new ArgumentException("Input buffers are not 16-bit.");
            }
            if (buffer == null || buffer.Length != size * bufs.Length)
            {
                buffer = new byte[size * bufs.Length];
            }
            // After the two writes, dPtrOut has already moved one byte, so the step is 2*n - 1 and
            // the total stride is 2*n bytes per 16-bit element. Example with 3 buffers: the step
            // is 5 and the stride is 6, giving A0 A1 B0 B1 C0 C1 A2 A3 and so on.
            size = ((bufs.Length << 1) - 1);    // Upstrides the stride to step along 16-bits for each range.
            unsafe
            {
                fixed (byte* outPtr = buffer)
                {
                    byte* dPtrOut = outPtr;
                    byte* dPtrOutLim = dPtrOut + buffer.Length;
                    for (int i = 0; i < bufs.Length; ++i)
                    {
                        fixed (byte* bPtr = bufs[i])
                        {
                            byte* lsbPtr = bPtr;
                            // Buffer i owns the 16-bit slot starting at byte 2*i of each group of
                            // 2*n bytes.
                            for (dPtrOut = outPtr + (i << 1); dPtrOut < dPtrOutLim; dPtrOut += size)
                            {
                                *dPtrOut++ = *lsbPtr++;
                                *dPtrOut = *lsbPtr++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Convert a hexadecimal string to an equivalent array of bytes.
        /// </summary>
        /// <param name="hexstring">e.g. "0xff23" or "ff23" both equivalent to new byte[] {255, 35}</param>
        /// <returns>new byte[] {255, 35}</returns>
        public static byte[] ParseHex(string hexstring)
        {
            // Null and empty strings are both rejected with the same exception type.
            if (String.IsNullOrEmpty(hexstring))
            {
                throw new ArgumentException();
            }
            // A leading lowercase "0x" counts as one byte of length and is skipped. Example:
            // "0xff23" has length 6, giving 6/2 - 1 = 2 bytes.
            byte[] B = new byte[hexstring.Length / 2 - (hexstring.StartsWith("0x") ? 1 : 0)];
            int j = 0;
            // Digits are taken two at a time. With an odd number of digits, the last Substring
            // call runs past the end and throws.
            for (int i = (hexstring.StartsWith("0x") ? 2 : 0); i < hexstring.Length; i += 2)
            {
                // AllowHexSpecifier takes bare hex digits in either case; the "0x" prefix has
                // already been stepped over.
                B[j++] = byte.Parse(hexstring.Substring(i, 2),
                    System.Globalization.NumberStyles.AllowHexSpecifier);
            }
            return B;
        }

        /// <summary>
        /// Assumes most-significant bit order, returns index 0...30.
        /// </summary>
        /// <param name="x">Any integer value.</param>
        /// <returns>The index of the most significant bit.  Only sorts postive bits.</returns>
        public static int HighestBit(int x)
        {
            // Zero and one both return 0, so the result alone cannot tell them apart.
            if (x == 0)
            {
                return 0;
            }
            int i = 0;
            int msb = 0;
            // The loop stops at bit 30, so the sign bit is never reported. A negative value
            // returns its highest set bit below 31.
            for (; i <= 30; i++)
            {
                if ((x & (1 << i)) != 0)
                {
                    msb = i;
                }
            }
            return msb;
        }

        /// <summary>
        /// Counts how many bits high an input integer has.
        /// </summary>
        /// <param name="x">Any input value.</param>
        /// <returns>The number of high bits in the integer value.</returns>
        public static int CountBits(int x)
        {
            uint ux = (uint)x;
            int i = 0;
            int count = 0;
            // All 32 bits are tested, including the sign bit, so -1 gives 32.
            for (; i < 32; i++)
            {
                // The mask is an int mixed with a uint, so both are widened to long. For i = 31,
                // the sign-extended mask still keeps bit 31 of ux and nothing above it.
                if ((ux & (1 << i)) != 0)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Rearranges the byte order.
        /// </summary>
        /// <param name="fixedSrc">Fixed position in memory.</param>
        /// <param name="fixedDst">Fixed destination of new order.</param>
        /// <param name="byteCount">Byte count to change, runs from src and dest positions.</param>
        /// <param name="w">Window size before incrementing byte position.</param>
        public static void ChangeByteOrder(IntPtr fixedSrc, IntPtr fixedDst, int byteCount, int w)
        {
            // This exit runs before the pointer checks, so a zero pointer with a short count or
            // window returns silently instead of throwing.
            if (byteCount < 2 || w < 2)
            {
                return;
            }
            // A window larger than the count cannot be reversed as a unit, so it is rejected.
            if (fixedSrc == IntPtr.Zero || fixedDst == IntPtr.Zero || w > byteCount)
            {
                throw new ArgumentException();
            }
            unsafe
            {
                // Each window of w bytes is copied in reverse order.
                byte* src = (byte*)((byte*)fixedSrc.ToPointer() + w) - 1;
                byte* dst = (byte*)fixedDst.ToPointer();
                byte* dlim = dst + byteCount;
                // The limit is checked only between windows, and each window is written whole. So
                // the bytes written run up to the next multiple of w at or beyond byteCount.
                for (; dst < dlim;)
                {
                    // The counter starts at w + 1 because the pre-decrement in the loop test runs
                    // the body exactly w times.
                    int I = w + 1;
                    while (--I != 0)
                    {
                        *dst++ = *src--;
                    }
                    // Increment to outside of previous window.
                    src = (byte*)((ushort*)src + w);
                }
            }
        }

        /// <summary>
        /// Rearranges the byte order to big-endian 64-bit number.
        /// </summary>
        /// <param name="src">Byte array.</param>
        /// <param name="srcOffsetIndex">Byte offset.</param>
        /// <param name="dst">Destination double array buffer.</param>
        /// <param name="dstOffsetIndex">Double offset position.</param>
        /// <param name="byteCount">Copies and swaps byte range.</param>
        public static void ChangeByteOrder(byte[] src, int srcOffsetIndex, double[] dst, int dstOffsetIndex, int byteCount)
        {
            if (src == null || dst == null)
            {
                throw new ArgumentNullException();
            }
            // The source range is measured in bytes from srcOffsetIndex.
            if (srcOffsetIndex < 0 || srcOffsetIndex + byteCount > src.Length)
            {
                throw new ArgumentException();
            }
            // The count must be a whole number of doubles, and those doubles must fit after
            // dstOffsetIndex, which counts in doubles rather than bytes.
            if (dstOffsetIndex < 0 || dstOffsetIndex + (byteCount / 8) > dst.Length || byteCount % 8 != 0)
            {
                throw new ArgumentException();
            }
            unsafe
            {
                fixed (byte* bptr = src)
                {
                    fixed (double* dptr = dst)
                    {
                        // Reading starts at the last byte of each 8-byte group and walks
                        // backwards, so every group lands in dst byte-reversed.
                        byte* src_ptr = (byte*)(7 + bptr + srcOffsetIndex);
                        byte* dst_ptr = (byte*)(dptr + dstOffsetIndex);
                        // dst_ptr is already a byte pointer here, so the limit is byteCount bytes
                        // past the start and not byteCount doubles.
                        byte* dst_lim = (byte*)(dst_ptr + byteCount);
                        while (dst_ptr < dst_lim)
                        {
                            *dst_ptr++ = *src_ptr--;
                            *dst_ptr++ = *src_ptr--;
                            *dst_ptr++ = *src_ptr--;
                            *dst_ptr++ = *src_ptr--;
                            *dst_ptr++ = *src_ptr--;
                            *dst_ptr++ = *src_ptr--;
                            *dst_ptr++ = *src_ptr--;
                            *dst_ptr++ = *src_ptr;
                            // After the eighth byte, src_ptr sits on the first byte of the group
                            // it just read. Adding 15 moves it to the last byte of the next 8-byte
                            // group (offset + 15 for the second double).
                            src_ptr += 15;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rearranges the byte order to big-endian 32-bit number.
        /// </summary>
        /// <param name="src">Byte array.</param>
        /// <param name="srcOffsetIndex">Byte offset.</param>
        /// <param name="dst">Destination float array buffer.</param>
        /// <param name="dstOffsetIndex">Float offset position.</param>
        /// <param name="byteCount">Copies and swaps byte range.</param>
        public static void ChangeByteOrder(byte[] src, int srcOffsetIndex, float[] dst, int dstOffsetIndex, int byteCount)
        {
            if (src == null || dst == null)
            {
                throw new ArgumentNullException();
            }
            if (srcOffsetIndex < 0 || srcOffsetIndex + byteCount > src.Length)
            {
                throw new ArgumentException();
            }
            // The count must be a whole number of floats, and dstOffsetIndex is counted in floats.
            if (dstOffsetIndex < 0 || dstOffsetIndex + byteCount / 4 > dst.Length || byteCount % 4 != 0)
            {
                throw new ArgumentException();
            }
            unsafe
            {
                fixed (byte* bptr = src)
                {
                    fixed (float* dptr = dst)
                    {
                        // Reading starts at the last byte of each 4-byte group and runs backwards,
                        // reversing each float's bytes.
                        byte* src_ptr = (byte*)(3 + bptr + srcOffsetIndex);
                        byte* dst_ptr = (byte*)(dptr + dstOffsetIndex);
                        // This is a byte pointer, so the limit is byteCount bytes past the first
                        // destination float.
                        byte* dst_lim = (byte*)(dst_ptr + byteCount);
                        while (dst_ptr < dst_lim)
                        {
                            *dst_ptr++ = *src_ptr--;
                            *dst_ptr++ = *src_ptr--;
                            *dst_ptr++ = *src_ptr--;
                            *dst_ptr++ = *src_ptr;
                            // After the fourth byte, src_ptr is on the first byte of the group
                            // just read. Adding 7 reaches the last byte of the next 4-byte group,
                            // so the second float reads from offset + 7 down to offset + 4.
                            src_ptr += 7;
                        }
                    }
                }
            }
        }
    }
}
