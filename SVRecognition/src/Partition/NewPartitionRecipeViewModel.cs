/*
 * Wraps a NewPartitionRecipe so views can edit its minimum cell size, maximum cell size and seed
 * mask threshold. Each setter writes straight to the model and raises its own change event only
 * when the value really changes. The constructor snapshots the model with SaveState, so Reset can
 * later roll edits back. Reset goes through the same setters, so listeners hear only about values
 * that differ from the snapshot. SynchViews raises all three events with the current model values
 * whether or not anything changed.
 */
using DravoNia.Utility;
using System;
using System.Collections.Generic;

namespace ValbeVio.SVRecognition.Partition
{
    [Obsolete]
    public class NewPartitionRecipeViewModel
    {
        public event EventHandler<EventArg<int>> MinCellSizeChanged;
        public event EventHandler<EventArg<int>> MaxCellSizeChanged;


        public event EventHandler<EventArg<double>> SeedMaskThresholdChanged;


        public NewPartitionRecipe Model { get; private set; }
        public NewPartitionRecipeViewModel(NewPartitionRecipe Model)
        {
            this.Model = Model;
            SaveState();
        }

        public int MinCellSize
        {
            get
            {
                return Model.MinCellSize;
            }
            set
            {
                if (Model.MinCellSize != value)
                {
                    Model.MinCellSize = value;
                    if (MinCellSizeChanged != null)
                        MinCellSizeChanged(this, new EventArg<int>(Model.MinCellSize));
                }
            }
        }
        public int MaxCellSize
        {
            get
            {
                return Model.MaxCellSize;
            }
            set
            {
                if (Model.MaxCellSize != value)
                {
                    Model.MaxCellSize = value;
                    if (MaxCellSizeChanged != null)
                        MaxCellSizeChanged(this, new EventArg<int>(Model.MaxCellSize));
                }
            }
        }


        public double SeedMaskThreshold
        {
            get
            {
                return Model.SeedMaskThreshold;
            }
            set
            {
                // The comparison is exact, so assigning the same double again raises no event,
                // while even a tiny floating-point difference counts as a change and is reported.
                if (Model.SeedMaskThreshold != value)
                {
                    Model.SeedMaskThreshold = value;
                    if (SeedMaskThresholdChanged != null)
                        SeedMaskThresholdChanged(this, new EventArg<double>(Model.SeedMaskThreshold));
                }
            }
        }

        /// <summary>
        /// Save synchs the state of the ViewModel with the Model forcing
        /// the views to update.
        /// </summary>
        public void SynchViews()
        {
            if (MinCellSizeChanged != null)
                MinCellSizeChanged(this, new EventArg<int>(Model.MinCellSize));
            if (MaxCellSizeChanged != null)
                MaxCellSizeChanged(this, new EventArg<int>(Model.MaxCellSize));
            if (SeedMaskThresholdChanged != null)
                SeedMaskThresholdChanged(this, new EventArg<double>(Model.SeedMaskThreshold));
        }
        #region Cancel

        /// <summary>
        /// Snapshot keyed by property name. It is filled in the constructor, so Reset always finds
        /// all three keys even if SaveState is never called again.
        /// </summary>
        Dictionary<string, object> savedProperties = new Dictionary<string, object>();
        /// <summary>
        /// Saves the current state of the model.
        /// </summary>
        public void SaveState()
        {
            savedProperties["MinCellSize"] = MinCellSize;
            savedProperties["MaxCellSize"] = MaxCellSize;
            savedProperties["SeedMaskThreshold"] = SeedMaskThreshold;
        }
        /// <summary>
        /// Resets model with saved values
        /// </summary>
        public void Reset()
        {
            // Each value is cast back to the type it was stored with (int, int, double). Assigning
            // through the properties rather than the model fires change events for restored values
            // that differ from the current ones.
            MinCellSize = (int)savedProperties["MinCellSize"];
            MaxCellSize = (int)savedProperties["MaxCellSize"];
            SeedMaskThreshold = (double)savedProperties["SeedMaskThreshold"];
        }
        #endregion
    }
}
