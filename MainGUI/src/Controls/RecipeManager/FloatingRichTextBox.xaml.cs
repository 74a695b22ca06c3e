/*
 * A floating rich-text editor hosted as a window's content, which returns the user's text and a
 * dialog result. The constructor records whether an empty paragraph should be added, and Loaded
 * then focuses the editor, optionally inserts that break, and resets alignment and character
 * formatting so typing starts plain. CancelCommands swallows the formatting commands, so the text
 * stays unformatted, and the accept and cancel buttons set the parent window's DialogResult before
 * closing it.
 */
namespace ValbeVio.MainGUI.Controls.RecipeManager
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Input;

	/// <summary>
	/// Interaction logic for FloatingRichTextBox.xaml
	/// </summary>
	public partial class FloatingRichTextBox : UserControl
    {       
        /// <summary>
        /// Set once by the constructor and read only in MainControl_Loaded, so the paragraph break
        /// is inserted once the editor has loaded rather than during construction.
        /// </summary>
        bool appendNewLineOnOpen;

        /// <summary>
        /// Registered with an empty-string default, so Text reads "" rather than null until it is
        /// set.
        /// </summary>
        public static DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(FloatingRichTextBox), new FrameworkPropertyMetadata(""));

        public string Text
        {
            get
            {
                return GetValue(TextProperty) as string;
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

		/// <summary>
		/// Initializes the control.
		/// </summary>
		public FloatingRichTextBox(bool addNewLine)
		{
			InitializeComponent();
            this.text.Focus();
            this.appendNewLineOnOpen = addNewLine;
        }



		/// <summary>
		/// Marks the justify, bullet, numbering, font-size, bold, italic, underline,
		/// sub/superscript and left/center/right alignment commands as handled so their routing
		/// ends here, and leaves any other command to continue.
		/// </summary>
		public void CancelCommands(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == EditingCommands.AlignJustify ||
                e.Command == EditingCommands.ToggleBullets ||
                e.Command == EditingCommands.ToggleNumbering ||
                e.Command == EditingCommands.IncreaseFontSize ||
                e.Command == EditingCommands.DecreaseFontSize ||
                e.Command == EditingCommands.ToggleItalic ||
                e.Command == EditingCommands.ToggleSubscript ||
                e.Command == EditingCommands.ToggleSuperscript ||
                e.Command == EditingCommands.ToggleUnderline ||
                e.Command == EditingCommands.ToggleBold ||
                e.Command == EditingCommands.AlignCenter ||
                e.Command == EditingCommands.AlignRight ||
                e.Command == EditingCommands.AlignLeft)
                e.Handled = true;
        }



		/// <summary>
		/// Returns text entered in rich text box control
		/// without trailing invalid symbols.
		/// </summary>
		public string GetText()
		{
			// Only one trailing CRLF pair is removed: "abc\r\n" becomes "abc", while "a\r\n\r\n"
			// becomes "a\r\n".
			string result = this.text.Text;
            if (result.EndsWith("\r\n"))
                result = result.Remove(result.Length - 2);

			return result;
		}

        public string GetNonRtfText()
        {
            // The range spans the whole document, so the result holds every paragraph's plain text
            // with its line breaks and no formatting.
            TextRange range = new TextRange(text.Document.ContentStart, text.Document.ContentEnd);
            return range.Text;
        }

		/// <summary>
		/// Both button handlers assume the control is the direct content of a Window, and any other
		/// parent makes the cast throw.
		/// </summary>
		private void cancelButton_Click(object sender, RoutedEventArgs e)
		{
			( (Window)this.Parent ).DialogResult = false;
			( (Window)this.Parent ).Close();
		}

		private void acceptButton_Click(object sender, RoutedEventArgs e)
		{
			( (Window)this.Parent ).DialogResult = true;
			( (Window)this.Parent ).Close();
		}

        private void MainControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus comes first so the editing commands that follow act at the editor's caret.
            this.text.Focus();
            if (this.appendNewLineOnOpen)
                EditingCommands.EnterParagraphBreak.Execute(null, this.text);

            EditingCommands.AlignLeft.Execute(null, this.text);


            // Clearing weight, style and decorations on the selection makes newly typed text at
            // the caret plain.
            this.text.Selection.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Normal);
            this.text.Selection.ApplyPropertyValue(TextElement.FontStyleProperty, FontStyles.Normal);
            this.text.Selection.ApplyPropertyValue(Inline.TextDecorationsProperty, null);
            this.UpdateToggleButtonState();
            
        }

        private void scrollViewer_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.text.Focus();
        }

        private void UpdateItemCheckedState(ToggleButton button, DependencyProperty formattingProperty, object expectedValue)
        {
        }

        private void UpdateToggleButtonState()
        {
        }

        private void text_SelectionChanged(object sender, RoutedEventArgs e)
        {
            UpdateToggleButtonState();
        }

        private void text_LostFocus(object sender, RoutedEventArgs e)
        {
            // Marking the event handled stops LostFocus from bubbling on to the control's
            // ancestors.
            e.Handled = true;
        }

        private void text_TextChanged_1(object sender, TextChangedEventArgs e)
        {
            UpdateToggleButtonState();
        }

        private void BoldButton_Click(object sender, RoutedEventArgs e)
        {
            this.text.Focus();
        }

        

		/// <summary>
		/// Walks up from the element holding the range start through Inline and Paragraph ancestors
		/// and returns the first value that is non-null and, for a collection, non-empty. For
		/// example, an empty decoration collection on a Run is skipped and the enclosing
		/// Paragraph's value is tried. If the start sits directly in the document, the loop never
		/// runs and null is returned. If the walk runs out, the last value read, possibly an empty
		/// collection, is returned.
		/// </summary>
		private object GetPropertyValue( TextRange textRange, DependencyProperty formattingProperty )
        {
            object value = null;

            TextPointer nav = textRange.Start;

            if( nav != null )
            {
                bool shouldSearch = true;
                DependencyObject formatToInspect = nav.Parent as TextElement;
                while( shouldSearch &&
                       ( formatToInspect is Inline ||
                         formatToInspect is Paragraph ||
                         formatToInspect is TextBlock ) )
                {
                    value = formatToInspect.GetValue( formattingProperty );
                    IEnumerable enumerable = value as IEnumerable;

                    shouldSearch = enumerable == null ? value == null :
                                                        enumerable.Cast<object>().Count() == 0;
                    formatToInspect = formatToInspect is TextElement ? ( (TextElement)formatToInspect ).Parent : null;
                }
            }

            return value;
        }
	}
}
