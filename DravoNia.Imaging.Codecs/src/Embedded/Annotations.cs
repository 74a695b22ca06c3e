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
    /// <summary>
    /// Null or empty lists encode to zero bytes, and Decode turns null or empty data into an empty
    /// list.
    /// </summary>
    public static class Annotations
    {
        public static byte[] Encode(List<IAnnotationRegion> annotations )
        {
            if( ( annotations == null ) || ( annotations.Count == 0 ) )
            {
                return new byte[ 0 ];
            }

            MemoryStream ms = new MemoryStream();
            BinaryFormatter serializer = new BinaryFormatter();
            serializer.Serialize( ms, annotations );

            return ms.ToArray();
        }

        /// <summary>
        /// Lists of other element types, including this overload's, are not
        /// List&lt;IAnnotationRegion&gt;, so Decode returns them as empty.
        /// </summary>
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
                // Every type in the stream passes the binder before it is created; a refused
                // assembly aborts the whole decode.
                deserializer.Binder = new AnnotationBinder();

                annotations = deserializer.Deserialize( ms ) as List<IAnnotationRegion>;
            }

            return annotations ?? new List<IAnnotationRegion>();
        }

        // Only lets framework and program assemblies take part in deserialization.
        sealed class AnnotationBinder : SerializationBinder
        {
            public override Type BindToType( string assemblyName, string typeName )
            {
                // Only the assembly's simple name is checked, never the type name.
                string name = new AssemblyName( assemblyName ).Name ?? "";
                if ( !( name == "mscorlib" || name == "WindowsBase" || name == "PresentationCore"
                    || name.StartsWith( "System", StringComparison.Ordinal )
                    || name.StartsWith( "DravoNia", StringComparison.Ordinal ) ) )
                {
                    throw new SerializationException( "Type not allowed in annotations: " + typeName );
                }
                // Returning null leaves type resolution to the formatter's default.
                return null;
            }
        }
    }
}
