/*
 * Delegate type that builds a properties view model for a given model.
 */
using ValbeVio.Presentation.Interfaces;
using DravoNia.Modeling;

namespace ValbeVio.Presentation.Support {
    public delegate IPropertiesViewModel CreatePropertiesViewModel(IModel model);
}
