/*
 * Gives the main window a title that can be set.
 */
namespace ValbeVio.Presentation.Interfaces
{
    public interface IMainWindowViewModel
    {
        string Title { get; set; }
    }
}
