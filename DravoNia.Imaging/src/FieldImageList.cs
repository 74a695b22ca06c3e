using System.Collections;
using System.Collections.Generic;
using DravoNia.Modeling;

namespace DravoNia.Imaging
{
    /// <summary>
    /// The channels or the masks of a field. Also looks up any model (IndexOf, Contains), since
    /// callers search it with IModel references.
    /// </summary>
    public class FieldImageList : List<Image>
    {
        public FieldImageList() { }

        public FieldImageList(IEnumerable items)
        {
            if (items != null) foreach (object o in items) Add((Image)o);
        }

        /// <summary>Lists built as plain ArrayLists by loaders become image lists.</summary>
        public static implicit operator FieldImageList(ArrayList list) => new FieldImageList(list);

        public int IndexOf(IModel model) => model is Image ? base.IndexOf((Image)model) : -1;

        public bool Contains(IModel model) => model is Image && base.Contains((Image)model);
    }
}
