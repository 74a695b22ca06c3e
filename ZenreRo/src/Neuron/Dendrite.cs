/*
 * Models a dendrite as a line feature with a 3D skeleton, radii for each point, attached spines,
 * and links to a parent and to child dendrites. The constructors fill the skeleton and spines from
 * different wrapper types. The static builders create many dendrites from parallel index arrays,
 * link each one to its parent through AddBranch, and return the dendrites that end up without a
 * parent. Assigning a non-null Field computes CalibratedLength from the skeleton and the field's
 * resolution, so the skeleton must be set first. CreateDiagram and visitNodes both walk the
 * branches lists recursively.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using DravoNia.Imaging;
using GarraNor;
using DravoNia.Modeling;
using System.Runtime.Serialization.Formatters.Binary;
using DravoNia.Utility;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Soap;
using SVCell.ZenreRo.Views;

using FENDEVO;
 
namespace SVCell.ZenreRo.Neuron
{
    [Serializable, DravoNia.Modeling.ModelAttribute(Name = "Confocal Feature")]
    public class Dendrite : NeuronPiece
    {
        protected NeuronStructure parentNeuron;
        protected Soma rootSoma;
        /// <summary>
        /// Parent in the branch tree, set by the builders next to each AddBranch call. It is
        /// cleared when the fix-up pass promotes a dendrite to a root.
        /// </summary>
        protected Dendrite rootDendrite;
        /// <summary>
        /// AddBranch sets this on the child to the dendrite that added it. The builders' fix-up
        /// pass clears rootDendrite but leaves this value in place.
        /// </summary>
        protected Dendrite startingDendrite;
        /// <summary>
        /// Set from endingIndices by the builders; tree traversal never reads it.
        /// </summary>
        protected Dendrite endingDendrite;
        /// <summary>
        /// Child dendrites. Only the parameterless constructor creates this list.
        /// </summary>
        protected List<Dendrite> branches;

        /// <summary>
        /// Stays -1 until set through PieceID. The builders use it as the key into beenVisited.
        /// </summary>
        protected int pieceID = -1;
        protected List<Spine> spines = new List<Spine>();

        /// <summary>
        /// The two unscaled wrapper constructors copy volume and length from the wrapper; the
        /// scaled constructor leaves both at zero.
        /// </summary>
        protected float volume;
        protected float length;

        /// <summary>
        /// Feature associated with this field
        /// </summary>
        [ModelRelation]
        public override Field Field
        {
            get { return base.Field; }
            set
            {
                // CalibratedLength is recomputed whenever a non-null field is assigned, because
                // the calculation needs the field's base resolution. Assigning null keeps the last
                // value.
                base.Field = value;
                if (Field != null)
                {
                    calculateSpineLength();
                }
            }
        }

        public double Length
        {
            get { return length; }
        }
        public float Volume
        {
            get { return volume; }
        }

        #region Neuron fields

        /// <summary>
        /// Only calculateSpineLength writes this, so it stays 0 until a non-null Field is assigned.
        /// </summary>
        public double CalibratedLength { get; private set; }

        #endregion



        public override bool IsLineFeature
        {
            get { return true; }
        }

        public bool IsRoot
        {
            // A dendrite is the root when it has no parent dendrite or references itself as its root.
            get { return rootDendrite == null || rootDendrite == this; }
        }
        public override ConfocalType ConfocalType
        {
            get { return ConfocalType.DENDRITE; }
        }


        /// <summary>
        /// Null spines are ignored; duplicates are not checked.
        /// </summary>
        public void AddSpine(Spine spine)
        {
            if (spine != null)
            {
                spines.Add(spine);
            }
        }

       

        public override Dictionary<string, double> Measurements
        {
            get
            {
                // A new dictionary is built on each read. It pairs the calibrated length and the
                // raw volume under the ScaleConverter names.
                return new Dictionary<string, double>()
                    {
                        {ScaleConverter.SpineLengthName, CalibratedLength},
                        {ScaleConverter.SpineVolumeName, volume}
                    };
            }
        }

        public Spine[] Spines
        {
            get
            {
                // Returns a snapshot array; changing it does not change the internal spine list.
                return spines.ToArray();
            }
        }
        public Dendrite()
            : base()
        {
            branches = new List<Dendrite>();
        }

        /// <summary>
        /// Multiplies every trace coordinate, Z included, by scale, and gives every skeleton point
        /// a fixed radius of 3. For a trace point (10, 20, 4) and scale 0.5 the skeleton point is
        /// (5, 10, 2). Each spine wrapper becomes a Spine with the same scale, and no spine is
        /// filtered out here.
        /// </summary>
        public Dendrite(NeuronDendriteWrapper mergedDendriteWrapper, float scale)
            : base()
        {
            SVPoint3D4AlgNeuron[] trace = mergedDendriteWrapper.Trace;

            skeleton = new Point3F[trace.Length];
            skeletonRadii = new float[trace.Length];
            for (int j = 0; j < trace.Length; j++)
            {
                skeleton[j] = new Point3F((float)(trace[j].X * scale), (float)(trace[j].Y * scale), (float)(trace[j].Z * scale));
                skeletonRadii[j] = 3;
            }

            IEnumerable<NeuronSpineWrapper> spines = mergedDendriteWrapper.Spines.Select(wrapper => wrapper);
            foreach (Spine spine in spines.Select(wrapper => new Spine(wrapper, this, scale)))
            {
                this.spines.Add(spine);
            }
        }

        public Dendrite(DendriteWrapper4AlgNeuron sourceDendrite)
            : base()
        {
            // Copies the trace unscaled and the radii index by index, so TraceRadii must be at
            // least as long as Trace. A spine is kept when its SpineLengthOnDendrite is -1 or
            // more.
            SVPoint3D4AlgNeuron[] trace = sourceDendrite.Trace;
            float[] traceRadii = sourceDendrite.TraceRadii;
            volume = (float)sourceDendrite.Volume;
            length = (float)sourceDendrite.Length;

            skeleton = new Point3F[trace.Length];
            // Sized from the radii array, so if it is longer than the trace the extra entries stay
            // 0.
            skeletonRadii = new float[traceRadii.Length];
            for (int j = 0; j < trace.Length; j++)
            {
                skeleton[j] = new Point3F(trace[j].X, trace[j].Y, trace[j].Z);
                skeletonRadii[j] = traceRadii[j];
            }

            IEnumerable<SpineWrapper4AlgNeuron> spines = sourceDendrite.Spines.Select(wrapper => wrapper);
            foreach (Spine spine in spines.Select(wrapper => new Spine(wrapper, this)).Where(ss => ss.SpineLengthOnDendrite >= -1))
            {
                this.spines.Add(spine);
            }
        }

        public Dendrite(FENDEVO.DendriteWrapper sourceDendrite)
            : base()
        {
            // Does the same copy as the DendriteWrapper4AlgNeuron constructor, but here a spine
            // needs a SpineLengthOnDendrite of 0 or more.
            SVPoint3D[] trace = sourceDendrite.Trace;
            float[] traceRadii = sourceDendrite.TraceRadii;
            volume = (float)sourceDendrite.Volume;
            length = (float)sourceDendrite.Length;

            skeleton = new Point3F[trace.Length];
            skeletonRadii = new float[traceRadii.Length];
            for (int j = 0; j < trace.Length; j++)
            {
                skeleton[j] = new Point3F(trace[j].X, trace[j].Y, trace[j].Z);
                skeletonRadii[j] = traceRadii[j];
            }

            SpineWrapper[] spines = sourceDendrite.Spines;
            //filter the spines with boundary issues
            foreach (SpineWrapper wrapper in spines.Select(wrapper => new { wrapper, s = new Spine(wrapper, this) }).Where(e => e.s.SpineLengthOnDendrite >= 0).Select(e=>e.wrapper))
            {
                // Each wrapper that passed the test builds a second Spine; the one built for the
                // test is discarded.
                this.spines.Add(new Spine(wrapper, this));
            }
        }

        /// <summary>
        /// Adds calculateLengthHelper's result for each pair of neighbouring skeleton points, using
        /// the field's X, Y and Z resolutions. A skeleton of 5 points gives 4 segments; one with
        /// fewer than 2 points gives 0.
        /// </summary>
        private void calculateSpineLength()
        {
            CalibratedLength = 0;

            for (int i = 0; i < skeleton.Length - 1; i++)
            {
                Point3F p0 = skeleton[i];
                Point3F p1 = skeleton[i + 1];

                CalibratedLength += calculateLengthHelper(Field.BaseRes.XRes, Field.BaseRes.YRes, Field.BaseRes.ZRes, p0, p1);
            }
        }

        /// <summary>
        /// Appends the child and records this dendrite as its startingDendrite. It does not set the
        /// child's rootDendrite, which the builders assign right after the call, and it does not
        /// check for duplicates.
        /// </summary>
        public void AddBranch(Dendrite subBranch) 
        {
            branches.Add(subBranch);
            subBranch.startingDendrite = this;
        }
        /// <summary>
        /// Smooths a 2D polyline by repeated relaxation while both end points stay fixed. Each pass
        /// moves every interior point halfway toward its original position, then sets it to the
        /// midpoint of the original previous point and the current next point. Passes repeat until
        /// the total movement in one pass is at most 0.001 times the point count; for 500 points
        /// that threshold is 0.5.
        /// </summary>
        private PointF[] SmoothOutline(PointF[] trace)
        {
            int length = trace.Length;
            double smoothingFactor = 0.001f * length;

            PointF[] temporaryTrace = new PointF[trace.Length];
            for (int i = 0; i < length; ++i)
            {
                temporaryTrace[i] = trace[i];
            }

            // Starting at twice the threshold forces at least one pass whenever the threshold is
            // positive. An empty trace gives a threshold of 0, so no pass runs.
            double currentError = smoothingFactor * 2;
            int iterations = 0;
            while (currentError > smoothingFactor)
            {
                currentError = 0;
                for (int i = 1; i < length - 1; ++i)
                {
                    PointF oldPoint = new PointF(temporaryTrace[i].X, temporaryTrace[i].Y);
                    PointF distance = new PointF(trace[i].X - temporaryTrace[i].X, trace[i].Y - temporaryTrace[i].Y);
                    distance.X *= 0.5f;
                    distance.Y *= 0.5f;
                    temporaryTrace[i] = new PointF(temporaryTrace[i].X + distance.X, temporaryTrace[i].Y + distance.Y);
                    // Adding half of (previous + next − 2 × current) lands exactly on the midpoint
                    // of trace[i-1] and temporaryTrace[i+1].
                    distance = new PointF((trace[i - 1].X + temporaryTrace[i + 1].X) - (temporaryTrace[i].X * 2), (trace[i - 1].Y + temporaryTrace[i + 1].Y) - (temporaryTrace[i].Y * 2));
                    distance.X *= 0.5f;
                    distance.Y *= 0.5f;
                    temporaryTrace[i] = new PointF(temporaryTrace[i].X + distance.X, temporaryTrace[i].Y + distance.Y);
                    currentError += Math.Sqrt(Math.Pow(oldPoint.X - temporaryTrace[i].X, 2) + Math.Pow(oldPoint.Y - temporaryTrace[i].Y, 2));
                }
                iterations++;
            }

            return temporaryTrace;
        }

        /// <summary>
        /// Built from the skeleton on every call, with Z dropped, and then smoothed; the outline
        /// field set by the builders is not read here.
        /// </summary>
        public override PointF[] GetOutline()
        {
            PointF[] outline = new PointF[skeleton.Length];
            
            for (int i = 0; i < outline.Length; i++)
            {
                outline[i] = new PointF(skeleton[i].X, skeleton[i].Y);
            }
            return SmoothOutline(outline);

        }

        public override string ToString()
        {
            return "Dendrite";
        }

        /// <summary>
        /// Creates one dendrite per entry and links them into a forest. startingIndices[i] is the
        /// index of dendrite i's parent, or -1 for a root, and endingIndices[i] names its
        /// endingDendrite in the same way. After linking, every dendrite reachable from a root is
        /// marked, and any dendrite still unmarked is cut from its parent and added as a new root.
        /// </summary>
        public static List<Dendrite> BuildNeuronFromBranchAnalysis(NeuronStructure parentNeuron, Soma parentSoma, int[] startingIndices, float[] xStartpoints, float[] yStartpoints,
           int[] endingIndices, float[] xEndpoints, float[] yEndpoints, SVPolygon[] outlines)
        {

            List<Dendrite> roots = new List<Dendrite>();
            Dendrite[] dendrites = new Dendrite[startingIndices.Length];
            // Keyed by PieceID. SortedList.Add throws on a duplicate key, so every registered
            // dendrite needs a distinct PieceID here.
            SortedList<int, bool> beenVisited = new SortedList<int, bool>(dendrites.Length);

            for (int i = 0; i < dendrites.Length; i++)
            {
                Dendrite d = new Dendrite();
                d.rootSoma = parentSoma;
                parentNeuron.Register(d);

                d.outline = outlines[i].Points;
                // Bounds come from the polygon's X0, Y0, X1 and Y1 values. The location sits at Z
                // and T of 0, with a depth and time extent of 1.
                Rectangle dendriteBound = new Rectangle(outlines[i].X0, outlines[i].Y0, outlines[i].X1 - outlines[i].X0, outlines[i].Y1 - outlines[i].Y0);
                d.location = new FourCoord(dendriteBound.X, dendriteBound.Y, 0, 0);
                d.extent = new FourSpace(dendriteBound.Width, dendriteBound.Height, 1, 1);
                dendrites[i] = d;
                beenVisited.Add(d.PieceID, false);
            }
            // Starts at 1. dendrites[0] is built and can act as a parent, but it is never linked
            // upward or added to roots, so its children are reached only through the pass below.
            for (int i = 1; i < dendrites.Length; i++)
            {
                Dendrite dendrite = dendrites[i];
                int precedingBranch = startingIndices[i];   // the dendrite prior to this dendrite
                if (precedingBranch > -1)
                {
                    dendrites[precedingBranch].AddBranch(dendrite);
                    dendrites[i].rootDendrite = dendrites[precedingBranch];
                    dendrites[i].rootDendrite = dendrites[precedingBranch];
                }
                else
                {
                    roots.Add(dendrites[i]);  // add all of the dendrites in startingIndices that are -1
                }
                precedingBranch = endingIndices[i];         // add the ending point 
                if (precedingBranch > -1)
                {
                    dendrite.endingDendrite = dendrites[precedingBranch];
                }
            }
            foreach (Dendrite root in roots)
            {
                visitNodes(root, beenVisited);
            }
            // An unmarked dendrite always has a parent at this point, since every parentless one
            // was added to roots and marked. With startingIndices {-1, -1, 1, 0}, dendrite 1 is a
            // root and marks 2, while 3 hangs under 0 and stays unmarked, so it is removed from
            // 0's branches and becomes a root. A cycle such as startingIndices[2] = 3 and
            // startingIndices[3] = 2 is broken the same way: detaching 2 lets visitNodes reach 3
            // without looping.
            for (int i = 1; i < dendrites.Length; i++)
            {
                if (!beenVisited[dendrites[i].PieceID])
                {
                    Dendrite root = dendrites[i];
                    root.rootDendrite.branches.Remove(root);
                    root.rootDendrite = null;
                    roots.Add(root);
                    visitNodes(root, beenVisited);
                }
            }
            return roots;
        }

        public static List<Dendrite> BuildSpinesFromBranchAnalysis(NeuronStructure parentNeuron, SpineWrapper[] spines)
        {



            return null;
        }


        /// <summary>
        /// Links the dendrites the same way as the overload above, but each dendrite also takes its
        /// skeleton from traces[i]. Index 0 is not created here, so dendrites[0] stays null.
        /// </summary>
        public static List<Dendrite> BuildNeuronFromBranchAnalysis(NeuronStructure parentNeuron, Soma parentSoma, int[] startingIndices, float[] xStartpoints, float[] yStartpoints,
            int[] endingIndices, float[] xEndpoints, float[] yEndpoints, SVPolygon[] outlines, Point3F[][] traces, int[][] radii)
        {

            List<Dendrite> roots = new List<Dendrite>();
            Dendrite[] dendrites = new Dendrite[startingIndices.Length];
            SortedList<int, bool> beenVisited = new SortedList<int, bool>(dendrites.Length);

            for (int i = 1; i < dendrites.Length; i++)
            {
                Dendrite d = new Dendrite();
                d.rootSoma = parentSoma;
                parentNeuron.Register(d);

                d.outline = outlines[i].Points;
                d.skeleton = traces[i];
                Rectangle dendriteBound = new Rectangle(outlines[i].X0, outlines[i].Y0, outlines[i].X1 - outlines[i].X0, outlines[i].Y1 - outlines[i].Y0);
                d.location = new FourCoord(dendriteBound.X, dendriteBound.Y, 0, 0);
                d.extent = new FourSpace(dendriteBound.Width, dendriteBound.Height, 1, 1);
                dendrites[i] = d;
                beenVisited.Add(d.PieceID, false);
            }
            for (int i = 1; i < dendrites.Length; i++)
            {
                Dendrite dendrite = dendrites[i];
                int precedingBranch = startingIndices[i];   // the dendrite prior to this dendrite
                if (precedingBranch > -1)
                {
                    dendrites[precedingBranch].AddBranch(dendrite);
                    dendrites[i].rootDendrite = dendrites[precedingBranch];
                    dendrites[i].rootDendrite = dendrites[precedingBranch];
                }
                else
                {
                    roots.Add(dendrites[i]);  // add all of the dendrites in startingIndices that are -1
                }
                precedingBranch = endingIndices[i];         // add the ending point 
                if (precedingBranch > -1)
                {
                    dendrite.endingDendrite = dendrites[precedingBranch];
                }
            }
            foreach (Dendrite root in roots)
            {
                visitNodes(root, beenVisited);
            }
            for (int i = 1; i < dendrites.Length; i++)
            {
                if (!beenVisited[dendrites[i].PieceID])
                {
                    Dendrite root = dendrites[i];
                    root.rootDendrite.branches.Remove(root);
                    root.rootDendrite = null;
                    roots.Add(root);
                    visitNodes(root, beenVisited);
                }
            }
            return roots;
        }
        /// <summary>
        /// Marks root and then, depth first, everything under it through branches; the recursion is
        /// as deep as the subtree. Setting a value through the indexer adds the key if it is
        /// missing.
        /// </summary>
        private static void visitNodes(Dendrite root, SortedList<int, bool> beenVisited)
        {
            beenVisited[root.PieceID] = true;
            foreach (Dendrite d in root.branches)
            {
                visitNodes(d, beenVisited);
            }
        }
        public override int PieceID
        {
            get
            {
                return this.pieceID;
            }
            set
            {
                this.pieceID = value;
            }
        }
        public override int[] LinkedIDs
        {
            get
            {
                throw new NotImplementedException();
            }
        }
        public override NeuronStructure Neuron
        {
            get
            {
                return parentNeuron;
            }
            set
            {
                parentNeuron = value;
            }
        }
        

        /// <summary>
        /// Builds the diagram recursively. The node's title is PieceID minus one, so PieceID 5
        /// shows as "4". All branch nodes are added as children first, then all spine nodes.
        /// </summary>
        public override TreeDiagramNode CreateDiagram()
        {
            TreeDiagramNode tdn = new TreeDiagramNode();
            tdn.FillColor = DENDRITE_NODE_COLOR;
            tdn.Title = (PieceID - 1).ToString();
                
            tdn.Data = this;
            foreach (Dendrite d in branches)
            {
                tdn.AddChild(d.CreateDiagram());
            }

            foreach (Spine s in spines)
            {
                tdn.AddChild(s.CreateDiagram());
            }


            return tdn;
        }


        public static readonly Brush DENDRITE_NODE_COLOR = Brushes.PowderBlue;

        public static readonly int SPINE_LENGTH_THRESHOLD = 15;
    }
}
