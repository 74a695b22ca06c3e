using DravoNia.Utility;

namespace ValbeVio.MainGUI.Configuration
{
    /// <summary>
    /// Implemented by settings panels. RefreshSettings loads values into the panel and
    /// ApplySettings writes them back to the global configuration; TrackChanges may be switched off
    /// while refreshing so the reload itself is not counted as a user edit.
    /// </summary>
    public interface IConfigurationPanel
    {
        /// <summary>
        /// Whether or not to track changes. Subordinate components may want
        /// to disable change tracking during refresh, for example.
        /// </summary>
        bool TrackChanges { get; set; }

        /// <summary>
        /// The category path for subordinate configuration components.
        /// </summary>
        string CategoryPath { get; }

        /// <summary>
        /// Called when a component should refresh its settings.
        /// </summary>
        void RefreshSettings();

        /// <summary>
        /// Called when a component should apply its settings to the
        /// global configuration.
        /// </summary>
        void ApplySettings();
    }
}
