/*
 * A simple prompt dialog: PromptText and ResponseText pass straight through to the label and text
 * box declared in XAML, and the button confirms the dialog.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELNEVEL.NAVIS
{
    public partial class PromptWindow : Window
    {
        #region Свойства

        public string PromptText
        {
            get { return this.PromptLabel.Text; }
            set { this.PromptLabel.Text = value; }
        }

        public string ResponseText
        {
            get { return this.ResponseTextBox.Text; }
            set { this.ResponseTextBox.Text = value; }
        }

        #endregion

        #region Конструкторы

        public PromptWindow()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Обработчики

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // In WPF, setting DialogResult is allowed only on a window shown with ShowDialog, and
            // it makes ShowDialog return true.
            this.DialogResult = true;
            this.Close();
        }

        #endregion
    }
}
