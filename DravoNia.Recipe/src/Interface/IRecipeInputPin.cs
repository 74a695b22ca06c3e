/*
 * Adds a settable Guid ExternalKey to IRecipePin, alongside its read-only InternalKey.
 */
using System;

namespace DravoNia.Recipe.Interface
{
    public interface IRecipeInputPin:IRecipePin
    {
        Guid ExternalKey { get; set; }       
    }
}
