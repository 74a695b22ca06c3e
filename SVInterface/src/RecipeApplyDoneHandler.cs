using System.ComponentModel;

namespace ValbeVio.SVInterface
{
    /// <summary>
    /// Raised by SVInterface when the background recipe workers have finished, with their result.
    /// </summary>
    public delegate void RecipeApplyDoneHandler(object sender, RunWorkerCompletedEventArgs e);
}
