/*
 * Turns lists of annotation regions into byte blocks with BinaryFormatter, and turns those blocks
 * back into lists. Both Encode overloads write the list as it is, so its concrete type is recorded
 * in the block. Decode reads a block into a plain list of IAnnotationRegion. During Decode, each
 * type lookup goes through the nested binder, which hands it to StoredTypesBinder. Null or empty
 * input gives an empty array when encoding and an empty list when decoding, so callers never
 * receive null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using DravoNia.Utility;
using DravoNia.Imaging;
using DravoNia.Imaging.Interfaces;

namespace DravoNia.Imaging.Codecs.Embedded
{
    public static class Annotations
    {
        public static byte[] Encode(List<IAnnotationRegion> annotations )
        {
            // A null or empty list gives a zero-length array, not a serialized empty list, and
            // Decode maps that back to an empty list.
            if( ( annotations == null ) || ( annotations.Count == 0 ) )
            {
                return new byte[ 0 ];
            }

            MemoryStream ms = new MemoryStream();
            BinaryFormatter serializer = new BinaryFormatter();
            serializer.Serialize( ms, annotations );

            // ToArray returns only the bytes written, not the stream's spare capacity.
            return ms.ToArray();
        }

        public static byte[] Encode( List<IMeasurementAnnotationRegion> annotations )
        {
            if ( ( annotations == null ) || ( annotations.Count == 0 ) )
            {
                return new byte[ 0 ];
            }

            MemoryStream ms = new MemoryStream();
            BinaryFormatter serializer = new BinaryFormatter();
            serializer.Serialize( ms, annotations );

            return ms.ToArray();
        }

        public static List<IAnnotationRegion> Decode( byte[] data )
        {
            List<IAnnotationRegion> annotations = null;
            if ( !ArrayUtil.IsNullOrEmpty( data ) )
            {
                MemoryStream ms = new MemoryStream( data );
                BinaryFormatter deserializer = new BinaryFormatter();
                deserializer.Binder = new AnnotationBinder();

                // A measurement annotation block holds a List<IMeasurementAnnotationRegion>.
                IEnumerable<IAnnotationRegion> stored = deserializer.Deserialize( ms ) as IEnumerable<IAnnotationRegion>;
                // If the root object is not an enumerable of IAnnotationRegion, the as cast yields
                // null and the result stays empty.
                if ( stored != null )
                    annotations = new List<IAnnotationRegion>( stored );
            }

            return annotations ?? new List<IAnnotationRegion>();
        }

        // Only lets the types the program stores in its files take part in deserialization, as
        // the TIFF reader does for the same annotation blocks.
        sealed class AnnotationBinder : SerializationBinder
        {
            public override Type BindToType( string assemblyName, string typeName )
            {
                // Each lookup creates a new StoredTypesBinder and returns whatever type it
                // resolves.
                return new StoredTypesBinder().BindToType( assemblyName, typeName );
            }
        }
    }
}
