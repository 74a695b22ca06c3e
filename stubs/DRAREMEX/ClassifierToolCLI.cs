// Stand-in for the native ClassifierToolCLI functions that DRAREMEX's ClassifierToolWrapper calls (the native
// classifier tool: samples, classes, a trainable classifier and its model files). Bookkeeping is real; training
// and classification are the plain nearest-class-mean stand-in of NativeStructs.cs (NearestMean).
using System;
using System.Collections.Generic;
using System.IO;
using DRAREMEX.ClassifierTool;
using DRAREMEX.MachineLearningWrapper;

namespace DRAREMEX.ClassifierToolCLI
{
    internal sealed class DataState { public int Truth = -1, Predicted = -1; public float[] Features = new float[0]; }

    internal sealed class ClassState { public string Name; public int Index = -1; public List<float[]> Samples = new List<float[]>(); }

    internal sealed class ClassifierState
    {
        public ClassifierType Type = ClassifierType.RandomForest;
        public Parameters Params;
        public bool SaveData;
        public List<ClassState> Classes = new List<ClassState>();
        public NearestMean Model;
    }

    internal static unsafe class Utility
    {
        const int FormatVersion = 1;

        static DataState D(Data* p) => NativeState.Get<DataState>(p);
        static ClassState C(Class* p) => NativeState.Get<ClassState>(p);
        static ClassifierState S(Classifier* p) => NativeState.Get<ClassifierState>(p);

        public static void delete(void* p) => NativeState.delete(p);

        public static ClassifierTypes ConvertNativeToManagedType(ClassifierType t) => (ClassifierTypes)(int)t;
        public static ClassifierType ConvertManagedToNativeType(ClassifierTypes t) => (ClassifierType)(int)t;

        // ---- Data ----
        public static Data* New_Data(int truth, float[] features)
            => NativeState.New<Data>(new DataState { Truth = truth, Features = features ?? new float[0] });
        public static void Delete_Data(Data* p) => NativeState.Release(p);
        public static int Data_truth_get(Data* p) => D(p).Truth;
        public static void Data_truth_set(Data* p, int v) => D(p).Truth = v;
        public static int Data_predicted_get(Data* p) => D(p).Predicted;

        // ---- Class ----
        public static Class* New_Class(string name) => NativeState.New<Class>(new ClassState { Name = name });
        public static void Delete_Class(Class* p) => NativeState.Release(p);
        public static int Class_classIndex_get(Class* p) => C(p).Index;
        public static long Class_totalSamples_get(Class* p) => C(p).Samples.Count;
        public static long Class_totalFeatures_get(Class* p) => C(p).Samples.Count == 0 ? 0 : C(p).Samples[0].Length;
        /// <summary>Copies the sample's features into the class.</summary>
        public static void Class_AddData(Class* c, Data* d) => C(c).Samples.Add((float[])D(d).Features.Clone());

        // ---- Parameters ----
        public static Parameters* New_Parameters()
        {
            Parameters* p = NativeState.Alloc<Parameters>();
            p->maximumTrees = 100; p->maximumTreeDepth = 20; p->desiredErrorRate = 0.01f;
            return p;
        }
        public static int MaximumTrees_get(Parameters* p) => p->maximumTrees;
        public static void MaximumTrees_set(Parameters* p, int v) => p->maximumTrees = v;
        public static int MaximumTreeDepth_get(Parameters* p) => p->maximumTreeDepth;
        public static void MaximumTreeDepth_set(Parameters* p, int v) => p->maximumTreeDepth = v;
        public static float DesiredErrorRate_get(Parameters* p) => p->desiredErrorRate;
        public static void DesiredErrorRate_set(Parameters* p, float v) => p->desiredErrorRate = v;

        // ---- Classifier ----
        public static Classifier* NewClassifier()
        {
            Parameters* p = New_Parameters();
            ClassifierState s = new ClassifierState { Params = *p };
            delete(p);
            return NativeState.New<Classifier>(s);
        }

        public static Classifier* CloneClassifier(Classifier* source, bool copyClassData)
        {
            Classifier* c = NewClassifier();
            Deserialize(c, Serialize(source, copyClassData));
            return c;
        }

