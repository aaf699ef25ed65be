/*
 * Acts as the server's main window. The constructor prepares the SQLite database, starts the UPnP
 * media server and saves each discovered player as a Client row, then fills the client list. It
 * then starts a background scan of the source folders for .ts files. The scan runs
 * RebuildImportListAsync on a BackgroundWorker thread and leaves its result in curSourceFiles; the
 * completion handler, back on the UI thread, binds that list to the import list box. A one-minute
 * timer compares the clock with the next scheduled shutdown and asks with a countdown box. The
 * Play button hands a selected import file to a selected client through the UPnP server.
 */
using Database;
using GetMetaDataLib;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using Utils;
using Datafile;
using System.ComponentModel;
using DetectRecordings;
using UPnP_MediaServer;
using PowerShellTool;
using TinyServerLib;

namespace ServerGui
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public UPnP_MediaServer.UPnP_MediaServer _upnpServer = null;
        /// <summary>
        /// This is the HTTP server owned by _upnpServer, not a second server with its own port.
        /// </summary>
        TinyServerLib.TinyServerMediaServer tinyServer = null;
        private static bool inited = false;
        private static MainWindow instance = null;
        /// <summary>
        /// Returns the window built most recently, or null before the constructor has run.
        /// </summary>
        public static MainWindow GetInstance()
        {
            return instance;
        }

        public string lastOpenedFolder = null;

        public MainWindow()
        {
            InitializeComponent();
            instance = this;
            TORBENIX.GuiBasics.Dialog.MainWindow = this;
            // A first start has no database file: an empty one gets its schema in SQLiteDatabase().
            Directory.CreateDirectory(Path.GetDirectoryName(SQLiteDatabase.GetDbPath()));
            if (!SQLiteDatabase.IsDbPathValid()) File.Create(SQLiteDatabase.GetDbPath()).Close();
            mySqliteConnection = SQLiteDatabase.SqlInstance();
            _upnpServer = new UPnP_MediaServer.UPnP_MediaServer(Preferences.Settings.WebserverPort);
            tinyServer = _upnpServer.HttpServer;
            // Raised on the discovery thread; a player stored under its MAC keeps its row, only its IP and flag change.
            _upnpServer.FoundHsUPnPPlayer += (name, mac, ip) =>
            {
                // An empty or null MAC is never looked up, so such a player is always built as a
                // new client object.
                var rows = string.IsNullOrEmpty(mac) ? null : mySqliteConnection.GetDataTable("SELECT * FROM Client WHERE mac = @mac;", new Dictionary<string, object> { { "@mac", mac } }).Rows;
                // For a known MAC, the stored row keeps its name; the discovered name is used only
                // for a client not yet stored.
                var client = rows != null && rows.Count > 0 ? new DboClient(rows[0]) : new DboClient { name = name, mac = mac };
                client.ip = ip.ToString();
                client.SetFlag(DboClient.FLAG.IsHsUpnpPlayer, true);
                client.Save();
                // ItemsSource belongs to the UI thread, so the refresh is queued there;
                // BeginInvoke does not block the discovery thread while it waits.
                Dispatcher.BeginInvoke(new Action(RefreshClients));
            };
            RefreshClients();
            updateRemoteLoginInfo = new BackgroundWorker();
            contactWebsite = new BackgroundWorker();
            scanSourceAutomatically = new BackgroundWorker();
            // Wait blocks this worker thread until the task ends. An exception surfaces as an
            // AggregateException in e.Error.
            scanSourceAutomatically.DoWork += (s, e) => RebuildImportListAsync().Wait();
            scanSourceAutomatically.RunWorkerCompleted += (s, e) =>
            {
                if (e.Error != null) Log.Write(e.Error);
                // On failure, curSourceFiles keeps its previous value. On the first scan that
                // value is null, which leaves the list empty.
                ListBoxImportFiles.ItemsSource = curSourceFiles;
            };
            loadArchiveList = new BackgroundWorker();
            createTechInfos = new BackgroundWorker();
            repairingTechInfos = new BackgroundWorker();
            longClickTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
            // longClickTimerRunning becomes false 500 ms after the timer starts, unless something
            // stops it first.
            longClickTimer.Tick += (s, e) => { longClickTimer.Stop(); longClickTimerRunning = false; };
            scheduleTimer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(1) };
            shutdownDateTime = new DboShutdown().GetUpcommingDatetime();
            // The timer ticks on while the box is open: a running countdown means this time is asked already.
            // While a recording streams, the question waits for the next tick.
            scheduleTimer.Tick += (s, e) =>
            {
                // Any one of these three conditions skips this tick; the next check follows a
                // minute later.
                if (DateTime.Now < shutdownDateTime || CountdownMessageBox.status == CountdownMessageBox.STATUS.CountdownRuns || _upnpServer.IsActivRecordStreaming()) return;
                new CountdownMessageBox("Shut down now?", "Scheduled shutdown", MessageBoxButton.YesNoCancel, TimeSpan.FromSeconds(60)).ShowDialog();
                // A countdown that runs out without an answer counts as Yes. No and Cancel leave
                // the machine running.
                if (CountdownMessageBox.status == CountdownMessageBox.STATUS.StoppedByCountdown || CountdownMessageBox.userInteraction == MessageBoxResult.Yes)
                    DboShutdown.TryShutdownNow();
                // The next time is read again after every question, whatever the answer.
                shutdownDateTime = new DboShutdown().GetUpcommingDatetime();
            };
            scheduleTimer.Start();
            AddMenuItem(MenuItemWindows, "Person", () => new WndPerson());
            AddMenuItem(MenuItemWindows, "External code", () => new WndExternalCode());
            AddMenuItem(MenuItemWindows, "Import request", () => new WndImportOkRequest());
            AddMenuItem(MenuItemWindows, "Backup provider", () => new FeatureBackupProvider());
            AddMenuItem(MenuItemWindows, "Duplicates", () => new FeatureDuplicates());
            AddMenuItem(MenuItemWindows, "List export", () => new FeatureListExport());
            AddMenuItem(MenuItemWindows, "Video backup", () => new FeatureVidBackup());
            AddMenuItem(MenuItemWindows, "Text", () => new TextBoxWindow());
            AddMenuItem(MenuItemWindows, "Audio", () => new EditAudioWnd());
            SearchListObj.Load();
            // Since C# 5 each foreach iteration has its own variable, so every menu item opens its
            // own search and not the last one.
            foreach (SearchListItemObj search in SearchListObj.list)
                AddMenuItem(MenuItemSearches, search.name, () =>
                {
                    var edit = new UcSearchExtEdit();
                    edit.LoadExistingSearch(search);
                    return new Window { Content = edit };
                });
            // The scan starts only after its DoWork and RunWorkerCompleted handlers are attached.
            scanSourceAutomatically.RunWorkerAsync();
            inited = true;
        }

        /// <summary>
        /// ShowDialog, since some of these windows set DialogResult.
        /// </summary>
        private static void AddMenuItem(MenuItem menu, string header, Func<Window> create)
        {
            var item = new MenuItem { Header = header };
            // The factory runs on every click, because WPF cannot show a window again once it has
            // been closed.
            item.Click += (s, e) => create().ShowDialog();
            menu.Items.Add(item);
        }

        private void RefreshClients()
        {
            var clients = new List<DboClient>();
            // New DboClient objects replace the whole list, so the list holds none of the
            // previously bound instances.
            foreach (System.Data.DataRow row in mySqliteConnection.GetDataTable("SELECT * FROM `Client`;", 0).Rows)
                clients.Add(new DboClient(row));
            ListBoxClients.ItemsSource = clients;
        }

        private void ButtonClientSettings_Click(object sender, RoutedEventArgs e)
        {
            // With no client selected, nothing opens.
            if (ListBoxClients.SelectedItem == null) return;
            new SettingWndClient((DboClient)ListBoxClients.SelectedItem).ShowDialog();
            // Reloads from the database so the list shows whatever the settings window saved.
            RefreshClients();
        }

        /// <summary>
        /// Gives the selected import file, as a recording of one segment, to the selected client.
        /// </summary>
        private void ButtonPlay_Click(object sender, RoutedEventArgs e)
        {
            var file = ListBoxImportFiles.SelectedItem as string;
            var client = ListBoxClients.SelectedItem as DboClient;
            if (file == null || client == null)
            {
                TORBENIX.GuiBasics.Dialog.ShowDialog("Play", "Select an import file and a client.", TORBENIX.GuiBasics.Dialog.Icon.Info, TORBENIX.GuiBasics.Dialog.ButtonType.Ok);
                return;
            }
            // If the extension is not a name of UPnP_FileFormat, TryParse leaves format at the
            // enum's default value. The match ignores case: "show.TS" gives "TS", which parses
            // like "ts".
            Enum.TryParse(Path.GetExtension(file).TrimStart('.'), true, out UPnP_FileFormat format);
            // No cover, user or metadata here: empty values; the empty PAT/PMT packets are taken from the file.
            _upnpServer.SetRecording(client.mac, Path.GetFileName(file), new List<string> { file }, "", "", "", new byte[376], format, Path.GetFileName(file), "", "", "");
            // Playback starts at the beginning of the single-segment recording just set for this
            // MAC.
            _upnpServer.PlayRecordingOnRenderer(client.mac, TimeSpan.Zero);
        }

        /// <summary>
        /// Lists the recordings in the source folders (dbo_directory) on the drives present now.
        /// </summary>
        private void RebuildImportList()
        {
            var files = new List<string>();
            var rows = mySqliteConnection.GetDataTable("SELECT * FROM `dbo_directory`;", 0);
            // The loops pair every present drive with every dbo_directory row; a row counts only
            // on the drive whose hash it stores.
            foreach (Utils.DriveInfoObj drive in Utils.DriveInfo.GetAllDrivesInfo(false))
                foreach (System.Data.DataRow row in rows.Rows)
                {
                    // Example: drive letter "D" and subPath "Rec\TV" give "D:\Rec\TV".
                    string folder = Path.Combine(drive.driveLetter + @":\", Convert.ToString(row["subPath"]));
                    if (Convert.ToString(row["hashHdd"]) == drive.GetHashCode().ToString() && Directory.Exists(folder))
                        files.AddRange(Directory.GetFiles(folder, "*.ts"));
                }
            // This runs on the worker thread; the list is bound only later, in RunWorkerCompleted
            // on the UI thread.
            curSourceFiles = files;
        }

        private bool canPlayAfterShutdownCancel = false;

        bool firstMovment = true;
        Point startMousPoint;
        Point nowMousePoint;
        double mouseDistanceX = 0;
        double mouseDistanceY = 0;

        DispatcherTimer longClickTimer;
        bool longClickTimerRunning = false;

        DispatcherTimer scheduleTimer;
        private static bool videoListenerIsOff = true;
        private static bool deactivateReferencedFilesTemporary = false;
        int remainingTimeToDetectNewFilesInDir;
        /// <summary>
        /// Written by the scan worker and read by the completion handler, which runs after the scan
        /// has finished.
        /// </summary>
        List<string> curSourceFiles;
        string tempStopReading = null;
        bool calledFromEdtingSourcePath = false;

        bool doSetShutdownTimerAfterCalculation = false;
        bool expirationNotificationVisible = false;

        private readonly BackgroundWorker updateRemoteLoginInfo;
        private readonly BackgroundWorker contactWebsite;

        bool isDemoversion = false;

        bool presentAbsoluteLongestTime = false;

        bool scanSourceRequested = false;

        private readonly BackgroundWorker scanSourceAutomatically;

        /// <summary>
        /// Shared by every instance; the constructor sets it before any handler that queries it can
        /// run.
        /// </summary>
        private static SQLiteDatabase mySqliteConnection;

        bool disableAddingSources = false;
        bool disableUpdatingSources = false;
        private readonly BackgroundWorker loadArchiveList;

        bool firstTimeLoadingOfUserConfigNotCalled = true;

        /// <summary>
        /// Holds the next shutdown time that the one-minute timer checks against the clock.
        /// </summary>
        private static DateTime shutdownDateTime;
        bool isTaldevio131MediaPc;
        bool endBackupSystemState;

        private readonly BackgroundWorker createTechInfos;
        bool createTechInfosRunning;
        bool repairingTechInfosRunning;
        /// <summary>
        /// Designed for automatic repairing of all videos together
        /// </summary>
        private readonly BackgroundWorker repairingTechInfos;
        private static DateTime dateTimeCache;

        public string searchWhere { get; private set; }

        /// <summary>
        /// The method contains no await, so both calls run synchronously on the caller's thread and
        /// the returned task has already finished. The drive list is fetched with true here, before
        /// RebuildImportList fetches it with false.
        /// </summary>
        public async Task RebuildImportListAsync()
        {
            Utils.DriveInfo.GetAllDrivesInfo(true);
            RebuildImportList();
        }

        /// <summary>
        /// Holds a DboArchive and an order name on a UIElement.
        /// </summary>
        public class DboCollection : UIElement
        {
            public DboArchive dboArchive { get; set; }
            public string orderName = null;
        }

        private enum ScheduleStage
        {
            INITIALIZED, PASSED_SCHEDULED, PASSED_STREAMING, PASSED_OFFSET, COMPLETED
        }
    }
}
