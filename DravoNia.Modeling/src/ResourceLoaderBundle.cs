using System.Collections.Generic;

namespace DravoNia.Modeling
{
    public abstract partial class ResourceLoader
    {
        /// <summary>
        /// Reads the run of not yet loaded blocks that starts at <paramref name="block"/> and
        /// writes them to the target in one call. Returns the requested block.
        /// </summary>
        protected virtual object LoadBundle(int block)
        {
            List<object> bundle = new List<object>();
            for (int i = block; i < target.BlockCount && (i == block || !IsLoaded(i)); i++)
            {
                object obj = Read(i);
                if (obj == null) { break; }
                bundle.Add(obj);
            }
            if (bundle.Count == 0) { return null; }
            target.Base.Write(target.ID, block, bundle.Count, bundle);
            return bundle[0];
        }
    }
}
