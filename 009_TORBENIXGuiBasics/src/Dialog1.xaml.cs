/*
 * Shows a modal WPF message dialog with a title, plain or RTF content, an icon, one or two
 * localized buttons, an optional selectable list and an optional checkbox. The static ShowDialog
 * helpers run on the application dispatcher, build the window, block until it closes and return
 * its DialogResult. Every public constructor chains to the private one and then calls _init, which
 * loads the XAML, positions the window, fills the content and sets up buttons, icon, list and font
 * styles in that order. RTF content is first rewritten by ConvertRichTextToRealRTF and then loaded
 * into a FlowDocument. A plain-text append is the fallback if that fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Utils;
using Calrizo;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace TORBENIX.GuiBasics
{
    /// <summary>
    /// One row of the optional dialog list; Dialog.Key returns the selected row's Key, and
    /// IsClickable decides whether the primary button is enabled while that row is selected.
    /// </summary>
    public class DialogListElement
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DialogListElement(int key, string displayName, bool isClickable)
        {
            this.Key = key;
            this.DisplayName = displayName;
            this.IsClickable = isClickable;
        }

        public Int32 Key { get; set; }
        public String DisplayName { get; set; }
        public Boolean IsClickable { get; set; }
    }

    /// <summary>
    /// Typed list passed to the list constructor and bound directly as the ListBox ItemsSource.
    /// </summary>
    public class DialogList : List<DialogListElement>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DialogList()
            : base()
        {
        }
    }

	/// <summary>
	/// Interaktionslogik für Dialog.xaml
	/// </summary>
	public partial class Dialog : Window
    {
        public enum Icon { None, Question, Warning, Error, Info, Success }
        public enum ButtonType { OkCancel, Ok, YesNo, Cancel }

        private int _key;

        /// <summary>
        /// Public constructors chain here first, so every instance still goes through _init, which
        /// calls InitializeComponent.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Dialog()
        { 
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Dialog(string title, string content, Icon icon, ButtonType buttonType, List<string> buttonText)
            : this()
        {
            this._init(title, content, icon, buttonType, buttonText, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Dialog(string title, string content, Icon icon)
            : this()
        {
            this._init(title, content, icon, ButtonType.OkCancel, null, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Dialog(string title, string content, DialogList list)
            : this()
        {
            // The list variant always uses no icon and OK/Cancel buttons; the list is shown only
            // because it is non-null.
            this._init(title, content, Icon.None, ButtonType.OkCancel, null, list);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Dialog(string title, string content, Icon icon, ButtonType buttonType)
            : this()
        {
            this._init(title, content, icon, buttonType, null, null);
        }

        /// <summary>
        /// Shared by all dialogs for centering; it stays null until MainWindow is assigned, and
        /// then no positioning is done.
        /// </summary>
        public static Window _mainWindow;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ShowDialog(string title, string content, Icon icon, ButtonType buttonType, List<string> buttonText)
        {
            bool result = false;
            // Invoke is synchronous, so the caller waits until the modal dialog closes; result is
            // written inside the delegate and read afterwards.
            Helpers.AppDispatcher.Invoke(delegate()
            {
                Dialog dlg = new Dialog(title, content, icon, buttonType, buttonText);
                dlg.ShowDialog();
                // Value is read directly, so this relies on ShowDialog having left DialogResult
                // set to true or false.
                result = dlg.DialogResult.Value;
            });

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ShowDialog(string title, string content, Icon icon)
        {
            bool result = false;
            Helpers.AppDispatcher.Invoke(delegate()
            {
                Dialog dlg = new Dialog(title, content, icon);
                dlg.ShowDialog();
                result = dlg.DialogResult.Value;
            });

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ShowDialog(string title, string content, Icon icon, ButtonType buttonType)
        {
            bool result = false;
            Helpers.AppDispatcher.Invoke(delegate()
            {
                Dialog dlg = new Dialog(title, content, icon, buttonType);
                dlg.ShowDialog();
                result = dlg.DialogResult.Value;
            });

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UseLessTransparenz()
        {
            this.Opacity = 0.93;
        }

        /// <summary>
        /// Handle clicks on link elements
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Passes the link's URI string to Process.Start, which opens it with the program the
            // system associates with that URI.
            Process.Start(e.Uri.ToString());
        }

        #region RTF Support
        /// <summary>
        /// Checks if a given string is a RTF string
        /// </summary>
        /// <param name="text">The text to be checked</param>
        /// <returns>Returns True if the text is in RTF format, else returns False</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsRichText(string text)
        {
            bool result = false;
            if (string.IsNullOrEmpty(text) == false)
            {
                // Multiline lets ^ match at the start of any line, so text is treated as RTF if
                // any line of it, after trimming the ends, begins with "{\".
                RegexOptions options = RegexOptions.Singleline | RegexOptions.Multiline |
                                       RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
                // The group (\.)* may match zero times, so in effect the pattern needs only a line
                // that starts with an opening brace followed by a backslash.
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("^{\\\\(\\.)*", options);
                result = regex.IsMatch(text.Trim());
            }

            return result;
        }

        /// <summary>
        /// Converts a char to its UTF-32 Unicode character value
        /// </summary>
        /// <param name="character">The char to convert</param>
        /// <returns>Returns the UTF-32 character code (UCS-4)</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int get_char_code(char character)
        {
            // convert the char to its UTF-32 Unicode character value
            UTF32Encoding encoding = new UTF32Encoding();
            // UTF32Encoding defaults to little-endian without a BOM, so GetBytes yields exactly
            // four bytes for a BMP char; for 'A' they are 41 00 00 00.
            byte[] fourBytes = encoding.GetBytes(Convert.ToString(character));
            // Reads those four bytes as a little-endian Int32, so 'A' gives 65.
            int code = BitConverter.ToInt32(fourBytes, 0);

            return code;
        }
        /// <summary>
        /// Converts the InkRTF to real RTF
        /// </summary>
        /// <param name="text">Ink RTF Text</param>
        /// <returns>Converted Text</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ConvertRichTextToRealRTF(string text)
        {
            // Null or empty input returns the empty string instead of null.
            string result = "";
            if (string.IsNullOrEmpty(text) == false)
            {
                // handle unicode characters for tab and others, see RTF specifications
                // normally a char is stored as UTF-16 for UNICODE, but on RTF it is UTF-32
                int position = -1;
                int last_used_position = 0;
                while (true)
                {
                    // Searching from position + 1 moves past the previous hit; the first pass
                    // starts at index 0 because position begins at -1.
                    position = text.IndexOf("\\u", position + 1);
                    if (position == -1)
                    {
                        break;
                    }

                    // first backslash
                    result += text.Substring(last_used_position, position - last_used_position);

                    int temp_pos = position + 2;

                    string first_number = "";
                    while (temp_pos < text.Length)
                    {
                        char character = text[temp_pos];
                        if (Char.IsNumber(character) == true)
                        {
                            first_number += character;
                            temp_pos++;
                        }
                        else
                        {
                            break;
                        }
                    }

                    // other control words starting with \u are kept as they are
                    if (first_number.Length == 0)
                    {
                        // Keeps the slice start at this backslash, so the control word is copied
                        // unchanged with the next slice or with the rest at the end.
                        last_used_position = position;
                        continue;
                    }

                    // after this is always a space eventually actually always ' ?' one opt
                    if (text.Length - 1 >= temp_pos)
                    {
                        temp_pos++;
                        if (text.Length - 1 >= temp_pos)
                        {
                            if (text[temp_pos] == '?')
                            {
                                temp_pos++;
                            }
                        }
                    }

                    result += "\\uc2\\u" + Convert.ToString(first_number) + "?";                        
                    last_used_position = temp_pos;
                }

                // add rest
                if (last_used_position < text.Length)
                {
                    result += text.Substring(last_used_position, text.Length - last_used_position);
                }

            }
            return result;
        }
        #endregion

        /// <summary>
        /// Assigns the window used for centering; null clears it, which turns positioning off for
        /// later dialogs.
        /// </summary>
        public static Window MainWindow { [MethodImpl(MethodImplOptions.NoInlining)] set { if (value != null) _mainWindow = value; else _mainWindow = null; } }
        /// <summary>
        /// Initalisiert das Objekt
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void _init(string title, string content, Icon icon, ButtonType buttonType, List<string> buttonText, DialogList list)
        {
            // Must run first because every step below uses the named XAML elements.
            InitializeComponent();

            if (_mainWindow != null)
            {
                // Centers horizontally on the main window, capped at the work area width minus
                // this window's ActualWidth. Example: main Left 100, Width 800, dialog Width 400
                // gives 100 + 400 - 200 = 300.
                this.Left = Math.Min(_mainWindow.Left + (_mainWindow.Width / 2) - (this.Width / 2), SystemParameters.WorkArea.Width - this.ActualWidth);
                this.Top = Math.Min(_mainWindow.Top + (_mainWindow.Height / 2) - (this.Height / 2), SystemParameters.WorkArea.Height - this.ActualHeight);
            }


            this.Title = title;

			// Any exception while parsing or applying RTF ends in the catch below, which shows the
			// unconverted content as plain text.
			try
			{
				// fix for the formatting of the content
				if ((content != null) && (IsRichText(content) == true))
				{
					string original_content = content; 
					System.Windows.Documents.FlowDocument doc = new System.Windows.Documents.FlowDocument();

					// get RichText
					content = ConvertRichTextToRealRTF(content);
					// save RichText on Object
					doc.Background = this.TextBoxContent.Background;
					// The converted RTF string is encoded as UTF-8 and loaded through a
					// MemoryStream, because TextRange.Load reads from a stream in the given
					// format.
					System.IO.MemoryStream rtfMemoryStream = new System.IO.MemoryStream(new UTF8Encoding().GetBytes(content));
					TextRange sourceRange = new System.Windows.Documents.TextRange(doc.ContentStart, doc.ContentEnd);
					sourceRange.Load(rtfMemoryStream, DataFormats.Rtf);
					this.TextBoxContent.Document = doc;

                    // Checks for a {\*\listtext ...} group. The .* is greedy and does not cross
                    // newlines, so one match can extend to the last word character followed by '}'
                    // on the same line.
                    if (Regex.IsMatch(content, "{\\*\\\\listtext(.*)(\\w)}") == true)
					{
						// Only the first match is removed from the converted RTF before it is
						// loaded again.
						content = content.Replace(Regex.Match(content, "{\\*\\\\listtext(.*)(\\w)}").Value, "");

						// Builds the displayed text from the unconverted input by removing fixed
						// RTF header, color table, paragraph, list-text and tab/font fragments.
						// Anything not matched exactly stays in the text.
						string text = original_content.Replace("{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1033{\\fonttbl{\\f0\\fswiss\\fcharset0 Arial;}}\r\n{\\colortbl ;\\red0\\green0\\blue0;}\r\n\\viewkind4\\uc1\\pard\\tx720\\f0\\fs20", "");
						text = text.Replace("{\\colortbl ;\\red0\\green0\\blue0;}", "");
						text = text.Replace("\\viewkind4\\uc1\\pard", "");
						text = text.Replace("{\\*\\listtext \\'b7}", "");
						text = text.Replace("\\tx720\\f0\\fs20", "");

						System.IO.MemoryStream rtfMemoryStream2 = new System.IO.MemoryStream(new UTF8Encoding().GetBytes(content));
						TextRange sourceRange2 = new System.Windows.Documents.TextRange(doc.ContentStart, doc.ContentEnd);

						// Loading into the full document range replaces what the first Load
						// inserted.
						sourceRange2.Load(rtfMemoryStream2, DataFormats.Rtf);
						this.TextBoxContent.Document = doc;

						TextRange range3 = new TextRange(this.TextBoxContent.Document.ContentStart, this.TextBoxContent.Document.ContentEnd);

						if (text.StartsWith("\n-"))
							text = text.Remove(0, 2);

						// Setting Text replaces the whole document with the stripped string, so
						// the RTF just loaded serves only as the base the plain text is put on.
						range3.Text = text;

						// Size 14 and black are applied to the whole range after the text is set,
						// because the replaced text does not keep RTF formatting.
						range3.ApplyPropertyValue(TextElement.FontSizeProperty, 14.0);
						range3.ApplyPropertyValue(System.Windows.Controls.TextBlock.ForegroundProperty, System.Windows.Media.Brushes.Black);

					}
                    else
					{
						// True when the original has no carriage return, or has any line feed;
						// content with \r but no \n keeps the first load without the 14pt black
						// styling.
						if (Regex.IsMatch(original_content, "\r") == false || Regex.IsMatch(original_content, "\n"))
						{
							System.IO.MemoryStream rtfMemoryStream2 = new System.IO.MemoryStream(new UTF8Encoding().GetBytes(content));
							TextRange sourceRange2 = new System.Windows.Documents.TextRange(doc.ContentStart, doc.ContentEnd);
							sourceRange2.Load(rtfMemoryStream2, DataFormats.Rtf);
							this.TextBoxContent.Document = doc;

							TextRange range3 = new TextRange(this.TextBoxContent.Document.ContentStart, this.TextBoxContent.Document.ContentEnd);
							range3.ApplyPropertyValue(TextElement.FontSizeProperty, 14.0);
							range3.ApplyPropertyValue(System.Windows.Controls.TextBlock.ForegroundProperty, System.Windows.Media.Brushes.Black);
						}
					}
				}
				else
				{
					// no special text, just set it
                    if (content != null && content.Length != 0)
						this.TextBoxContent.AppendText(content);
				}
			}
			catch (Exception ex)
			{
				// no special text, just set it
				if (content != null && content.Length != 0)
					this.TextBoxContent.AppendText(content);
			}

			// The default branch is reached only by values outside the enum and matches OkCancel.
			switch (buttonType)
			{
				case ButtonType.OkCancel:
					this.ButtonPrimary.Content = GuiBasics.Localize.Term("global_ok");
					this.ButtonSecondary.Content = GuiBasics.Localize.Term("global_cancel");
					break;
				case ButtonType.Ok:
					this.ButtonPrimary.Content = GuiBasics.Localize.Term("global_ok");
					// Ok and Cancel hide the secondary button, so the dialog can only be closed
					// with a true result through the buttons.
					this.ButtonSecondary.Visibility = Visibility.Hidden;
					break;
				case ButtonType.YesNo:
					this.ButtonPrimary.Content = GuiBasics.Localize.Term("global_yes");
					this.ButtonSecondary.Content = GuiBasics.Localize.Term("global_no");
					break;
				case ButtonType.Cancel:
					this.ButtonPrimary.Content = GuiBasics.Localize.Term("global_cancel");
					this.ButtonSecondary.Visibility = Visibility.Hidden;
					break;
				default:
					this.ButtonPrimary.Content = GuiBasics.Localize.Term("global_ok");
					this.ButtonSecondary.Content = GuiBasics.Localize.Term("global_cancel");
					break;
			}

			// Custom labels override the localized ones: index 0 labels the primary button, index
			// 1 the secondary button. Extra entries are ignored, and visibility is not changed.
			if (buttonText != null && buttonText.Count > 0)
			{
				if (buttonText.Count >= 1)
					this.ButtonPrimary.Content = buttonText[0];
				if (buttonText.Count >= 2)
					this.ButtonSecondary.Content = buttonText[1];
			}

			// Each enum value loads a pack image from the GuiBasics assembly; a value outside the
			// enum leaves IconBox as set in XAML.
			switch (icon)
			{
                case Icon.None:
                    this.IconBox.Source = new BitmapImage(new Uri("GuiBasics;component/ImagesPvCloud/application-x-executable.png", System.UriKind.RelativeOrAbsolute));
                    break;
				case Icon.Question:
					this.IconBox.Source = new BitmapImage(new Uri("GuiBasics;component/Images/help-browser.png", System.UriKind.RelativeOrAbsolute));
					break;
				case Icon.Warning:
					this.IconBox.Source = new BitmapImage(new Uri("GuiBasics;component/Images/dialog-warning.png", System.UriKind.RelativeOrAbsolute));
					break;
				case Icon.Error:
					this.IconBox.Source = new BitmapImage(new Uri("GuiBasics;component/Images/dialog-error.png", System.UriKind.RelativeOrAbsolute));
					break;
				case Icon.Info:
					this.IconBox.Source = new BitmapImage(new Uri("GuiBasics;component/Images/dialog-information.png", System.UriKind.RelativeOrAbsolute));
					break;
				case Icon.Success:
					this.IconBox.Source = new BitmapImage(new Uri("GuiBasics;component/Images/success.png", System.UriKind.RelativeOrAbsolute));
					break;
			}

			// Without a list the ListBox stays as set in XAML. With one, Key and the selection
			// handler below take effect.
			if (list != null)
			{
				this.ListOfElements.ItemsSource = list;
				this.ListOfElements.Visibility = Visibility.Visible;
			}

			// fix content style
            if (this.GetType() != typeof(AlertDialogForm))
            {
				TextBoxTitle.FontWeight = FontWeights.Bold;
				TextBoxTitle.FontSize = 14;
				TextBoxContent.FontSize = 14;
				this.ButtonPrimary.FontWeight = FontWeights.Bold;
				this.ButtonSecondary.FontWeight = FontWeights.Bold;
			}
			else
			{
				TextBoxTitle.FontWeight = FontWeights.Bold;
				TextBoxTitle.FontSize = 14;
				TextBoxContent.FontSize = 13;
				this.ButtonPrimary.FontWeight = FontWeights.Regular;
				this.ButtonSecondary.FontWeight = FontWeights.Regular;
			}
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowTextBox(bool show)
        {
			if (show == false)
				this.TextBoxContent.Visibility = Visibility.Hidden;
			else
				this.TextBoxContent.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Reads and writes the ResponseTextBox directly; nothing here makes the box visible.
        /// </summary>
        public string ResponseText { [MethodImpl(MethodImplOptions.NoInlining)] get { return ResponseTextBox.Text; } [MethodImpl(MethodImplOptions.NoInlining)] set { ResponseTextBox.Text = value; } }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ButtonPrimary_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog closes it; the static helpers
            // return this value.
            DialogResult = true;
            Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ButtonSecondary_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Returns -1 when nothing is selected. Otherwise it casts the selected item, so the
        /// ItemsSource must hold DialogListElement objects.
        /// </summary>
        public int Key { [MethodImpl(MethodImplOptions.NoInlining)] get { if (this.ListOfElements.SelectedIndex != -1) return ((DialogListElement)this.ListOfElements.SelectedItem).Key; else return -1; } }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ListOfElementsSelectionChanged(object sender, RoutedEventArgs e)
        {
			// With no selection the primary button is disabled. With one, it follows the row's
			// IsClickable flag.
			if (((ListBox)sender).SelectedIndex != -1)
				this.ButtonPrimary.IsEnabled = ((DialogListElement)this.ListOfElements.SelectedItem).IsClickable;
			else
				this.ButtonPrimary.IsEnabled = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowCheckbox()
        {
            // null makes the checkbox indeterminate, which GetCheckboxState reports as false.
            this.CheckboxHidden.IsChecked = null;
            this.CheckboxHidden.Visibility = Visibility.Visible;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowCheckbox(bool isChecked)
        {
            this.CheckboxHidden.IsChecked = isChecked;
            this.CheckboxHidden.Visibility = Visibility.Visible;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowCheckbox(bool isChecked, string text)
        {
            // The same text is used as label and tooltip.
            this.CheckboxHidden.Content = text;
            this.CheckboxHidden.ToolTip = text;
            this.CheckboxHidden.IsChecked = isChecked;
            this.CheckboxHidden.Visibility = Visibility.Visible;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetCheckboxState()
        {
            bool result = false;
            // IsChecked is a nullable bool, and the indeterminate state counts as unchecked.
            if (this.CheckboxHidden.IsChecked != null)
                result = (bool)this.CheckboxHidden.IsChecked;
            return result;
        }

        /// <summary>
        /// Handle clicks on hotkeys: Alt + Enter = Yes / Primary-Button, Alt + Escape = No / Secondary-Button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            bool key_was_handled = false;
            // Alt combinations arrive as system keys, so the pressed key is in SystemKey, not Key;
            // only the left Alt key is checked.
            if (e.SystemKey == System.Windows.Input.Key.Enter && Keyboard.IsKeyDown(System.Windows.Input.Key.LeftAlt) == true)
            {
                this.ButtonPrimary_Click(null, null);
                // The flag keeps the Escape branch from running when Enter has already closed the
                // dialog.
                key_was_handled = true;
            }
            if (key_was_handled == false && e.SystemKey == System.Windows.Input.Key.Escape && Keyboard.IsKeyDown(System.Windows.Input.Key.LeftAlt) == true)
            {
                // The click handlers ignore their arguments, so nulls are passed; this sets
                // DialogResult false and closes.
                this.ButtonSecondary_Click(null, null);
            }
        }
    }
}
