/*
 * Exposes the BinLayoutMode enum's values as a list through the generic EnumListConverter.
 */
using DravoNia.Imaging;
using ValbeVio.MainGUI.Utility;

namespace ValbeVio.MainGUI.Plots {
  public class BinLayoutModeConverter:EnumListConverter<BinLayoutMode> {
  }
}
