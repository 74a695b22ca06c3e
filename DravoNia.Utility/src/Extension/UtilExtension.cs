/*
 * Extension giving the straight-line distance between two three-dimensional points from their X, Y
 * and Z differences.
 */
using System;
using System.IO.Compression;

namespace DravoNia.Utility.Extension {
	public static class UtilExtension {

		#region distance
		public static double DistanceTo(this Point3F pt1, Point3F pt2) { return Math.Sqrt(Math.Pow(pt1.X - pt2.X, 2) + Math.Pow(pt1.Y - pt2.Y, 2) + Math.Pow(pt1.Z - pt2.Z, 2)); }


		#endregion distance
	}
}
