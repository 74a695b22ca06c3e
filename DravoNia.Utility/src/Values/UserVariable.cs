/*
 * Holds a named user variable as a type tag and a string value, and copies it field by field
 * through a copy constructor that Clone reuses.
 */
using System;
using System.Drawing.Design;
using System.Windows;

namespace DravoNia.Utility.Values
{
    public class UserVariable : ICloneable
    {
        public enum UserVariableType
        {
            Expression = 0,
            FieldMeasure,
            Boolean
        }

        public string Name
        {
            get;
            set;
        }

        public UserVariableType Type
        {
            get;
            set;
        }

        public string Value
        {
            get;
            set;
        }

        public UserVariable()
        {
            this.Name = string.Empty;
            this.Type = UserVariableType.Expression;
            this.Value = string.Empty;
        }

        /// <summary>
        /// A null copy throws on its first read; otherwise all three properties are copied.
        /// </summary>
        public UserVariable(UserVariable copy)
        {
            this.Name = copy.Name;
            this.Type = copy.Type;
            this.Value = copy.Value;
        }

        public override string ToString()
        {
            // Only Value is returned, so a displayed variable shows neither its Name nor its Type.
            return this.Value;
        }

        #region ICloneable Members

        public object Clone()
        {
            return new UserVariable(this);
        }

        #endregion
    }
}
