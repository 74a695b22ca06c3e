/*
 * A threshold and a minimum and maximum cell size for partitioning.
 */
namespace ValbeVio.Presentation.Interfaces {
    public interface IPartitionSettingsViewModel {
        double Threshold { get; set; }
        int CellSizeMin { get; set; }
        int CellSizeMax { get; set; }
    }
}
