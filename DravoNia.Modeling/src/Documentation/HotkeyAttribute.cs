/*
 * Attribute that records a console key with optional modifiers, a description and a source, and
 * renders them as readable text. Equality compares the description, key and modifiers.
 */
using System;
using System.Text;

namespace DravoNia.Modeling.Documentation
{
    /// <summary>
    /// AllowMultiple lets one class, struct or method list several hotkeys.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class|AttributeTargets.Struct|AttributeTargets.Method,AllowMultiple=true)]
    public class HotkeyAttribute : Attribute
    {
        public ConsoleModifiers Modifiers;
        public ConsoleKey       Key;
        public String           Description;
        public String Source;

        public HotkeyAttribute(ConsoleKey key, ConsoleModifiers modifiers = 0, String description = "", String source = "")
        {
            this.Modifiers = modifiers;
            this.Key = key;
            this.Description = description;
            this.Source = source;
        }

        /// <summary>
        /// Modifiers are always written in the order Ctrl, Alt, Shift. Example: Control|Shift with
        /// ConsoleKey.S gives "Ctrl + Shift + S".
        /// </summary>
        public String RenderedKeyCombo
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                if ((Modifiers & ConsoleModifiers.Control) != 0) sb.Append("Ctrl + ");
                if ((Modifiers & ConsoleModifiers.Alt) != 0) sb.Append("Alt + ");
                if ((Modifiers & ConsoleModifiers.Shift) != 0) sb.Append("Shift + ");
                sb.Append(Key.ToString());
                return sb.ToString();
            }
        }

        /// <summary>
        /// Produces the combo and the description, such as "Alt + F4 - Close". An empty description
        /// leaves a trailing " - ".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(RenderedKeyCombo);
            sb.Append(" - ");
            sb.Append(Description);
            return sb.ToString();
        }

        /// <summary>
        /// Source is not compared, so two hotkeys that differ only in source count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is HotkeyAttribute)
            {
                HotkeyAttribute att = (HotkeyAttribute)obj;
                return String.Equals(Description, att.Description) &&
                    Key == att.Key &&
                       Modifiers == att.Modifiers;
            }
            return false;
        }

    }
}
