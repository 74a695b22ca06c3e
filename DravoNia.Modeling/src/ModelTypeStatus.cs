/*
 * Classifies a type as unknown, non-model, value or object, with root variants.
 */
using System;

namespace DravoNia.Modeling
{
    public enum ModelTypeStatus
    {
        Unknown,
        NonModel,
        NonModelRoot,
        Value,
        Object,
        ObjectRoot,
    };
}
