/*
 * A value key built from index, z, t, c and a scale factor, meant for hashed collections. The
 * constructor packs all five values into a hash once. GetHashCode returns that stored hash. Both
 * Equals overloads compare the hashes before the fields. The == and != operators handle null and
 * then delegate to Equals.
 */
using System;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Views.Imaging
{
    [Immutable]
    public class ImageKey : IEquatable<ImageKey>
    {
        readonly int index, z, t, c;
        readonly float scale;
        /// <summary>
        /// The hash is computed once. The fields never change after construction, so it stays
        /// valid.
        /// </summary>
        int hash;

        public ImageKey(int index, int z, int t, int c, float scale)
        {
            this.index = index;
            this.z = z;
            this.t = t;
            this.c = c;
            this.scale = scale;
            this.hash = Hash(index, z, t, c, scale);
        }

        public bool Equals(ImageKey other)
        {
            if (ReferenceEquals(other, null))
                return false;
            if (ReferenceEquals(this, other))
                return true;

            // Different hashes prove the keys differ cheaply. Equal hashes still need the field
            // check, because distinct keys can collide.
            return hash == other.hash && equals(other);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (!(obj is ImageKey))
                return false;

            var other = (ImageKey)obj;
            return hash == other.hash && equals(other);
        }

        bool equals(ImageKey other)
        {
            return index == other.index && t == other.t && z == other.z && scale == other.scale && c == other.c;
        }

        public override int GetHashCode()
        {
            return hash;
        }

        /// <summary>
        /// Bits 21–31 hold an 11-bit fold of the scale bits. The low bits of the other values sit
        /// below: index's 6 in bits 15–20, z's 5 in 10–14, t's 8 in 2–9 and c's 2 in 0–1. The
        /// higher bits of each value are folded and XORed into the top field.
        /// </summary>
        static unsafe int Hash(int index, int z, int t, int c, float scale)
        {
            unchecked
            {
                c++; // make 0 unlikely; 0 should be rare anyway
                scale *= 100f; // since it's a fraction, the bits get more interesting than they are as integers
                // Reads the float's raw IEEE 754 bit pattern as an int.
                int i = *(int*)&scale;
                i = (i << 16) | (i >> 16); // swap 16 bit halves for good measure
                int hash = 0;
                // XORs three slices of i together, folding 32 bits down to 11.
                int temp = (i & 2047) ^ ((i >> 11) & 2047) ^ ((i >> 22) & 1023); // 22 bits
                hash ^= temp << 21;
                hash ^= (index & 63) << 15;
                hash ^= (z & 31) << 10;
                hash ^= (t & 255) << 2;
                hash ^= c & 3;
                temp = index >> 6;
                temp = (temp & 2047) ^ ((temp >> 11) & 2047) ^ ((temp >> 22) & 15); // 4 bits
                hash ^= temp << 21;
                temp = z >> 5;
                temp = (temp & 2047) ^ ((temp >> 11) & 2047) ^ ((temp >> 22) & 31); // 5 bits
                hash ^= ((temp << 2) | (temp >> 9)) << 21; // shuffle two bits up for good measure
                temp = t >> 8;
                temp = (temp & 2047) ^ ((temp >> 11) & 2047) ^ ((temp >> 22) & 3); // 2 bits
                hash ^= ((temp << 4) | (temp >> 7)) << 21; // shuffle four bits up for good measure
                temp = c >> 2;
                temp = (temp & 2047) ^ ((temp >> 11) & 2047) ^ ((temp >> 22) & 255); // 8 bits
                hash ^= ((temp << 6) | (temp >> 5)) << 21; // shuffle six bits up for good measure
                return hash;
            }
        }

        public static bool operator ==(ImageKey left, ImageKey right)
        {
            // Two nulls compare equal, and a null never equals a key.
            if (ReferenceEquals(left, null))
                return ReferenceEquals(right, null);
            return left.Equals(right);
        }

        public static bool operator !=(ImageKey left, ImageKey right)
        {
            if (ReferenceEquals(left, null))
                return !ReferenceEquals(right, null);
            return !left.Equals(right);
        }
    }
}
