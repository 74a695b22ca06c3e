using System;
using System.IO;

namespace DravoNia.Modeling
{
    /// <summary>
    /// Loads a resource as the whole contents of one file path.
    /// </summary>
    public class FileResourceLoader : ResourceLoader
    {
        private String path;

        public String Path { get { return path; } }

        public override string[] Connections
        {
            // A new array on every call, so callers cannot alter the stored path through it.
            get { return new String[] { path }; }
        }

        public FileResourceLoader(String path, Resource handle) : base(handle)
        {
            this.path = path;
        }

        protected override void Check()
        {
            base.Check();
            if (path == null)
                throw new InvalidOperationException("Missing path.");
        }

        /// <summary>
        /// The block number is not used; every call returns the full file contents.
        /// </summary>
        public override object Read(int block)
        {
            this.Check();
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Byte[] data = new Byte[fs.Length];
                // A single Read call whose return count is not checked.
                fs.Read(data, 0, data.Length);
                return data;
            }
        }
    }
}
