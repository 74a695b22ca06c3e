using System;

namespace DravoNia.Utility
{
    /// <summary>
    /// The ImmutableAttribute is currently empty, and indicates that the target cannot be changed.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class ImmutableAttribute : Attribute
    {}
}
