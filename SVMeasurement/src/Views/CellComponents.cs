/*
 * Bit flags for parts of a cell; Cell combines the four lowest bits (15), and Background and Empty
 * both equal 0.
 */
using System;

namespace ValbeVio.SVMeasurement.Views
{
    [Flags]
    public enum CellComponents
    {
        Background = 0,
        Empty = Background,
        Nucleus = 1,
        Bodies = 2,
        Cytoplasm = 4,
        Boundary = 8,
        Cell = Nucleus | Bodies | Cytoplasm | Boundary,
        Neighbor = 16
    }
}
