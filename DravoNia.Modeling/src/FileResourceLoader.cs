/*
 * A resource loader that reads a whole file from a fixed path. Its path doubles as its only
 * connection string. Each Read validates the loader and returns the full file contents as a new
 * byte array.
 */
using System;
using System.IO;

namespace DravoNia.Modeling
{
    public class FileResourceLoader : ResourceLoader
    {
        private String path;

        public String Path { get { return path; } }

        /// <summary>
        /// A new single-element array is built on each read.
        /// </summary>
        public override string[] Connections
        {
            get { return new String[] { path }; }
        }

        public FileResourceLoader(String path, Resource handle) : base(handle)
        {
            this.path = path;
        }

        /// <summary>
        /// The base checks run first, and then a null path is rejected.
        /// </summary>
        protected override void Check()
        {
            base.Check();
            if (path == null)
                throw new InvalidOperationException("Missing path.");
        }

        /// <summary>
        /// The block argument is not used, so every call reads the entire file from the start.
        /// </summary>
        public override object Read(int block)
        {
            this.Check();
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Byte[] data = new Byte[fs.Length];
                // Read repeatedly until the buffer is full.
                int offset = 0;
                while (offset < data.Length)
                {
                    int count = fs.Read(data, offset, data.Length - offset);
                    // A zero-byte read before the buffer is full means the file ended early, for
                    // instance because it shrank after Length was taken.
                    if (count == 0)
                        throw new EndOfStreamException();
                    offset += count;
                }
                return data;
            }
        }
    }
}
