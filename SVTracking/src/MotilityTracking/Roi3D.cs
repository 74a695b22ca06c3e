/*
 * Holds an inclusive 3D box in short coordinates that grows point by point. Empty sets minimums to
 * short.MaxValue and maximums to short.MinValue, so the first ExtendBounds sets every bound to
 * that point and IsEmpty stays true until then.
 */
using System;
using System.Linq;

namespace ValbeVio.SVTracking.MotilityTracking
{
    public struct Roi3D
    {
        public short MinX { get; set; }
        public short MaxX { get; set; }
        public short MinY { get; set; }
        public short MaxY { get; set; }
        public short MinZ { get; set; }
        public short MaxZ { get; set; }


        /// <summary>
        /// On an empty box these sizes are not meaningful; Empty gives a Width of -65534.
        /// </summary>
        public int Width { get { return MaxX - MinX + 1; } }
        public int Height { get { return MaxY - MinY + 1; } }
        public int Depth { get { return MaxZ - MinZ + 1; } }

        public bool IsEmpty { get { return MaxX < MinX || MaxY < MinY || MaxZ < MinZ; } }

        public static Roi3D Empty
        {
            get { return new Roi3D() { MinX = short.MaxValue, MinY = short.MaxValue, MinZ = short.MaxValue, MaxX = short.MinValue, MaxY = short.MinValue, MaxZ = short.MinValue }; }
        }

        public Roi3D(short minX, short maxX, short minY, short maxY, short minZ, short maxZ)
            : this()
        {
            MinX = minX; MaxX = maxX;
            MinY = minY; MaxY = maxY;
            MinZ = minZ; MaxZ = maxZ;
        }

        public void ExtendBounds(short x, short y, short z)
        {
            MinX = Math.Min(x, MinX); MaxX = Math.Max(x, MaxX);
            MinY = Math.Min(y, MinY); MaxY = Math.Max(y, MaxY);
            MinZ = Math.Min(z, MinZ); MaxZ = Math.Max(z, MaxZ);
        }

        /// <summary>
        /// Any two empty boxes are equal whatever their stored bounds; otherwise all six bounds
        /// must match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Roi3D)
            {
                Roi3D other = (Roi3D)obj;
                return (IsEmpty && other.IsEmpty) || (other.MinX == MinX && other.MinY == MinY && other.MinZ == MinZ && other.MaxX == MaxX && other.MaxY == MaxY && other.MaxZ == MaxZ);
            }
            return false;
        }
        
    }
}
