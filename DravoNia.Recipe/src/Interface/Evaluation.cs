namespace DravoNia.Recipe.Interface
{
    /// <summary>
    /// Specify when the pin could be evaluated
    /// </summary>
    public enum Evaluation
    {
        /// <summary>
        /// Do not reference any pin
        /// </summary>    
        None,

        /// <summary>
        /// Only reference key-value pins
        /// </summary>
        Static,

        /// <summary>
        /// Only reference image * Hard, very rare
        /// </summary>
        RequiresImage,

        /// <summary>
        /// Reference all pins at run time
        /// </summary>
        Run
    }
}
