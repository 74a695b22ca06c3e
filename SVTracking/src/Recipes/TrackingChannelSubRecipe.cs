using System;
using DravoNia.Modeling;

namespace ValbeVio.SVTracking.Recipes
{
	[Serializable]
	[ModelAttribute(Name = "Tracking Channel Sub Procedure")]
	public class TrackingChannelSubRecipe : ModelBase, ICloneable
	{
		[NonSerialized]
		protected TrackingChannelRecipe parentRecipe;
		protected ITrackingSubRecipe trackingRecipe;
		protected bool removeExistingTrackData;
		[System.Runtime.Serialization.OptionalField]
		protected int minimumTrajLength = 3;

		/// <summary>
		/// False when no wrapped recipe is set; otherwise defers to the wrapped recipe's own Ready.
		/// </summary>
		public bool Ready { get { return trackingRecipe != null && trackingRecipe.Ready; } }

		[ModelRelationAttribute]
		public TrackingChannelRecipe ParentRecipe { get { return parentRecipe; } set { parentRecipe = value; } }

        [ModelPropertyAttribute]
        public ITrackingSubRecipe TrackingRecipe
        {
            get { return trackingRecipe; }
            set
            {
                trackingRecipe = value;
                // Null clears the wrapped recipe without touching any back-reference.
                if (value != null) value.ParentRecipe = this;
            }
        }
        [ModelPropertyAttribute]
        public bool RemoveExistingTrackData
        {
            get { return removeExistingTrackData; }
            set { removeExistingTrackData = value; }
        }
        [ModelPropertyAttribute]
        public int MinimumTrajLength
        {
            get { return minimumTrajLength; }
            set { minimumTrajLength = value; }
        }

		public TrackingChannelSubRecipe()
		{
			this.name = "Sub Procedure";
			if (MainGUI.Settings.IsSupportLicensed)
				this.TrackingRecipe = new SoftTracking.SoftTrackingSubRecipe();
			else
				this.TrackingRecipe = new MotilityTracking.MotilityTrackingSubRecipe();
		}
        private TrackingChannelSubRecipe(TrackingChannelSubRecipe other)
        {
            // The wrapped recipe is cloned, not shared, so the copy can be edited on its own.
            trackingRecipe = (other.trackingRecipe == null) ? null : other.trackingRecipe.Clone() as ITrackingSubRecipe;
            parentRecipe = other.parentRecipe;
            removeExistingTrackData = other.removeExistingTrackData;
            minimumTrajLength = other.minimumTrajLength;
        }
        public object Clone()
        {
            return new TrackingChannelSubRecipe(this);
        }

		/// <summary>
		/// Reset default parameter when the optional fields doesn't allocate and exist in serialized files.
		/// </summary>
		/// <param name="context"></param>
		[System.Runtime.Serialization.OnDeserializing]
		private void OnDeserializing(System.Runtime.Serialization.StreamingContext context)
		{
			// Runs before stored fields are applied; a stream that holds minimumTrajLength
			// overwrites this, and one without it keeps 3.
			MinimumTrajLength = 3;
		}

		[System.Runtime.Serialization.OnDeserialized]
		private void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
		{
			// Assigning the field to itself through the setter re-links the loaded wrapped recipe
			// to this object.
			TrackingRecipe = trackingRecipe;
		}
	}
}
