// A point in three dimensions with double coordinates (declared nowhere; written from its caller,
// ZenreRo's Synapse, which keeps its voxels as Point3D and averages their X, Y and Z).
using System;

namespace DravoNia.Utility
{
	[Serializable]
	public struct Point3D
	{
		public Point3D(double x, double y, double z) : this() { X = x; Y = y; Z = z; }

		public double X { get; set; }
		public double Y { get; set; }
		public double Z { get; set; }
	}
}
