/*
 * Code-behind for the grid where shortcuts are edited. The key handler writes the pressed key into
 * the cell's TextBox and turns Escape into a cancel and Return into a commit. GotFocus saves the
 * previous text, and LostFocus then restores it on cancel or rejects a shortcut that another row
 * already uses.
 */
namespace WELNEVEL.NAVIS
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Input;
    using WELNEVEL.SystemEx;

    public partial class ShortcutPropertiesUI : UserControl
    {
        /// <summary>
        /// The text the box had when it gained focus; LostFocus restores it after a cancel or a
        /// duplicate.
        /// </summary>
        private string _oldShortcut;
        /// <summary>
        /// Set by Escape and cleared by each later key press in a TextBox; LostFocus reads it.
        /// </summary>
        private bool _canceled;

        public ShortcutPropertiesUI()
        {
            this.InitializeComponent();
        }

        private void ShortcutTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Every key is marked handled, so typed characters never reach the TextBox by
            // themselves and only this handler sets its text.
            e.Handled = true;
            if (sender is TextBox)
            {
                this._canceled = false;
                switch (e.Key)
                {
                    // Key.System arrives when Alt is involved; it leaves the text unchanged.
                    case Key.System:
                        break;

                    case Key.Escape:
                        this._canceled = true;
                        this.shortcutDataGrid.CancelEdit();
                        break;

                    case Key.Return:
                        this.shortcutDataGrid.CommitEdit();
                        break;

                    case Key.Back:
                        (sender as TextBox).Text = string.Empty;
                        break;

                    default:
                        (sender as TextBox).Text = KeyboardHook.KeysToString(e.Key);
                        break;
                }
            }
        }

        private void ShortcutTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            this._oldShortcut = (sender as TextBox).Text;
        }

        private void ShortcutTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // The collection that ShortcutProperties sets as DataContext. The as cast gives null
            // for any other DataContext.
            var datacontext = this.DataContext as System.Collections.ObjectModel.ObservableCollection<ShortcutProperties.ShortcutMap>;
            if (sender is TextBox)
            {
                if (this._canceled)
                {
                    (sender as TextBox).Text = this._oldShortcut;
                }
                else
                {
                    // Whitespace-only input is stored as an empty string, which clears the
                    // shortcut.
                    if (string.IsNullOrWhiteSpace((sender as TextBox).Text))
                    {
                        (sender as TextBox).Text = string.Empty;
                    }
                    else
                    {
                        // A match in any other row counts as a duplicate: the box reverts to its
                        // previous shortcut and a localized message is shown.
                        if (datacontext.Where(sm => sm != (sender as TextBox).DataContext && sm.Shortcut == (sender as TextBox).Text).Count() > 0)
                        {
                            (sender as TextBox).Text = this._oldShortcut;
                            // The text is localised through ATranslator for TH with the key shown.
                            MessageBox.Show(WELNEVEL.SystemEx.Localization.ATranslator<TH>.Localise("shortcuts_duplicit_shortcut"));
                        }
                    }
                }
            }
        }

        private void ShortcutTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            // The box takes focus as soon as it loads, so key presses go to it at once.
            if (sender is TextBox)
            {
                (sender as TextBox).Focus();
            }
        }
    }
}
