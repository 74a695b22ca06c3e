using System;
using DravoNia.Imaging;

namespace ValbeVio.MainGUI.ViewModels
{
    /// <summary>
    /// A frame (z, t) of a field's mask that was edited and needs measuring again; the gallery view model
    /// keeps the list (EditedTimeframes). Two entries are equal when field, mask, t and z are.
    /// </summary>
    public class EditedTimeframe : IEquatable<EditedTimeframe>
    {
        public EditedTimeframe(Field field, Guid maskID, int t, int z)
        {
            Field = field;
            MaskID = maskID;
            T = t;
            Z = z;
        }

        public Field Field { get; private set; }

        public Guid MaskID { get; private set; }

        public int T { get; private set; }

        public int Z { get; private set; }

        public bool Equals(EditedTimeframe other)
        {
            return other != null && ReferenceEquals(Field, other.Field) && MaskID == other.MaskID && T == other.T && Z == other.Z;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as EditedTimeframe);
        }

        public override int GetHashCode()
        {
            return ((Field == null ? 0 : Field.GetHashCode()) * 31 + MaskID.GetHashCode()) * 31 + T * 7 + Z;
        }
    }
}
