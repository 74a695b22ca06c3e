/*
 * Lists three classifier kinds as an enum: RTree, RandomForest and SVM.
 */
namespace SVCell.CyriRex.Recipes
{
    public enum ClassifierType { RTree, RandomForest, SVM }
}
