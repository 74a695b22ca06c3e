using System;

namespace ValbeVio.MainGUI
{
    /// <summary>
    /// Type to represent the collection of components used to brand the product.
    /// </summary>
    public enum ProductBranding
    {
        /// <summary>
        /// Product represents ZenraDex components.
        /// </summary>
        ZenraDex,

        /// <summary>
        /// Product represents Bellerio components.
        /// </summary>
        Bellerio,

        /// <summary>
        /// Product is geneneric.
        /// </summary>
        Other,
        Core,
        CytoCell,
        Fleet,
        Melteza
    }
}
