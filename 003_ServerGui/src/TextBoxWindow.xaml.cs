/*
 * Shows a modal text prompt: SetText fills the box, and accepting the dialog by button or Enter
 * stores the box's text in responseText and closes with a true result.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace ServerGui
{
    public partial class TextBoxWindow : Window
    {
        public TextBoxWindow()
        {
            InitializeComponent();
        }

        public void SetText(string text)
        {
            ResponseTextBox.Text = text;
            // Selects the whole text so that typing replaces the prefilled value.
            ResponseTextBox.SelectAll();
        } // SetText

        public string responseText { get; set; }

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            // While the dialog is open, DialogResult is normally null, so the null-coalescing
            // default takes the true branch and keeps the typed text.
            switch (DialogResult ?? true)
            {
                case false:
                    responseText = null;
                    DialogResult = false;
                    break;
                case true:
                default:
                    responseText = ResponseTextBox.Text;
                    DialogResult = true;
                    break;
            } // switch
            Close();
        } // btn_Click

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ResponseTextBox.Focus();
            XmlDataProvider xmlData = (XmlDataProvider)FindResource("xmlData");
            xmlData.Refresh();
        } // Window_Loaded

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Enter)
            {
                // Enter reuses the button handler, so it accepts the text the same way a click
                // does.
                btn_Click(sender, new RoutedEventArgs());
            } // if
        } // Window_KeyDown

    } // TextBoxWindow
} // namespace ServerGui
