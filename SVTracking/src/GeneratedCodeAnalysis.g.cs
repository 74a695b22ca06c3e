using System;

namespace ValbeVio.SVTracking
{
    public enum TrackingType : Int32
    {
        SoftTracking = 0,
        MotilityTracking = 1,
        Plugin = 2,
        MotilityTracking_3DFluorescent = 3
    }
}
namespace ValbeVio.SVTracking
{
    public enum TrackingViewMode : Int32
    {
        Panel = 0,
        Options = 1
    }
}
namespace ValbeVio.SVTracking.Recipes
{
    public interface ITrackingSubRecipe : DravoNia.Recipe.ISubRecipe
    {
        Boolean Ready { get; }
        System.Collections.ArrayList LearnedImages { get; }
        System.Collections.ArrayList LearnedTrajectories { get; set; }
    }

}
namespace ValbeVio.SVTracking.SoftTracking
{
    public enum ModelBasedTrackingState : Int32
    {
        None = 0,
        Idle = 1,
        Diffuse = 2,
        Directional = 3,
        Reserved = 4
    }

    public enum SoftTrackingChannelType : Int32
    {
        Confidence = 0,
        Intensity = 1,
        MotionEnergy = 2,
        Intensity2 = 3,
        Original = 4,
        EventDection = 5
    }

    public enum TrajectoryEditingOperations : Int32
    {
        None = 0,
        CreateNewTrajectory = 1,
        ExtendTrajectory = 2,
        EndTrajectory = 3,
        DeleteTrajectory = 4,
        EditTrajectory = 5,
        TrimTrajectory = 6,
        MoveTrackPoint = 7,
        UndoTrajectoryEditing = 8,
        RedoTrajectoryEditing = 9
    }
}
namespace ValbeVio.SVTracking.TrackEditing
{
    public enum TrackEditActionType : Int32
    {
        Delete = 0,
        Create = 1,
        Move = 2,
        DeleteLineage = 3,
        ConnectLineage = 4,
        Unlink = 5,
        Connect = 6,
        Extend = 7,
        None = 8
    }
}
namespace ValbeVio.SVTracking.TrackEditing
{
    public enum TrackEditMode : Int32
    {
        Create = 0,
        Delete = 1,
        Trim = 2,
        Connect = 3,
        Move = 4
    }

    public delegate void SelectionChangeHandler(object sender, TrackSelectionArgs e);
    public delegate void TrackCommitHandler(object sender, System.EventArgs e);
    public delegate void TrackEditRedoHandler(object sender, System.EventArgs e);
    public delegate void TrackEditStateChangeHandler(object sender, System.EventArgs e);
    public delegate void TrackEditUndoHandler(object sender, System.EventArgs e);
}
