/*
 * Supplies display text for UI lists. An extension turns a value into the text of its
 * DescriptionAttribute, falling back to its name, and a list entry pairs a mask image with a label
 * made from mask and channel names.
 */
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;

using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Controls;
using ValbeVio.SVRecognition;
using ValbeVio.SVRecognition.Partition;
using ValbeVio.SVRecognition.PostProcessing;
using ValbeVio.SVRecognition.SoftMatching;
using SVCell.TelmeRen;
using DravoNia.Imaging;

namespace SVCell.TelmeRen
{
    public static class ExtensionMethods
    {
        public static string GetDescription<T>(this T enumerationValue) where T : struct
        {
            var type = enumerationValue.GetType();
            var name = enumerationValue.ToString();
            
            // Looks up the member named by ToString; a combined flags value such as "A, B" or an
            // undefined number matches no member, so the plain ToString text is returned.
            var memInfo = type.GetMember(name);
            if (memInfo != null && memInfo.Length > 0)
            {
                var attrs = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attrs != null && attrs.Length > 0)
                    return ((DescriptionAttribute)attrs[0]).Description;
            }
            return name;
        }
    }

    public class DropDownMaskItem
    {
        private string maskName;
        private string chanName;
        private Image mask;

        public string Name
        {
            get { return maskName + " (" + chanName + ")"; }
        }

        public Image Mask
        {
            get { return mask; }
        }

        /// <summary>
        /// List controls display this text, e.g. mask "M" on channel "C" appears as "M (C)", the
        /// same text that Name returns.
        /// </summary>
        public override string ToString()
        {
            return maskName + " (" + chanName + ")";
        }

        public DropDownMaskItem(string msk, string chan, Image img)
        {
            maskName = msk;
            chanName = chan;
            mask = img;
        }
    }
}
