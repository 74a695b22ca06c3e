using System;

namespace ValbeVio.MainGUI.Modules
{
    /// <summary>
    /// Marks a module class with its display name. SVModule reads Name and TopLevel by
    /// reflection; a module is top level unless TopLevel is set to false.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class ModuleAttribute : Attribute
    {
        private string name;
        private bool topLevel = true;

        public ModuleAttribute(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return name; }
        }

        public bool TopLevel
        {
            get { return topLevel; }
            set { topLevel = value; }
        }
    }
}
