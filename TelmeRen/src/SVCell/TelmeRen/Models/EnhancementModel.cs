/*
 * Holds an original and a working enhancement recipe with two field lists, and can hand out the
 * teaching set as a new list of cloned fields.
 */
using ValbeVio.SVEnhancement.Recipes;
using DravoNia.Imaging;

namespace SVCell.TelmeRen.Models
{
    class EnhancementModel
    {
        public EnhancementRecipe OriginalRecipe { get; set; }
        public EnhancementRecipe Recipe { get; set; }  // this is the element that really changes

        public FieldList ImageSet { get; set; }
        public FieldList TeachingSet { get; set; }

        public FieldList TeachingSetClone
        {
            get
            {
                FieldList cloneList = new FieldList();
                foreach (Field f in this.TeachingSet.Fields)
                {
                    // Each field is cloned with flags true, false, false; TeachingSet must be set
                    // first, or reading this property throws.
                    cloneList.Add(f.Clone(true, false, false));
                }
                return cloneList;
            }
        }

    }
}
