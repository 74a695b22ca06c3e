/*
 * A soma node in the neuron tree. It registers itself with its NeuronStructure when constructed,
 * collects child dendrites, and builds a purple diagram node whose children are the dendrites'
 * diagrams. Listing it among the structure's somas is a separate AddSoma call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Utility;

using GarraNor;
using SVCell.ZenreRo.Views;


namespace SVCell.ZenreRo.Neuron 
{
	[Serializable]
	[ModelAttribute(Name = "Soma")]
	public class Soma : NeuronPiece
	{
		#region SoamVariables

		private List<Dendrite> childDendrites;
		private NeuronStructure neuron;
		public static readonly Brush SOMA_NODE_COLOR = Brushes.MediumPurple;

		#endregion

		/// <summary>
		/// Placeholder only; Register overwrites it during construction.
		/// </summary>
		private int pieceID = -1;		

		#region Construction

		public Soma (NeuronStructure neuron)
		{
			// Register runs first. It sets PieceID to the structure's next ID and stores the
			// structure through the Neuron setter, so both are set before the dendrite list
			// exists.
			neuron.Register(this);
			childDendrites = new List<Dendrite>();
			Rectangle rect = new Rectangle(1, 1, 1, 1);
			this.location = new FourCoord(rect.X, rect.Y, 0, 0);
			this.extent = new FourSpace(rect.Width, rect.Height, 1, 1);
		}		
		#endregion
		
		public override ConfocalType ConfocalType {
			get { return ConfocalType.Soma; }
		}

		#region Methods

		public void AddDendrite (Dendrite childDendrite)
		{
			childDendrites.Add(childDendrite);
		}		

		#endregion

		#region NeuronParticle overrides

		public override int PieceID {
			get { return pieceID; }
			set { pieceID = value; } 
		}

		public override int[] LinkedIDs {
			get { throw new NotImplementedException(); }
		}

		public override NeuronStructure Neuron {
			get { return neuron; }
			set { neuron = value;}
		}



		/// <summary>
		/// Children appear in AddDendrite order, and each dendrite builds its own subtree through
		/// CreateDiagram.
		/// </summary>
		public override TreeDiagramNode CreateDiagram ()
		{			
			TreeDiagramNode node = new TreeDiagramNode();				
			
			node.FillColor = SOMA_NODE_COLOR;
			node.Title = PieceID.ToString();
			node.Data = this;
			
			foreach (Dendrite dendrite in childDendrites)
				node.AddChild( dendrite.CreateDiagram() );
			
			return node;
		}
		#endregion
	}
}
