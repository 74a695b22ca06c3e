namespace System.Windows.Forms
{
    /// <summary>
    /// Part of an item whose bounds are asked for.
    /// </summary>
    [Serializable]
    public enum TreeListViewItemBoundsPortion
    {
        /// <summary> Item bounds including all subitems</summary>
        Entire,   
        /// <summary> Depends on the node position invoke requestd finds 
        /// icon portion of the requested item</summary>       
        Icon,            
        /// <summary> Item bounds not including any subitems</summary>
        Label,
        /// <summary> Item label + icons not including any subitems</summary>
        ItemOnly,
        /// <summary> Depends on the node position invoke requestd finds 
        /// plus or minus sign portion of the requested item</summary>
        PlusMinus        
    }
}
