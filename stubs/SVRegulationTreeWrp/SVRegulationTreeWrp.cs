// Stands in for the SVRegulationTreeWrp wrapper (native regulation-tree training engine).
// Plain stand-in, not the original algorithm: it grows a binary tree breadth first, splitting each
// node on the selected feature and threshold (midpoint between neighbouring values) with the best
// weighted information gain, until maxDepth, fewer than minNumSamples samples, a pure node or no
// gain. Samples with value >= threshold go to the left child, the others to the right. Node 0 is
// the root and every parent comes before its children. LoadFromFile reads the text (.ptree) form
// that RTree writes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

public class SVRegulationTreeWrp
{
    public enum rtreeDiscrFuncType_e { SIMPLE_THRESHOLDING }
    public enum rtreeEvalFuncType_e { INFORMATION_GAIN }

    private class Node
    {
        public int Label, Feature = -1, Left = -1, Right = -1, NumSamples, Depth;
        public double Threshold, TotalWeight, Mean, StdDev, WeightSum, WeightedDistSum, WeightedSquaredDistSum;
        public int[] Counts;
        public double[] Weights;
        public List<int> Samples;
    }

    private List<Node> nodes = new List<Node>();
    private int maxNumCategories, maxTreeDepth;
    private double alpha, beta;

    public int numNodesInTree { get { return nodes.Count; } }

    public void getTreeInfo(ref int theMaxNumCategories, ref int theMaxTreeDepth, ref double theAlpha, ref double theBeta)
    {
        theMaxNumCategories = maxNumCategories;
        theMaxTreeDepth = maxTreeDepth;
        theAlpha = alpha;
        theBeta = beta;
    }

    public bool buildRegulationTree(int numSamples, int numFeatures, int numCategories,
        double[,] features, int[] labels, double[] weights, bool[] selectedFeatures, bool[] selectedCategories,
        int maxDepth, int minNumSamples, double theAlpha, double theBeta,
        rtreeDiscrFuncType_e discrFunc, rtreeEvalFuncType_e evalFunc)
    {
        if (numSamples <= 0 || numFeatures <= 0 || numCategories < 2)
            return false;
        nodes = new List<Node>();
        maxNumCategories = numCategories;
        maxTreeDepth = maxDepth;
        alpha = theAlpha;
        beta = theBeta;

        Node root = new Node { Samples = new List<int>() };
        for (int s = 0; s < numSamples; s++)
            if (labels[s] >= 0 && labels[s] < numCategories && selectedCategories[labels[s]])
                root.Samples.Add(s);
        nodes.Add(root);

        for (int i = 0; i < nodes.Count; i++)
        {
            Node node = nodes[i];
            node.Counts = new int[numCategories];
            node.Weights = new double[numCategories];
            foreach (int s in node.Samples)
            {
                node.Counts[labels[s]]++;
                node.Weights[labels[s]] += weights[s];
                node.TotalWeight += weights[s];
            }
            node.NumSamples = node.Samples.Count;
            for (int c = 1; c < numCategories; c++)
                if (node.Weights[c] > node.Weights[node.Label])
                    node.Label = c;

            if (node.Depth >= maxDepth || node.NumSamples < Math.Max(2, minNumSamples) || node.Counts.Count(n => n > 0) < 2)
                continue;

            double bestGain = 1e-12, bestThreshold = 0;
            int bestFeature = -1;
            double parentEntropy = Entropy(node.Weights, node.TotalWeight);
            for (int f = 0; f < numFeatures; f++)
            {
                if (selectedFeatures != null && f < selectedFeatures.Length && !selectedFeatures[f])
                    continue;
                int[] order = node.Samples.OrderByDescending(s => features[s, f]).ToArray();
                double[] left = new double[numCategories];
                double leftWeight = 0;
                for (int k = 0; k < order.Length - 1; k++)
                {
                    int s = order[k];
                    left[labels[s]] += weights[s];
                    leftWeight += weights[s];
                    double hi = features[s, f], lo = features[order[k + 1], f];
                    if (hi == lo)
                        continue;
                    double[] right = new double[numCategories];
                    for (int c = 0; c < numCategories; c++)
                        right[c] = node.Weights[c] - left[c];
                    double rightWeight = node.TotalWeight - leftWeight;
                    double gain = parentEntropy
                        - (leftWeight * Entropy(left, leftWeight) + rightWeight * Entropy(right, rightWeight)) / node.TotalWeight;
                    if (gain > bestGain)
                    {
                        bestGain = gain;
                        bestFeature = f;
                        bestThreshold = (hi + lo) / 2;
                    }
                }
            }
            if (bestFeature < 0)
                continue;

            node.Feature = bestFeature;
            node.Threshold = bestThreshold;
            Node l = new Node { Depth = node.Depth + 1, Samples = new List<int>() };
            Node r = new Node { Depth = node.Depth + 1, Samples = new List<int>() };
            foreach (int s in node.Samples)
            {
                double d = features[s, bestFeature] - bestThreshold;
                d = d > 1E12 ? 1E12 : d < -1E12 ? -1E12 : d;
                node.WeightSum += weights[s];
                node.WeightedDistSum += weights[s] * d;
                node.WeightedSquaredDistSum += weights[s] * d * d;
                (features[s, bestFeature] >= bestThreshold ? l : r).Samples.Add(s);
            }
            if (node.WeightSum > 0)
            {
                node.Mean = node.WeightedDistSum / node.WeightSum;
                node.StdDev = Math.Sqrt(Math.Max(0, node.WeightedSquaredDistSum / node.WeightSum - node.Mean * node.Mean));
            }
            node.Left = nodes.Count;
            nodes.Add(l);
            node.Right = nodes.Count;
            nodes.Add(r);
        }
        return true;
    }

