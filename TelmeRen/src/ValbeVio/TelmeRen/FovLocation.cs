namespace ValbeVio.TelmeRen
{
    /// <summary>
    /// Helper class to record the location of a FOV: image viewer UID and image global index
    /// </summary>
    public class FovLocation
    {
        private string viewerId;     // the UID of the viewer
        private int flistIndex;      // the index of the image in luffyimage

        /// <summary>
        /// Gets the UID of the viewer
        /// </summary>
        public string ViewerID
        {
            get { return viewerId; }
        }

        /// <summary>
        /// Gets or sets the FOV name, which is shown in the comboBoxFitem
        /// </summary>
        public string FovName
        {
            // This is the only member that can change after construction, and it does not affect
            // equality.
            get; set;
        }

        /// <summary>
        /// Gets the global index of the image in luffyimage
        /// </summary>
        public int FlistIndex
        {
            get { return flistIndex; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ID">UID of the viewer</param>
        /// <param name="index">index of the image in luffyimage</param>
        public FovLocation(string ID, int index)
        {
            this.viewerId = ID;
            this.flistIndex = index;
        }

        /// <summary>
        /// Constructor with FOV name
        /// </summary>
        /// <param name="ID">UID of the viewer</param>
        /// <param name="index">index of the image in luffyimage</param>
        public FovLocation(string ID, int index, string name)
            :this(ID, index)
        {
            FovName = name;
        }

        /// <summary>
        /// Override the Equals method to let it equal only if viewerId and flistIndex are the same
        /// </summary>
        public override bool Equals(object obj)
        {
            // An object that is not a FovLocation, or is null, never equals this one, so Equals
            // can take any object.
            if(obj == null || !(obj is FovLocation))
            {
                return false;
            }

            // GetHashCode is overridden to match, so equal locations hash alike in a dictionary or
            // hash set.
            FovLocation other = (FovLocation)obj;
            if(other == null)
            {
                return false;
            }

            // FovName is left out on purpose: two locations with the same viewer and index are
            // equal even if their display names differ.
            if(this.viewerId == other.ViewerID && this.flistIndex == other.FlistIndex)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Override GetHashCode to be consistent with Equals: based on viewerId and flistIndex only
        /// </summary>
        public override int GetHashCode()
        {
            int hash = viewerId == null ? 0 : viewerId.GetHashCode();
            return unchecked(hash * 31 + flistIndex);
        }

        /// <summary>
        /// Deep copy this object
        /// </summary>
        /// <returns>Deep copy of this object</returns>
        public FovLocation Clone()
        {
            // Both strings are shared, not copied; this is harmless because strings cannot change.
            return new FovLocation(ViewerID, FlistIndex, FovName);
        }
    }
}
