/*
 * Base class for the parts of a neuron model. Each piece has an ID, linked IDs, an owning
 * NeuronStructure and its own tree-diagram node, and shares outline copying and a scaled distance
 * helper.
 */
using System;
using System.Drawing;

using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Utility;

using GarraNor;

using ValbeVio.MainGUI;
using SVCell.ZenreRo.Views;


namespace SVCell.ZenreRo.Neuron
{
    [Serializable]
    [ModelAttribute(Name = "Neuron Piece")]
    public abstract class NeuronPiece : ConfocalFeature
    {
		#region Abstract properties

		public abstract int PieceID {
			get; set;
		}

		public abstract int[] LinkedIDs {
			get;
		}

		public abstract NeuronStructure Neuron {
			get;
            set;
		}

		#endregion

		#region Abstract methods

		public abstract TreeDiagramNode CreateDiagram ();

		#endregion

		public NeuronPiece ()
		{
		}
		
		/// <summary>
		/// With no outline this returns the single point (-1, -1). Otherwise it returns a copy of
		/// the array, so callers cannot change the stored outline.
		/// </summary>
		public override System.Drawing.PointF[] GetOutline ()
		{
			if (outline == null)
				return new PointF[1] { new PointF(-1, -1) };
			else
				return outline.Clone() as PointF[];
		}

		/// <summary>
		/// Scales each axis by its resolution, then takes the Euclidean distance. For example, a
		/// step of (3, 4, 2) at resolutions (1, 1, 0.5) gives sqrt(9 + 16 + 1) ≈ 5.10.
		/// </summary>
		protected double calculateLengthHelper (double xRes, double yRes, double zRes, Point3F p1, Point3F p2)
		{
			double xSquared = Math.Pow((p1.X - p2.X) * xRes, 2);
			double ySquared = Math.Pow((p1.Y - p2.Y) * yRes, 2);
			double zSquared = Math.Pow((p1.Z - p2.Z) * zRes, 2);
			return Math.Sqrt(xSquared + ySquared + zSquared);
		}

    }
}
