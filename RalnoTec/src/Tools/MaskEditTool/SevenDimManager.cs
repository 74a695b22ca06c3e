using System;
using System.Collections.Generic;
using System.Linq;
using DravoNia.Utility;
using MainGUI = ValbeVio.MainGUI;
using DravoNia.Imaging;

namespace ValbeVio.RalnoTec.Tools.MaskEditTool
{
    /// <summary>
    /// This class manages a frame level list of 7d objects to draw. Based on the input parameters only
    /// the required list from the dictionary will be extracted to the caller.
    /// Currently it is used to store mask overlays.
    /// </summary>
    public class SevenDimManager<StoredType> : IDisposable where StoredType : DravoNia.Imaging.ISevenDimensional
    {

        // This is where the lists are maintained
        // The first key is for the mask ID.
        // Create a subordinate key based on Z and T
        Dictionary<Guid, Dictionary<Tuple<int, int>, List<StoredType>>> MaskOverlayDict = new Dictionary<Guid, Dictionary<Tuple<int, int>, List<StoredType>>>();
        #region Constructor
        /// <summary>
        /// Default Constructor
        /// </summary>
        public SevenDimManager()
        {
            ;
        }
        #endregion Constructor
        #region Public methods
        /// <summary>
        /// Returns null if the specified list doesn't exist.
        /// </summary>
        public List<StoredType> GetObjectsAtZTM(Guid maskID, int Z, int T)
        {
            return getSpecificList(maskID, Z, T);
        }

        public void Add(StoredType overlay)
        {
            Dictionary<Tuple<int, int>, List<StoredType>> ObjListDict = null;
            List<StoredType> objList = null;
            // Tuple<int,int> compares by value, so a freshly built key finds the list stored under
            // an equal Z and T pair.
            Tuple<int, int> ZT = new Tuple<int,int>(overlay.SevenDim.Z, overlay.SevenDim.T);
            MaskOverlayDict.TryGetValue(overlay.SevenDim.MaskID, out ObjListDict);
            // The per-mask dictionary is created on first use, so callers never have to register a
            // mask before adding to it.
            if (ObjListDict == null) { ObjListDict = new Dictionary<Tuple<int, int>, List<StoredType>>(); MaskOverlayDict[overlay.SevenDim.MaskID] = ObjListDict; }
            // Get subordindate dictionary based on ZT
            ObjListDict.TryGetValue(ZT, out objList);
            // Lists are created lazily; a Z/T pair that never received an object has no entry at
            // all, which is why lookups can return null.
            if (objList == null) {objList = new List<StoredType>() ;ObjListDict[ZT] = objList; }
             
            // Duplicates are not checked, so adding the same object twice stores it twice and
            // Remove takes out only one copy.
            objList.Add(overlay);
        }

        /// <summary>
        /// Removes the object from the list it is stored in.
        /// </summary>
        /// <param name="objToRemove">the object to remove, matched by reference</param>
        /// <returns>true if removed successfully. else false</returns>
        public bool Remove(StoredType objToRemove)
        {
            // The object's current MaskID, Z and T pick the list, so if they changed after Add the
            // object is not found and false is returned.
            List<StoredType> objList = getSpecificList(objToRemove.SevenDim.MaskID, objToRemove.SevenDim.Z, objToRemove.SevenDim.T);
            if (objList == null || !objList.Contains(objToRemove))
                return false;
            // An emptied list and its dictionary entries are kept, so GetObjectsAtZTM can return
            // an empty list rather than null afterwards.
            objList.Remove(objToRemove);
            return true;
        }
        #endregion Publc Methods
        #region Private Methods
        /// <summary>
        /// Returns null if the specified list doesn't exist.
        /// </summary>
        private List<StoredType> getSpecificList(Guid maskID, int Z, int T)
        {
            
            Dictionary<Tuple<int,int>, List<StoredType>> ObjListDict = null;
            List<StoredType> objList = null;
            Tuple<int, int> ZT = new Tuple<int, int>(Z, T);
            MaskOverlayDict.TryGetValue(maskID, out ObjListDict);
            if (ObjListDict == null)
                return null;
            ObjListDict.TryGetValue(ZT, out objList);
            return objList;
        }
        #endregion Private Methods
        void IDisposable.Dispose()
        {
            // Only the outer dictionary is cleared; the stored objects themselves are not disposed
            // here.
            MaskOverlayDict.Clear();
        }
    }
}
