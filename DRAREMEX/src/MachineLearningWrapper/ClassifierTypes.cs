namespace DRAREMEX.MachineLearningWrapper
{
    /// <summary>The learners of the classifier tools; the values match the native classifier types.</summary>
    public enum ClassifierTypes
    {
        RandomForest = 0,
        SVM = 1,
        SoftMaxMinimalOrthantBoosting = 2
    }
}
