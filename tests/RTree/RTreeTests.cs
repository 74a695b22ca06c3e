/*
 * Tests the RTree classifier on nine samples with two features and three classes, a set that
 * splits with no training error. The tests cover building, classifying each training sample,
 * pruning and recovering a split, crisp likelihood, a binary round trip, and reweighting a sample.
 * Every test builds its own tree with Build, so pruning or reweighting in one test cannot reach
 * another.
 */
using System;
using System.IO;
using Xunit;

namespace ValbeVio.Tests.RTree
{
    using DravoNia.Mining.RTree.Objects;

    public class RTreeTests
    {
        // class 0: feature 0 low; class 1: feature 0 high, feature 1 low; class 2: both high
        static readonly double[][] Feats =
        {
            new[] { 1.0, 5.0 }, new[] { 2.0, 1.0 }, new[] { 1.5, 9.0 },
            new[] { 8.0, 1.0 }, new[] { 9.0, 2.0 }, new[] { 8.5, 1.5 },
            new[] { 8.0, 9.0 }, new[] { 9.0, 8.0 }, new[] { 8.5, 8.5 },
        };
        /// <summary>
        /// Labels[i] is the class of Feats[i], three samples per class, named A, B and C in that
        /// order.
        /// </summary>
        static readonly int[] Labels = { 0, 0, 0, 1, 1, 1, 2, 2, 2 };

        static RTree Build()
        {
            var samples = new RTreeDataSample[Feats.Length];
            for (int i = 0; i < Feats.Length; i++)
                samples[i] = new RTreeDataSample((double[])Feats[i].Clone(), Labels[i], 1.0, Guid.NewGuid());
            var data = new RTreeDataSet(samples, new[] { "f0", "f1" }, new[] { "A", "B", "C" });
            data.DataSetName = "train";
            return new RTree(data);
        }

        static int Classify(RTree tree, int sample)
        {
            // -1 is not a valid class here, so a call that left result unchanged would fail the
            // label comparison.
            int result = -1;
            // ApplyRTree classifies a sample by its index in the tree's training set. The array
            // sized MaxNumCategories is scratch space and is thrown away.
            Assert.True(tree.ApplyRTree(sample, ref result, new double[tree.MaxNumCategories]));
            return result;
        }

        [Fact]
        public void BuiltTreeClassifiesItsTrainingSamples()
        {
            RTree tree = Build();
            Assert.True(tree.TreeReady);
            for (int i = 0; i < Labels.Length; i++)
                Assert.Equal(Labels[i], Classify(tree, i));
            Assert.Equal(0.0, tree.CurrentErrorRate);
        }

        [Fact]
        public void PruningASplitMakesItALeafAndRecoverRestoresIt()
        {
            RTree tree = Build();
            int split = -1;
            // Finds the first split whose two children are both leaves. Pruning it removes exactly
            // those two leaves, which is why NumPrunedNodes is then 2.
            for (int i = 0; i < tree.NumNodesInTree && split < 0; i++)
                if (!tree[i].IsTerminalNode && tree[i].LeftChild.IsTerminalNode && tree[i].RightChild.IsTerminalNode)
                    split = i;

            Assert.True(tree.PruneRTreeNode(split, true));
            Assert.True(tree[split].IsTerminalNode);
            Assert.Equal(2, tree.NumPrunedNodes);
            // The samples the two leaves told apart now share one label, so at least one of them
            // is misclassified.
            Assert.True(tree.CurrentErrorRate > 0);

            Assert.True(tree.RecoverAllNodes());
            Assert.False(tree[split].IsTerminalNode);
            Assert.Equal(0.0, tree.CurrentErrorRate);
        }

        [Fact]
        public void CrispLikelihoodMarksThePathToTheSamplesLeaf()
        {
            RTree tree = Build();
            // Sample 4 has features (9, 2) and class 1. Its path must run from the root, at
            // probability 1, to exactly one leaf with probability 1, and that leaf must carry
            // label 1.
            Assert.True(tree.ComputeLikelihood(4));
            Assert.Equal(1.0, tree[0].Probability);
            int leaves = 0;
            for (int i = 0; i < tree.NumNodesInTree; i++)
                if (tree[i].IsTerminalNode && tree[i].Probability == 1.0)
                {
                    leaves++;
                    Assert.Equal(Labels[4], tree[i].NodeLabel);
                }
            Assert.Equal(1, leaves);
        }

        [Fact]
        public void SerializedTreeDeserializesAndClassifiesTheSame()
        {
            RTree tree = Build();
            var stream = new MemoryStream();
            Assert.True(tree.Serialize(new BinaryWriter(stream)));
            // Rewinds the stream so Deserialize reads from the first byte Serialize wrote.
            stream.Position = 0;

            var copy = new RTree();
            Assert.True(copy.Deserialize(new BinaryReader(stream)));
            Assert.Equal(tree.NumNodesInTree, copy.NumNodesInTree);
            for (int i = 0; i < Labels.Length; i++)
                Assert.Equal(Labels[i], Classify(copy, i));
        }

        [Fact]
        public void ChangingASampleWeightTwiceCountsOnlyTheNewWeight()
        {
            RTree tree = Build();
            Assert.True(tree.ChangeDataSampleWeight(4, 3.0));
            Assert.True(tree.ChangeDataSampleWeight(4, 3.0));
            Assert.Equal(3.0, tree.TrainingDataSet[4].Weight);
            // Sample 4 goes from weight 1 to weight 3, so the total is 8 x 1 + 3 = 11. Setting 3.0
            // a second time must still give 11, not 13: the new weight replaces the old one rather
            // than adding the difference again.
            Assert.Equal(11.0, tree[0].WeightSum);
            Assert.Equal(11.0, tree[0].TotalWeight);
        }

        [Fact]
        public void DeserializeRejectsAStreamWithoutTheHeader()
        {
            var stream = new MemoryStream();
            // BinaryWriter writes a length-prefixed string. Any text other than the tree's header
            // must make Deserialize return false rather than throw.
            new BinaryWriter(stream).Write("NotATree");
            stream.Position = 0;
            Assert.False(new RTree().Deserialize(new BinaryReader(stream)));
        }
    }
}
