using System;

namespace ValbeVio.MainGUI.Utility
{
    /// <summary>
    /// Attaches a written specification to a class (DisplacementPlot carries its own).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class SVSpecAttribute : Attribute
    {
        public string Text { get; private set; }

        public SVSpecAttribute(string text)
        {
            Text = text;
        }
    }
}
