/*
 * A model that points at a file by URI and stores its contents, its last access time and a
 * keep-alive flag. Open turns the URI into a local path and opens it read-only. ToBuffer reads the
 * whole file into memory through Open.
 */
using System;
using System.IO;
using DravoNia.Utility;

namespace DravoNia.Modeling
{
    [Model(Name="File")]
    public class ExternalFile : ModelBase
    {
        private String uri;
        private Resource data;
        private DateTime lastAccess;
        private bool keepAlive;

        [ModelProperty]
        public String Uri { get { return uri; } set { uri = value; } }
        [ModelProperty]
        public Resource Contents { get { return data; } set { data = value; } }
        [ModelProperty]
        public DateTime LastAccess { get { return lastAccess; } set { lastAccess = value; } }
        [ModelProperty]
        public bool KeepAlive { get { return keepAlive; } set { keepAlive = value; } }

        public ExternalFile() { }
        public ExternalFile(String uri, Resource data, DateTime lastAccess, bool keepAlive)
        {
            this.uri = uri;
            this.data = data;
            this.lastAccess = lastAccess;
            this.keepAlive = keepAlive;

            if (uri != null)
            {
                String[] split = uri.Split(new char[]{'/'});
                if (split.Length > 0)
                {
                    this.name = split[split.Length - 1];
                }
            }
        }

        public Stream Open()
        {
            // The file is opened for reading and other readers may share it. The caller must
            // dispose the returned stream.
            return File.Open(FileUtil.UrlToPath(uri), FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        /// <summary>
        /// The buffer is sized from the stream's Length, and the stream is disposed before the
        /// buffer is returned.
        /// </summary>
        public Byte[] ToBuffer()
        {
            using (Stream data = Open())
            {
                Byte[] buf = new Byte[data.Length];
                StreamUtil.ReadAll(data, buf);
                return buf;
            }
        }
    }
}
