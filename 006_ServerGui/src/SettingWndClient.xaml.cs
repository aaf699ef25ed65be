/*
 * Stores the given database client before calling LoadClient, so the client is already set when
 * LoadClient runs.
 */
namespace ServerGui
{
  public partial class SettingWndClient
  {
    public SettingWndClient(Database.DboClient _client)
    {
      InitializeComponent();
      client = _client;
      LoadClient();
    }
  }
}
