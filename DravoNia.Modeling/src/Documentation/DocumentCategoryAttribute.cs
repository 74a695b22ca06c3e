/*
 * Attribute for fields that holds a name, an optional summary and a categories string that
 * defaults to empty.
 */
using System;

namespace DravoNia.Modeling.Documentation
{
    [AttributeUsage(AttributeTargets.Field)]
    public class DocumentCategoryAttribute : Attribute
    {
        public String Name;
        public String Summary;
        public String Categories = "";

        public DocumentCategoryAttribute(String name)
        {
            this.Name = name;
        }
    }
}