        public static void DeleteClassifier(Classifier* p) => NativeState.Release(p);
        public static ClassifierType Classifier_ClassifierType_get(Classifier* p) => S(p).Type;
        public static void Classifier_ClassifierType_set(Classifier* p, ClassifierType t) => S(p).Type = t;
        public static int Classifier_totalFeatures_get(Classifier* p)
        {
            ClassifierState s = S(p);
            if (s.Model != null) return s.Model.Scale.Length;
            foreach (ClassState c in s.Classes) if (c.Samples.Count > 0) return c.Samples[0].Length;
            return 0;
        }
        public static int Classifier_totalClasses_get(Classifier* p) => S(p).Classes.Count;
        public static int Classifier_totalSamples_get(Classifier* p)
        {
            int n = 0;
            foreach (ClassState c in S(p).Classes) n += c.Samples.Count;
            return n;
        }
        public static bool Classifier_saveData_get(Classifier* p) => S(p).SaveData;
        public static void Classifier_saveData_set(Classifier* p, bool v) => S(p).SaveData = v;
        public static int Classifier_version_get(Classifier* p) => FormatVersion;
        public static bool Classifier_isTrained_get(Classifier* p) => S(p).Model != null;
        public static void SetClassifierParameters(Classifier* c, Parameters* p) => S(c).Params = *p;

        /// <summary>The class takes the next class index; the classifier keeps the class (not a copy).</summary>
        public static void Classifier_AddClass(Classifier* p, Class* c)
        {
            ClassState cs = C(c);
            cs.Index = S(p).Classes.Count;
            S(p).Classes.Add(cs);
            S(p).Model = null;
        }

        public static void Classifier_Train(Classifier* p)
        {
            ClassifierState s = S(p);
            if (s.Classes.Count < 2) throw new MLException("At least two classes are needed for training.");
            List<List<float[]>> perClass = new List<List<float[]>>();
            foreach (ClassState c in s.Classes) perClass.Add(c.Samples);
            NearestMean m = new NearestMean();
            m.Train(perClass);
            s.Model = m;
        }

        public static int Classifier_Classify(Classifier* p, Data* d)
        {
            ClassifierState s = S(p);
            if (s.Model == null) throw new MLException("The classifier is not trained.");
            return D(d).Predicted = s.Model.Classify(D(d).Features);
        }

        // ---- model buffers and files ----
        public static byte[] Serialize(Classifier* p, bool withData)
        {
            ClassifierState s = S(p);
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter w = new BinaryWriter(ms))
            {
                w.Write(FormatVersion);
                w.Write((int)s.Type);
                w.Write(s.Params.maximumTrees); w.Write(s.Params.maximumTreeDepth); w.Write(s.Params.desiredErrorRate);
                w.Write(s.SaveData);
                w.Write(s.Classes.Count);
                foreach (ClassState c in s.Classes)
                {
                    w.Write(c.Name ?? "");
                    w.Write(withData ? c.Samples.Count : 0);
                    if (withData)
                        foreach (float[] x in c.Samples) { w.Write(x.Length); foreach (float v in x) w.Write(v); }
                }
                w.Write(s.Model != null);
                if (s.Model != null) s.Model.Write(w);
                w.Flush();
                return ms.ToArray();
            }
        }

        public static void Deserialize(Classifier* p, byte[] buffer)
        {
            if (buffer == null) throw new MLException("No classifier data.");
            ClassifierState s = new ClassifierState();
            using (BinaryReader r = new BinaryReader(new MemoryStream(buffer)))
            {
                if (r.ReadInt32() != FormatVersion) throw new MLException("Unknown classifier data version.");
                s.Type = (ClassifierType)r.ReadInt32();
                s.Params.maximumTrees = r.ReadInt32(); s.Params.maximumTreeDepth = r.ReadInt32(); s.Params.desiredErrorRate = r.ReadSingle();
                s.SaveData = r.ReadBoolean();
                int nc = r.ReadInt32();
                for (int k = 0; k < nc; k++)
                {
                    ClassState c = new ClassState { Name = r.ReadString(), Index = k };
                    int ns = r.ReadInt32();
                    for (int i = 0; i < ns; i++)
                    {
                        float[] x = new float[r.ReadInt32()];
                        for (int f = 0; f < x.Length; f++) x[f] = r.ReadSingle();
                        c.Samples.Add(x);
                    }
                    s.Classes.Add(c);
                }
                if (r.ReadBoolean()) s.Model = NearestMean.Read(r);
            }
            NativeState.Release(p);
            *(IntPtr*)p = System.Runtime.InteropServices.GCHandle.ToIntPtr(System.Runtime.InteropServices.GCHandle.Alloc(s));
        }

        public static void SaveModel(Classifier* p, string path) => File.WriteAllBytes(path, Serialize(p, S(p).SaveData));

        /// <summary>Replaces the classifier by the model in the file; the model must hold totalClasses classes.</summary>
        public static void LoadModel(Classifier* p, string path, int totalClasses)
        {
            byte[] buffer = File.ReadAllBytes(path);
            Classifier* tmp = NewClassifier();
            try
            {
                Deserialize(tmp, buffer);
                if (S(tmp).Classes.Count != totalClasses)
                    throw new MLException(string.Format("The model holds {0} classes, {1} expected.", S(tmp).Classes.Count, totalClasses));
            }
            finally { DeleteClassifier(tmp); delete(tmp); }
            Deserialize(p, buffer);
        }
    }
}
