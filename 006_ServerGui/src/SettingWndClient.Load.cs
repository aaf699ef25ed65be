/*
 * LoadClient copies the fields of client into the text boxes; the save button copies them back,
 * stores the client and closes the window with a true dialog result.
 */
using System.Windows;

namespace ServerGui
{
  public partial class SettingWndClient
  {
    private Database.DboClient client;

    private void LoadClient()
    {
      TextBoxName.Text = client.name;
      TextBoxIp.Text = client.ip;
      TextBoxMac.Text = client.mac;
      TextBoxDescription.Text = client.description;
    }

    private void ButtonSave_Click(object sender, RoutedEventArgs e)
    {
      client.name = TextBoxName.Text;
      client.ip = TextBoxIp.Text;
      client.mac = TextBoxMac.Text;
      client.description = TextBoxDescription.Text;
      client.Save();
      DialogResult = true;
      Close();
    }
  }
}
