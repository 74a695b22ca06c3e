/*
 * A serializable teaching region that adds a soft-matching region type to the base region. Copying
 * and cloning carry that type over, and a version number is written into the object just before
 * serialization.
 */
using System;
using DravoNia.Imaging.Objects;
using DravoNia.Imaging;

namespace ValbeVio.SVRecognition.DataModels
{
    [Serializable]
    public class SoftMatchingTeachingRegion : TeachingRegion
    {
        private const short VERSION_NUMBER = 0;

        private SoftMatchingRegionType regionType;
        public SoftMatchingRegionType RegionType { get { return regionType; } set { regionType = value; } }
        
        /// <summary>
        /// Only OnSerializing sets this, to VERSION_NUMBER, so the value records the format version
        /// in the serialized stream rather than the state of the live object.
        /// </summary>
        private short serializedVersion;
        
        public SoftMatchingTeachingRegion() : base() { }

        public SoftMatchingTeachingRegion(SoftMatchingTeachingRegion copy) : base(copy) 
        {
            regionType = copy.regionType;
        }

        [System.Runtime.Serialization.OnSerializing]
        private void OnSerializing(System.Runtime.Serialization.StreamingContext context)
        {
            serializedVersion = VERSION_NUMBER;
        }

        public override object Clone()
        {
            SoftMatchingTeachingRegion regionClone = new SoftMatchingTeachingRegion(this);
            return regionClone;
        }
    }

}
