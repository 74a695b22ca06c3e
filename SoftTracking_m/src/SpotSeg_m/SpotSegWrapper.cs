/*
 * Wraps a pointer to an unmanaged SpotsLearnedData block together with a Resource exposed as the
 * Data model property. The serialization constructor fills the object through SetObjectData.
 * WantSizeP1 reads and writes the block's first int. Dispose frees the block through
 * Module1.delete and then nulls the pointer. SpotSegWrapper has only an empty default constructor.
 */
using System;
using DravoNia.Modeling;
using System.Runtime.Serialization;

namespace SpotSeg_m
{
    /// Encapsulates the learned data.
    [Serializable()]
    [ModelAttribute(Name="SpotsLearnedData")]
    public partial class SpotsLearnedDataWrapper : ModelBase, ISerializable
    {
        /// <summary>
        /// Unmanaged block that WantSizeP1 dereferences; it is null after Dispose.
        /// </summary>
        unsafe protected SpotsLearnedData* learnedData;
        protected Resource resource;

        public SpotsLearnedDataWrapper( SerializationInfo info, StreamingContext context )
         {
             this.SetObjectData( info, context );
         }  // constructor

        /// <summary>
        /// Returns a pointer to the encapsulated unmanaged memory block.
        /// </summary>
        unsafe public IntPtr WrappedData
        {
            get
            {
                return new IntPtr( learnedData );
            }
        }

        unsafe public int WantSizeP1
        {
            get
            {
                // Reads the start of the block as an int, which requires a non-null learnedData.
                return *((int*)learnedData);
            }

            set
            {
                *((int*)learnedData) = value;
            }
        }

        [ModelProperty]
        public Resource Data
        {
            get {
                return resource;
            }
        }

        public unsafe void Dispose()
        {
            Module1.delete(learnedData);
            // Nulling the pointer after the delete makes WrappedData return IntPtr.Zero afterwards
            // instead of the freed address.
            learnedData = null;
            System.GC.SuppressFinalize(this);
        }
    }  // SpotsLearnedDataWrapper

    public partial class SpotSegWrapper
    {
        // Default constructor
        public SpotSegWrapper()
        {}
    }  // SpotSegWrapper
}  // namespace SpotSeg_m
