namespace ValbeVio.MainGUI.Views.Imaging
{
    /// <summary>
    /// What to do when a requested image frame does not exist.
    /// </summary>
    public enum OnMissing
    {
        Throw,              // throw an exception
        ReturnNull,         // return null image
        ReturnBlank,        // return a blank, deficient image (1x1 pixel, or an image of the correct channel/z-size but 1x1 pixel dims
        DrawSpecial         // draw something to indicate missing frame
    }
}
