/*
 * Builds properties view models from models, choosing a registered delegate by the model's exact
 * runtime type.
 */
using System;
using System.Collections.Generic;
using DravoNia.Modeling;
using ValbeVio.Presentation.Interfaces;
using ValbeVio.Presentation.ViewModels;

namespace ValbeVio.Presentation.Support
{
    public class PropertiesViewModelFactory
    {

        private Dictionary<Type, CreatePropertiesViewModel> typeToCreator = new Dictionary<Type, CreatePropertiesViewModel>();

        public void Register<ModelType>(CreatePropertiesViewModel creator)
            where ModelType : IModel
        {
            Type modelType = typeof(ModelType);

            // A null creator is ignored and the first creator registered for a type wins; later
            // ones are dropped.
            if (creator != null && !typeToCreator.ContainsKey(modelType))
            {
                typeToCreator[modelType] = creator;
            }
        }

        public IPropertiesViewModel Create(IModel model)
        {
            if (model == null || !CanCreate(model))
            {
                return null;
            }

            return typeToCreator[model.GetType()](model);
        }

        public bool CanCreate(IModel model)
        {
            // Only the exact runtime type matches, so a subclass of a registered type does not. A
            // null model returns true here, while Create gives null for it.
            return model == null || typeToCreator.ContainsKey(model.GetType());
        }
    }
}
