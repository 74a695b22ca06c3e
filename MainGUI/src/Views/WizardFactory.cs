/*
 * Maps recipe view-model types to delegates that build wizard forms. CreateWizard looks up the
 * model's exact runtime type, so subclasses of a registered type do not match. A null or
 * unregistered model yields null.
 */
using System;
using System.Collections.Generic;
using DravoNia.PlugInConfiguration;
using System.Windows.Forms;
using ValbeVio.Presentation.Interfaces;


namespace ValbeVio.MainGUI.Views
{
    class WizardFactory : IWizardFactory
    {
        private Dictionary<Type, WizardInstantiator> templates = new Dictionary<Type, WizardInstantiator>();

        public WizardFactory()
        { }

        public int TemplateCount { get { return templates.Count; } }

        public void RegisterType<RecipeType>(WizardInstantiator wizardLauncher)
            where RecipeType : IRecipeViewModel
        {
            // Registering the same type twice throws, because Dictionary.Add rejects duplicate
            // keys.
            templates.Add(typeof(RecipeType), wizardLauncher);
        }

        public Form CreateWizard(IRecipeViewModel recipeModel, WizardArgs args)
        {
            if ((recipeModel != null) && IsWizardViewRegistered(recipeModel))
                return templates[recipeModel.GetType()](recipeModel, args);

            return null;
        }

        public bool IsWizardViewRegistered(IRecipeViewModel recipeModel)
        {
            return templates.ContainsKey(recipeModel.GetType());
        }
    }
}
