/*
 * Holds the post-processing switches of a sub-recipe and supports a one-step undo through
 * IRevertible. TakeSnapshot stores a clone, and RestoreSnapshot copies that clone's settings back
 * and then discards it.
 */
using System;
using System.Runtime.Serialization;

using DravoNia.Modeling;
using DravoNia.Recipe;
using ValbeVio.SVRecognition.SoftFitting;

namespace ValbeVio.SVRecognition.PostProcessing
{
    /// <summary>
    /// The post-processing steps of one recognition sub-recipe: soft refinement, boundary
    /// refinement, overlap separation, guided partition (by a reference channel/mask pair kept as
    /// int[2]) and an optional soft-fitting partition. It is active when any step is on.
    /// </summary>
    [Serializable]
    public class PostProcessingRecipe : ISubRecipe, IRevertible
    {
        [NonSerialized]
        protected IModel parentRecipe;
        /// <summary>
        /// Not serialized, so a loaded recipe starts with CanRevert false.
        /// </summary>
        [NonSerialized]
        protected PostProcessingRecipe snapShot;
        protected bool parameterized;

        public bool DoSoftRefinement { get; set; }
        public int SoftRefinementSizeThreshold { get; set; }
        public bool DoBoundsRefinement { get; set; }
        public bool DoOverlapSep { get; set; }
        public int OverlapSepType { get; set; }
        public bool DoGuidedPartition { get; set; }
        public bool FourConnectedGuidedPartition { get; set; }
        public object GuidedPartitionReferenceID { get; set; }
        public SoftFittingRecipe SFPartitionRecipe { get; set; }

        public IModel ParentRecipe
        {
            get { return parentRecipe; }
            set { parentRecipe = value; }
        }

        public bool IsActive => DoSoftRefinement || DoBoundsRefinement || DoOverlapSep || DoGuidedPartition || SFPartitionRecipe != null;

        public bool Parameterized
        {
            get { return parameterized; }
            set { parameterized = value; }
        }

        /// <summary>The copy shares the parent and the soft-fitting recipe.</summary>
        public ISubRecipe Clone()
        {
            PostProcessingRecipe clone = (PostProcessingRecipe)MemberwiseClone();
            // Cleared so that no clone, the snapshot included, carries a chain of earlier
            // snapshots.
            clone.snapShot = null;
            // The reference pair is the only member copied deeply, so editing one copy's
            // channel/mask pair leaves the other's alone. A reference of any other type stays
            // shared.
            if (GuidedPartitionReferenceID is int[] reference)
                clone.GuidedPartitionReferenceID = reference.Clone();
            return clone;
        }

        public bool CanRevert => snapShot != null;

        public bool TakeSnapshot(object data)
        {
            // The data argument is unused, and any earlier snapshot is replaced.
            snapShot = (PostProcessingRecipe)Clone();
            return true;
        }

        public bool RestoreSnapshot()
        {
            if (!CanRevert)
                return false;
            // Only the settings are restored; the parent and Parameterized keep their current
            // values.
            DoSoftRefinement = snapShot.DoSoftRefinement;
            SoftRefinementSizeThreshold = snapShot.SoftRefinementSizeThreshold;
            DoBoundsRefinement = snapShot.DoBoundsRefinement;
            DoOverlapSep = snapShot.DoOverlapSep;
            OverlapSepType = snapShot.OverlapSepType;
            DoGuidedPartition = snapShot.DoGuidedPartition;
            FourConnectedGuidedPartition = snapShot.FourConnectedGuidedPartition;
            GuidedPartitionReferenceID = snapShot.GuidedPartitionReferenceID;
            SFPartitionRecipe = snapShot.SFPartitionRecipe;
            // Dropping the snapshot allows one revert per snapshot, so a second call returns
            // false.
            snapShot = null;
            return true;
        }
    }
}
