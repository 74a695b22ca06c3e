/*
 * Root of a neuron model that hands out piece IDs and moves its pieces into a field. A piece joins
 * through Register, which gives it the next ID counting from 0 and points it back at this
 * structure. Soma's constructor calls Register, but a soma appears in the diagram only after
 * AddSoma. AddToFov tags, labels and attaches every registered piece to a field, records its ID
 * and measurements as data series, then imports the whole list. CreateDiagram starts the tree at
 * this node and descends through the somas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;

using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Utility;
using ValbeVio.MainGUI;

using SVCell.ZenreRo.Views;


namespace SVCell.ZenreRo.Neuron {
	[Serializable]
	[ModelAttribute(Name="Neuron")]
	public class NeuronStructure : NeuronPiece {

		#region Variables        

		/// <summary>
		/// Only somas passed to AddSoma, kept in that order. These become the diagram children; the
		/// list is separate from pieces.
		/// </summary>
		private List<Soma> somas;		
		private Dendrite root;
		/// <summary>
		/// Registered pieces in registration order. The constructor does not add the structure
		/// itself, so AddToFov exports only what Register received.
		/// </summary>
		private List<NeuronPiece> pieces;
        public static readonly Brush NEURON_NODE_COLOR = Brushes.Pink;

		#endregion
		
		#region members

		/// <summary>
		/// The count of pieces in this structure
		/// </summary>
		public int PieceCount {
			get {
				return pieces.Count;
			}
		}

		public override ConfocalType ConfocalType {
			get {
				return ConfocalType.Neuron;
			}
		}

		/// <summary>
		/// Next ID that Register assigns; it goes up by one per registration.
		/// </summary>
		private int nextID;
		#endregion

		/// <summary>
		/// Remains -1 unless something sets it, because the structure never registers itself.
		/// </summary>
		private int pieceID = -1;

		public NeuronStructure () {
			nextID = 0;			
			pieces = new List<NeuronPiece>();
			somas = new List<Soma>();
			// Placeholder footprint: location (1, 1, 0, 0) with a 1 x 1 x 1 x 1 extent.
			Rectangle rect = new Rectangle(1, 1, 1, 1);
			this.location = new FourCoord(rect.X, rect.Y, 0, 0);
			this.extent = new FourSpace(rect.Width, rect.Height, 1, 1);
		}
		
		public void AddSoma (Soma somaHead) {
			somas.Add(somaHead);			
		}

		/// <summary>
		/// Registers a piece to the neuron.
		/// </summary>
		/// <param name="particle">
		/// A <see cref="NeuronPiece"/>
		/// </param>
		public void Register (NeuronPiece particle) {			
			// The post-increment gives the first piece 0, the second 1, and so on.
			particle.PieceID = nextID++;
			pieces.Add(particle);
			particle.Neuron = this;
		}

		/// <remarks> Contains side effects </remarks>
		public void AddToFov (Field objectHolder, DravoNia.Imaging.Image mask) {
			IJobController controller = new DummyJobController();
			using (IJob jobment = controller.StartNestedJob(0.8, "Adding items")) {

				for (int i = 0; i < pieces.Count; i++) {
					NeuronPiece neuronPiece = pieces[i];
					// The sample ID is acquired first because both series below are keyed by it.
					int piece_id = DataManager.Instance.AcquireSampleID(neuronPiece);
					neuronPiece.Tags["PrimaryObject"] = true;
					neuronPiece.Tags["Mask"] = mask;
					neuronPiece.Tags["MaskID"] = mask.ID;
					// The label is the list index. Since Register assigns IDs in list order, it
					// matches PieceID unless PieceID was set somewhere else.
					neuronPiece.Label = i;
                    neuronPiece.Name = "Dendrite " + i;
					neuronPiece.Field = objectHolder;
					objectHolder.AddFeature(neuronPiece);

					// add series information
					DataManager.Instance.AddSeries("Piece ID", piece_id, 0, neuronPiece.PieceID, false);
					foreach (var neuronPieceMeasurement in neuronPiece.Measurements) {
						DataManager.Instance.AddSeries(neuronPieceMeasurement.Key, piece_id, 0, neuronPieceMeasurement.Value, false)
							.Degree = DegreeCombo.Area;
					}

					// Progress advances once per piece. AbortThrow is called only after that
					// piece's tags, feature and series are all recorded.
					jobment.Advance();
					jobment.AbortThrow();
				}

				// All pieces are imported at once, and only after every piece has been attached to
				// the field.
				ObjectManager.Instance.ImportAll(pieces.ToArray());
			}

			ImagingUtility.SetChannelMaskTagObject(objectHolder, 0, -1, "SelectedCombinedChannel", true, false);
		}

		public override string ToString () {
			StringBuilder builder = new StringBuilder();
			foreach (NeuronPiece piece in pieces) {
				// Null entries and the structure itself are skipped, so each printed line comes
				// from a piece's own ToString.
				if (piece == null || piece == this) continue;
				builder.Append(piece.ToString());
				builder.Append('\n');
			}
			return builder.ToString();
		}

		#region NeuronParticle overrides

		public override int PieceID {
			get { return pieceID; }
			set { pieceID = value; }
		}

		public override int[] LinkedIDs {
			get { throw new NotImplementedException(); }
		}

		/// <summary>
		/// Always returns this structure. Assigned values are ignored.
		/// </summary>
		public override NeuronStructure Neuron {
			get { return this; }
			set { }
		}

		/// <summary>
		/// Builds a pink root node titled with PieceID (-1 unless set). It gets one child per soma,
		/// in AddSoma order, and each soma builds its own subtree.
		/// </summary>
		public override TreeDiagramNode CreateDiagram () {
			TreeDiagramNode node = new TreeDiagramNode();
			
			node.FillColor = NEURON_NODE_COLOR;
			node.Title = PieceID.ToString();
			node.Data = this;

			if(somas.Count < 0)
				throw new NotImplementedException("Need to add recourse if there is no soma");
			
			foreach(Soma soma in somas)
				node.AddChild( soma.CreateDiagram() );
			
			return node;

			
		}
		#endregion
		
	}
}
