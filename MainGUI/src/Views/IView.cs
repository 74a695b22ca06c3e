namespace ValbeVio.MainGUI.Views
{
    /// <summary>
    /// Contract for a view bound to a model; callers refresh it through UpdateView rather than
    /// relying on property change notifications.
    /// </summary>
    public interface IView
    {
        DravoNia.Modeling.IModel Model { get; set; }

        System.Windows.Forms.Form ContainerForm { get; }

        bool Visible { get; set; }
        bool Selected { get;set; }
        /// <summary>
        /// Views update such as those that depend on an external but shared data value
        /// should manually call this update function to refresh visuals
        /// directly so to avoid subscribing to updates from properties when
        /// those properties are not itself.
        /// </summary>
        void UpdateView();
        /// <summary>
        /// Closes the view; Visible and Selected carry its display state until then.
        /// </summary>
        void Close();
    }
}
