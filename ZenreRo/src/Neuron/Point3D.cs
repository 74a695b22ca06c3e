// A point in three dimensions with double coordinates (declared nowhere; written from its only caller,
// Synapse, which keeps its voxels as Point3D and averages their X, Y and Z). Kept in the module's own
// namespace: a DravoNia.Utility one would clash with WPF's Point3D where both are imported.
using System;

namespace SVCell.ZenreRo.Neuron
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
