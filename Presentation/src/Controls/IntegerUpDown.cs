namespace ValbeVio.Presentation.Controls
{
    /// <summary>
    /// The toolkit's integer up/down box under this assembly's controls namespace, where XAML
    /// sets its step as IncrementStep.
    /// </summary>
    public class IntegerUpDown : Microsoft.Windows.Controls.IntegerUpDown
    {
        public int IncrementStep
        {
            get { return Increment; }
            set { Increment = value; }
        }
    }
}
