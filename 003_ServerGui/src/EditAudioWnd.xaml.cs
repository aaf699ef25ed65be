/*
 * Lets the user edit one audio setting held as a comma-separated string: a codec index, a channel
 * index, and a list of file entries separated by semicolons. SetAudioData splits that string into
 * the two combo boxes and the file list, and GetAudioData joins the current selections back into
 * the same format. The file list is changed through the Add and Delete buttons. The OK button
 * closes the dialog with a true result only when both combo boxes have a selection, and Escape
 * closes it with a false result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Interop;

namespace ServerGui
{
    public partial class EditAudioWnd : Window
    {
        public EditAudioWnd()
        {
            InitializeComponent();
            InitializeInputs();
        }

        /// <summary>
        /// Set at the end of InitializeInputs; until then UpdateInputs refuses to accept the
        /// dialog.
        /// </summary>
        private bool isLoaded;

        private void InitializeInputs()
        {
            // Refreshes the xmlData provider from the window resources before both combo boxes get
            // their default selection of index 0.
            XmlDataProvider xmlData = (XmlDataProvider)FindResource("xmlData");
            xmlData.Refresh();
            isLoaded = true;
            CodecComboBox.SelectedIndex = 0;
            ChannelComboBox.SelectedIndex = 0;
        } // InitializeInputs

        public void HideDeleteOption() { }
        public bool IsMarkedForDelete() { return false; }

        string originalData;

        /// <summary>
        /// Expects "codec,channel,files", for example "2.0,1,a.wav;b.wav;" gives codec 2, channel 1
        /// and the entries a.wav and b.wav.
        /// </summary>
        public void SetAudioData(string data)
        {
            originalData = data;
            string[] dataArr = data.Split(new char[] { ',' });
            try
            {
                // Each field is parsed as a double and then truncated, so "2.0" becomes 2; a
                // missing or non-numeric field lands in the catch and falls back to index 0.
                CodecComboBox.SelectedIndex = (int)Convert.ToDouble(dataArr[0]);
            }
            catch
            {
                CodecComboBox.SelectedIndex = 0;
            } // try cath

            try
            {
                ChannelComboBox.SelectedIndex = (int)Convert.ToDouble(dataArr[1]);
            }
            catch
            {
                ChannelComboBox.SelectedIndex = 0;
            } // try cath

            // The list is cleared first so that repeated calls replace the entries instead of
            // adding to them.
            AudioFileList.Items.Clear();
            if (dataArr.Length > 2)
            {
                string[] arr = dataArr[2].Split(new char[] { ';' });
                foreach (string s in arr)
                {
                    // Skips empty pieces, such as the one after a trailing semicolon.
                    if (s.Length > 0)
                        AudioFileList.Items.Add(s);
                }
            } // if
        } // SetAudioData

        /// <summary>
        /// Writes each entry with a trailing semicolon, giving "2,1,a.wav;b.wav;", or "2,1," when
        /// there are no entries; SetAudioData reads either form back.
        /// </summary>
        public string GetAudioData()
        {
            string data = "";

            data = CodecComboBox.SelectedIndex.ToString() + ",";
            data += ChannelComboBox.SelectedIndex.ToString() + ",";
            foreach (var item in AudioFileList.Items)
            {
                data += item.ToString() + ";";
            } // foreach

            return data;
        } // GetAudioData

        private bool UpdateInputs()
        {
            if (!isLoaded) return false;
            if (CodecComboBox.SelectedIndex < 0) return false;
            if (ChannelComboBox.SelectedIndex < 0) return false;
            return true;
        } // UpdateInputs

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            AudioFileList.Items.Add("Undefined");
        } // AddButton_Click

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            int index = AudioFileList.SelectedIndex ;
            if (index >= 0)
            {
                AudioFileList.Items.RemoveAt(index);
                // Keeps the selection at the same position, or moves it to the previous entry when
                // the last one was removed; removing the only entry leaves index -1.
                if (index < AudioFileList.Items.Count)
                    AudioFileList.SelectedIndex = index;
                else
                    AudioFileList.SelectedIndex = index - 1;
            } // if
        } // DeleteButton_Click

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            // The dialog stays open unless UpdateInputs passes.
            if (UpdateInputs())
            {
                DialogResult = true;
                Close();
            } // if
        } // btn_Click

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                DialogResult = false;
                Close();
            } // if
        }
    }
}
