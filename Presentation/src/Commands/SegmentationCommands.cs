/*
 * Holds shared Prism composite commands for the segmentation and preview actions, each one a
 * single static instance that invokes every command registered with it. Other code attaches child
 * commands to them and detaches them again, as the partition presenter does with the preview pair.
 */
using Microsoft.Practices.Prism.Commands;

namespace ValbeVio.Presentation.Commands
{
    public static class SegmentationCommands
    {
        public static CompositeCommand TeachImageCommand = new CompositeCommand();
        public static CompositeCommand SaveCommand = new CompositeCommand();
        public static CompositeCommand ApplyCommand = new CompositeCommand();
    }

    /// <summary>
    /// Exposes the shared static commands as instance properties, so a view can reach them through
    /// an ordinary binding path. Every proxy instance returns the same objects.
    /// </summary>
    public class SegmentationCommandsProxy
    {
        public CompositeCommand TeachImageCommand
        {
            get { return SegmentationCommands.TeachImageCommand; }
        }
        public CompositeCommand SaveCommand
        {
            get { return SegmentationCommands.SaveCommand; }
        }
        public CompositeCommand ApplyCommand
        {
            get { return SegmentationCommands.ApplyCommand; }
        }
    }
    public static class PreviewCommands
    {
        public static CompositeCommand CloseCommand = new CompositeCommand();
        public static CompositeCommand UpdateCommand = new CompositeCommand();
    }

    public class PreviewCommandsProxy
    {
        public CompositeCommand CloseCommand
        {
            get { return PreviewCommands.CloseCommand; }
        }
        public CompositeCommand UpdateCommand
        {
            get { return PreviewCommands.UpdateCommand; }
        }
    }
}