    private static double Entropy(double[] classWeights, double total)
    {
        double h = 0;
        if (total <= 0)
            return 0;
        foreach (double w in classWeights)
            if (w > 0)
                h -= w / total * Math.Log(w / total, 2);
        return h;
    }

    /// <summary>
    /// Node i as label, split feature, threshold, left child, right child (-1 for none), sample
    /// count, per-category counts and weights (as many as the arrays hold) and split statistics.
    /// </summary>
    public bool getNodeInfo(int index, ref int label, ref int feature, ref double threshold, ref int left,
        ref int right, ref int numSamples, int[] counts, double[] classWeights, ref double totalWeight,
        ref double mean, ref double stdDev, ref double weightSum, ref double weightedDistSum, ref double weightedSquaredDistSum)
    {
        if (index < 0 || index >= nodes.Count)
            return false;
        Node n = nodes[index];
        label = n.Label;
        feature = n.Feature;
        threshold = n.Threshold;
        left = n.Left;
        right = n.Right;
        numSamples = n.NumSamples;
        for (int c = 0; c < counts.Length; c++)
            counts[c] = c < n.Counts.Length ? n.Counts[c] : 0;
        for (int c = 0; c < classWeights.Length; c++)
            classWeights[c] = c < n.Weights.Length ? n.Weights[c] : 0;
        totalWeight = n.TotalWeight;
        mean = n.Mean;
        stdDev = n.StdDev;
        weightSum = n.WeightSum;
        weightedDistSum = n.WeightedDistSum;
        weightedSquaredDistSum = n.WeightedSquaredDistSum;
        return true;
    }

    /// <summary>
    /// Takes over the other tree's nodes and settings.
    /// </summary>
    public void CopyFromOtherRTree(SVRegulationTreeWrp other)
    {
        nodes = new List<Node>(other.nodes);
        maxNumCategories = other.maxNumCategories;
        maxTreeDepth = other.maxTreeDepth;
        alpha = other.alpha;
        beta = other.beta;
    }

    /// <summary>
    /// Reads the text form: a line "alpha beta", then one line per node in preorder, right child
    /// first: "depth index label numSamples counts..." for a leaf, "depth index -1 feature
    /// threshold mean stdDev" for a split.
    /// </summary>
    public void LoadFromFile(string path)
    {
        string[] lines = File.ReadAllLines(path).Where(x => x.Trim().Length > 0).ToArray();
        double[] head = Numbers(lines[0]);
        alpha = head[0];
        beta = head[1];
        int pos = 1;
        Dictionary<int, Node> read = new Dictionary<int, Node>();
        ReadNode(lines, ref pos, read);
        nodes = Enumerable.Range(0, read.Keys.Max() + 1).Select(i => read.ContainsKey(i) ? read[i] : new Node { Counts = new int[0], Weights = new double[0] }).ToList();
        maxTreeDepth = nodes.Max(n => n.Depth);
        maxNumCategories = nodes.Max(n => n.Counts.Length);
    }

    private int ReadNode(string[] lines, ref int pos, Dictionary<int, Node> read)
    {
        double[] v = Numbers(lines[pos++]);
        Node n = new Node { Depth = (int)v[0] };
        int index = (int)v[1];
        read[index] = n;
        if (v[2] >= 0)
        {
            n.Label = (int)v[2];
            n.NumSamples = (int)v[3];
            n.Counts = v.Skip(4).Select(x => (int)x).ToArray();
            n.Weights = n.Counts.Select(x => (double)x).ToArray();
            n.TotalWeight = n.Counts.Sum();
        }
        else
        {
            n.Feature = (int)v[3];
            n.Threshold = v[4];
            n.Mean = v[5];
            n.StdDev = v[6];
            n.Right = ReadNode(lines, ref pos, read);
            n.Left = ReadNode(lines, ref pos, read);
            Node r = read[n.Right], l = read[n.Left];
            n.Counts = r.Counts.Zip(l.Counts, (a, b) => a + b).ToArray();
            n.Weights = n.Counts.Select(x => (double)x).ToArray();
            n.NumSamples = r.NumSamples + l.NumSamples;
            n.TotalWeight = r.TotalWeight + l.TotalWeight;
            n.Label = Array.IndexOf(n.Counts, n.Counts.Max());
        }
        return index;
    }

    private static double[] Numbers(string line)
    {
        return line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(x => double.Parse(x, CultureInfo.CurrentCulture)).ToArray();
    }
}
