/*
 * Declares wizard actions: applying a recipe to a job controller, updating the active FOV index,
 * adding a teaching Field, removing a teaching index, and finishing.
 */
using DravoNia.Imaging;
using DravoNia.Recipe;
using DravoNia.Utility;


namespace ValbeVio.SVRecognition.Wizards
{
    public interface IWizardActions
    {
        bool ApplyRecipe(IJobController controller);

        void UpdateActiveFovIndex(int index);

        void RemoveTeachingIndex(int index);

        void AddTeachingIndex(Field fov);

        void WizardFinished();
    }
}
