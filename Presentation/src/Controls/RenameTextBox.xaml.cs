/*
 * Provides an in-place rename box. DoRename enters renaming mode and focuses and selects the inner
 * text box. Return clears the mode only when the text is valid, and Escape writes the bound Text
 * back into the box. On focus loss, valid text is trimmed and pushed to the inner binding's
 * source, while invalid text pulls focus back or is reverted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace ValbeVio.Presentation.Controls
{
    /// <summary>
    /// Interaction logic for RenameTextBox.xaml
    /// </summary>
    public partial class RenameTextBox : UserControl
    {
        /// <summary>
        /// Only this class holds the key, so others can read or trigger on IsRenaming but only this
        /// class can set it.
        /// </summary>
        private static readonly DependencyPropertyKey IsRenamingPropertyKey = DependencyProperty.RegisterReadOnly("IsRenaming", typeof(bool), typeof(RenameTextBox), new UIPropertyMetadata(false));
        public static readonly DependencyProperty IsRenamingProperty = IsRenamingPropertyKey.DependencyProperty;

        public bool IsRenaming
        {
            get { return (bool)GetValue(IsRenamingProperty); }
            private set { SetValue(IsRenamingPropertyKey, value); }
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(String), typeof(RenameTextBox), new FrameworkPropertyMetadata(String.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public String Text
        {
            get { return (String)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// The default array is created once at registration and shared by every instance that
        /// keeps the default.
        /// </summary>
        public static readonly DependencyProperty InvalidCharactersProperty = DependencyProperty.Register("InvalidCharacters", typeof(IEnumerable<Char>), typeof(RenameTextBox), new UIPropertyMetadata(System.IO.Path.GetInvalidFileNameChars()));
        public IEnumerable<Char> InvalidCharacters
        {
            get { return (IEnumerable<Char>)GetValue(InvalidCharactersProperty); }
            set { SetValue(InvalidCharactersProperty, value); }
        }

        public RenameTextBox()
        {
            InitializeComponent();
        }

        public void DoRename()
        {
            // The flag is raised before focus is tried and cleared again if Focus fails, so the
            // control never stays in renaming mode without keyboard focus.
            IsRenaming = true;

            if (!InputName.Focus())
            {
                IsRenaming = false;
                return;
            }

            InputName.SelectAll();
        }

        private void InputName_KeyDown(object sender, KeyEventArgs e)
        {
            var inputName = sender as TextBox;
            switch (e.Key)
            {
                case Key.Return:
                    if (isValidText(inputName.Text)) IsRenaming = false;
                    break;
                case Key.Escape:
                    inputName.SetValue(TextBox.TextProperty, Text);
                    IsRenaming = false;
                    break;
            }
        }

        private void InputName_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var inputName = sender as TextBox;
            // For invalid text, regaining focus keeps the user editing. When focus cannot be
            // regained, the box reverts to Text and leaves renaming.
            if (!isValidText(inputName.Text))
            {
                if (inputName.Focus()) return;
                inputName.SetValue(TextBox.TextProperty, Text);
                IsRenaming = false;
                return;
            }
            // Trimming turns "  scan 1 " into "scan 1", and whitespace-only input becomes empty,
            // which still passes validation.
            inputName.SetValue(TextBox.TextProperty, inputName.Text.Trim());
            var binding = inputName.GetBindingExpression(TextBox.TextProperty);
            binding.UpdateSource();
            IsRenaming = false;
        }

        private bool isValidText(String text)
        {
            // A null InvalidCharacters counts as no forbidden characters. With the default set,
            // text such as "a:b" is rejected, while empty text is always accepted because the loop
            // never runs.
            var invalid_chars = new HashSet<char>(InvalidCharacters ?? "");
            foreach (Char ch in text)
                if (invalid_chars.Contains(ch))
                    return false;
            return true;
        }

        private void InputName_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }
    }
}
