/*
 * Carries the teaching FieldList for a wizard. It is assigned once in the constructor and is
 * read-only from outside.
 */
using DravoNia.Imaging;

namespace ValbeVio.Presentation.Interfaces
{
    public class WizardArgs
    {

        #region Properties
        public FieldList TeachingSet { get; private set; }

        #endregion

        #region Constructors

        public WizardArgs(FieldList teaching)
        {
            this.TeachingSet = teaching;
        }

        #endregion
    }
}
