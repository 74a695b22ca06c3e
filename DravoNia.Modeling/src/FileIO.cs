using System;
using System.IO;

namespace DravoNia.Modeling
{
    /// <summary>
    /// Simple tools for loading/saving data. 
    /// Defaults to .NET using gzip unless custom serialization methods are provided.
    /// </summary>
    [Group(Name = "File Management")]
    public class FileIO
    {
        /// <summary>
        /// Returns path of first file with an expected compressed extension from FileLoadSave.compressedExts
        /// </summary>
        /// <param name="path">Path to find with associated compressed extension</param>
        /// <returns>String containing path of existing file with matching flename and compressed extension</returns>
        public static string FindCompressedFile(string path)
        {
            // The extensions are tried in array order, so when several compressed copies exist the
            // first match wins. For example, if both "a.gz" and "a.zip" are present, "a.gz" is
            // returned. Changing the order of compressedExts changes which file gets picked.
            foreach (string ext in compressedExts)
            {
                // The extension is added to the full path as given, so "model" becomes "model.gz"
                // and "model.bin" becomes "model.bin.gz". Any existing extension is never
                // replaced.
                if (File.Exists(path + ext))
                    return (path + ext);
            }

            // A null return means none of the compressed variants exists, and callers must check
            // for it.
            return null;
        }

        /// <summary>
        /// Import a file.
        /// </summary>
        /// <param name="path">Path to file</param>
        /// <param name="delayLoading">Load immediately vs wait until contents needed</param>
        public static ExternalFile ImportFile(string path, bool delayLoading)
        {

            // The exact path wins over any compressed sibling. A compressed file is only looked
            // for when the plain file is missing.
            if (!File.Exists(path))
            {
                path = FindCompressedFile(path);
                // A path that exists neither plain nor with any supported extension gives null
                // rather than an exception.
                if (path == null)
                    return null;
            }

            // The file contents are not read here. The import time is recorded as the current UTC
            // time.
            return new ExternalFile(Utility.FileUtil.PathToUrl(path), Resource.Empty, DateTime.UtcNow, false);
        }

        /// <summary>
        /// Loads DravoNia Model
        /// </summary>
        public static IModel Deserialize(ExternalFile src, Utility.CompressionType tryCompression)
        {
            // The using block disposes the decoder once the object is read. tryCompression picks
            // which decoder GetDecoder applies to the opened stream.
            using (Stream fileIn = Utility.StreamUtil.GetDecoder(src.Open(), tryCompression))
            {
                object obj = Utility.TypeUtil.Deserialize(fileIn, Utility.SerializationMethod.Native);
                // If the stored object does not implement IModel, this cast throws
                // InvalidCastException instead of returning null.
                return ((IModel)obj);
            }
        }

        /// <summary>
        /// Supported compressed file extensions
        /// </summary>
        protected static string[] compressedExts = { ".gz", ".gzip", ".zip" };

    }
}
