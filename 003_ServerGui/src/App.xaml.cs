using System.Windows;

namespace ServerGui
{
    /// <summary>
    /// Hands the UI dispatcher and the way to quit to the library parts that ask for them.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            Calrizo.Helpers.AppDispatcher = Dispatcher;
            Utils.Util.MainWindowDispatcher = Dispatcher;
            Calrizo.App.Quit = Shutdown;
            base.OnStartup(e);
        }
    }
}
