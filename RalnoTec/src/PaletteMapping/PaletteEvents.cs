namespace ValbeVio.RalnoTec.PaletteMapping
{
    /// <summary>Raised by PaletteMapper when grey levels take a new colour.</summary>
    public delegate void ColorsChangedEventHandler(object sender, PaletteEventArgs e);

    /// <summary>Raised by PaletteMapper when grey levels are clicked.</summary>
    public delegate void SelectionChangedEventHandler(object sender, SelectionEventArgs e);
}
