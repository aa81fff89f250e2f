/*
 * Loads an ISS sighting feed for each configured location, lists the upcoming flyovers in the
 * window and sets up a one-shot timer for each of a location's notification lead times, which
 * sends a Growl notification before the flyover. The constructor loads settings, registers with
 * Growl, starts a two-hour repeating timer and loads the data once; each tick reloads the feeds,
 * re-aims the pending timers at their target times and can check an update server. GetFlyoverData
 * fills two shared dictionaries: _iscList maps a start time to its parsed sighting, and
 * _flyoverNotificationList maps a notify-time/start-time key to its pending timer. UpcomingFlyover
 * reads both when a timer fires, then drops its own entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Timers;
using System.Windows.Forms;
using System.Xml;
using Growl.Connector;
using IssFlyoverGrowler.Properties;
using Application = System.Windows.Forms.Application;


namespace IssFlyoverGrowler
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Static so the static Log and SaveFile can read it; the constructor replaces it with the
        /// value from settings before any data is loaded.
        /// </summary>
        private static bool _b_loggingEnabled = true;
        public static string _logFile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\IssFlyoverGrowler\\IssFlyoverGrowlerLog.txt";
        /// <summary>
        /// Keys have the form "(start minus lead)/~/start", both parts in the sortable "s" format.
        /// Timer threads read and change this dictionary, so every access in this class locks on
        /// it.
        /// </summary>
        private static Dictionary<string, FlyoverNotification> _flyoverNotificationList = new Dictionary<string, FlyoverNotification>();

        public const string UPDATE_CHECKER_URL = "http://updates.example/app_updates.php";
        /// <summary>
        /// Compared only for inequality with the server's build_date, so any differing value counts
        /// as an update, older or newer.
        /// </summary>
        public const int BUILD_DATE = 20110730;
        private Settings _appSettings = new Settings();
        private System.Timers.Timer _clockTimer = new System.Timers.Timer();
        /// <summary>
        /// Keyed by flyover start in "s" format, which is the text after "/~/" in a notification
        /// key; the first sighting parsed for a start time stays and entries are not removed here.
        /// </summary>
        private Dictionary<string, IssSightingClass> _iscList = new Dictionary<string, IssSightingClass>();
        public readonly string VERSION = Application.ProductVersion;

        public Form1()
        {
            // Settings must be loaded first, because the logging flag, the Growl registration and
            // the location list all come from them.
            _appSettings.GetOrCreateSettingsFile();
            _b_loggingEnabled = _appSettings.b_LoggingEnabled;

            Growler.RegisterGrowl(_appSettings);

            // 1000*60*60*2 = 7,200,000 ms, so the feeds are refreshed every two hours. With no
            // SynchronizingObject set, Elapsed runs on a thread-pool thread.
            _clockTimer.Interval = 1000*60*60*2;
            _clockTimer.Elapsed += clockTimer_Elapsed;
            _clockTimer.AutoReset = true;
            _clockTimer.Enabled = true;
            _clockTimer.Start();

            // Controls exist only after this, so the version label and GetFlyoverData must come
            // later.
            InitializeComponent();

            lblVersion.Text = "Version: " + VERSION;

            // The window starts hidden from the taskbar; the tray icon's double-click or Restore
            // item brings it back.
            if (_appSettings.b_StartMinimized)
            {
                WindowState = FormWindowState.Minimized;
                ShowInTaskbar = false;
            }

            GetFlyoverData();


            if (_appSettings.b_checkServerForApplicationUpdates)
                CheckForApplicationUpdates();
        }

        /// <summary>
        /// On a pool thread. GetFlyoverData moves itself onto the UI thread with a blocking Invoke,
        /// so CalibrateTimers runs only after the refresh has added its new timers.
        /// </summary>
        void clockTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            GetFlyoverData();
            CalibrateTimers();
            if (_appSettings.b_checkServerForApplicationUpdates)
                CheckForApplicationUpdates();
        }

        /// <summary>
        /// Expects an XML reply with /appdata/latest_version, /appdata/build_date and /appdata/url.
        /// Any failure, such as no network, a missing node or an invalid link, is swallowed and no
        /// notification is sent.
        /// </summary>
        public void CheckForApplicationUpdates()
        {
            try
            {
                WebClient client = new WebClient();
                string url = UPDATE_CHECKER_URL + "?app_name=" + Application.ProductName;
                string xmlAppData = client.DownloadString(url);

                XmlDocument xd = new XmlDocument();
                // With no resolver, external DTDs and entities in the reply are not fetched.
                xd.XmlResolver = null;
                xd.LoadXml(xmlAppData);

                string iVersion = xd.SelectSingleNode("/appdata/latest_version").InnerText;
                string iBuildDate = xd.SelectSingleNode("/appdata/build_date").InnerText;

                string url_to_updated_app = xd.SelectSingleNode("/appdata/url").InnerText;

                int build_date = 0;
                // An unreadable build date leaves 0, which differs from BUILD_DATE and so still
                // counts as an update if the link passes the host check.
                int.TryParse(iBuildDate, out build_date);

                // The reply comes over plain HTTP, so its link is shown and offered only when it
                // is a web page on the update server's own host. Any other link sends nothing.
                Uri updateLink = new Uri(url_to_updated_app);
                bool linkOnUpdateServer = (updateLink.Scheme == Uri.UriSchemeHttp || updateLink.Scheme == Uri.UriSchemeHttps)
                                          && updateLink.Host == new Uri(UPDATE_CHECKER_URL).Host;

                if (BUILD_DATE != build_date && linkOnUpdateServer)
                {
                    string title = Application.ProductName + " Update Available";
                    string description = "There is an update to the " + Application.ProductName +
                                         " application.  Please check " + url_to_updated_app + " for details.";
                    GrowlConnector growl = new GrowlConnector(_appSettings.strServerPassword,
                                                              _appSettings.strServerAddress,
                                                              _appSettings.iPort);

                    Notification notification = new Notification(_appSettings.strAppName,
                                                                 "Application Update", null,
                                                                 title, description);

                    // The update link is passed as the notification's callback context, so Growl
                    // has it as the notification's target.
                    CallbackContext context = new CallbackContext(url_to_updated_app);
                    growl.Notify(notification, context);
                }
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Rebuilds the list from every location's feed. When called off the UI thread it re-runs
        /// itself through Invoke and returns, so list and timer setup always happen on the UI
        /// thread.
        /// </summary>
        private void GetFlyoverData()
        {
            if (listView1.InvokeRequired)
            {
                Invoke((MethodInvoker)delegate
                {
                    GetFlyoverData();
                });
                return;
            }

            // The list is rebuilt from scratch on each call, but existing notification timers are
            // kept and only missing ones are added.
            listView1.Items.Clear();
            listView1.BeginUpdate();

            Log("Adding Location data");

            foreach (SpaceflightUrlClass sfu in _appSettings.sfuList)
            {
                try
                {
                    Log("Checking " + sfu.name);
                    WebClient client = new WebClient();
                    // A failed download or a malformed feed is logged below, and the next location
                    // is checked.
                    string strIss = client.DownloadString(sfu.spaceflightUrl);

                    Log("Length of strIss is " + strIss.Length);

                    XmlDocument _xmlIssDoc = new XmlDocument();
                    _xmlIssDoc.XmlResolver = null;
                    _xmlIssDoc.LoadXml(strIss);

                    // When logging is on, the feed's concatenated text is also written to a file
                    // named for the current time.
                    SaveFile(_xmlIssDoc.InnerText);
                    XmlNodeList flyovers = _xmlIssDoc.SelectNodes("/rss/channel/item");
                    Log("Flyover nodes: " + flyovers.Count.ToString());
                    Log("Adding flyovers");
                    foreach (XmlNode flyover in flyovers)
                    {
                        string desc = flyover.SelectSingleNode("description").InnerText;
                        string title = flyover.SelectSingleNode("title").InnerText;


                        IssSightingClass isc = new IssSightingClass();
                        isc.ParseStringIntoIssSightingClass(desc);
                        isc.title = title;

                        ListViewItem lvi = new ListViewItem();

                        // Time left until the start, measured once per refresh, so the TTG column
                        // shows the value at refresh time and does not count down.
                        TimeSpan ts = isc.flyoverStart - DateTime.Now;

                        foreach (TimeSpan serverNotificationTime in sfu.notificationTimes)
                        {
                            // For example, a start at 20:00 with a 15-minute lead and now 19:00
                            // gives 45 minutes = 2,700,000 ms. Zero or less means the alert moment
                            // has passed and no timer is made.
                            double msg_alert_time = (isc.flyoverStart - serverNotificationTime - DateTime.Now).TotalMilliseconds;

                            if (msg_alert_time > 0)
                            {
                                // The same start and lead from two locations, or from a later
                                // refresh, give the same key, so only one timer exists and it
                                // carries the name of the first location that made it.
                                string key = String.Format("{0:s}", isc.flyoverStart - serverNotificationTime) + "/~/"
                                             + String.Format("{0:s}", isc.flyoverStart);

                                // UpcomingFlyover and CalibrateTimers use this list on timer threads.
                                lock (_flyoverNotificationList)
                                    if(!_flyoverNotificationList.ContainsKey(key)) // so we don't have to restart the app for new times
                                    {
                                        FlyoverNotification flyoverNotification = new FlyoverNotification();

                                        flyoverNotification.Elapsed += UpcomingFlyover;
                                        // Interval is in milliseconds; Enabled starts the count
                                        // and AutoReset false makes it fire once.
                                        flyoverNotification.Interval = msg_alert_time;
                                        flyoverNotification.Enabled = true;
                                        flyoverNotification.AutoReset = false;

                                        // the next line is for recalibration only
                                        flyoverNotification.targetNotificationTime = isc.flyoverStart - serverNotificationTime;
                                        flyoverNotification.key = key;
                                        flyoverNotification.flyoverTime = isc.flyoverStart;
                                        flyoverNotification.name = sfu.name;

                                        _flyoverNotificationList.Add(key, flyoverNotification);                               
                                    }
                            }
                        }

                        // we've either already notified them about it - or -
                        // there is no notification - either way we'll show the flyover in the list
                        if (isc.flyoverStart > DateTime.Now)
                        {
                            // Order matches the columns after Title: Date/Time, Duration, Max
                            // Elv., Approach, Departure, Name, TTG.
                            string[] subItems = new[]
                                                    {
                                                        String.Format("{0:s}",isc.flyoverStart), isc.duration, isc.maxElevation.ToString(),
                                                        isc.approach, isc.departure, sfu.name, ShortFriendlyTimeToGo(ts)
                                                    };
                            listView1.Items.Add(isc.title).SubItems.AddRange(subItems);
                        }

                        // Ascending sort goes by each item's text, which is the Title column.
                        listView1.Sorting = SortOrder.Ascending;
                        listView1.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
                        // Column index 3 is Max Elv., widened to fit its header after the content
                        // resize.
                        listView1.AutoResizeColumn(3, ColumnHeaderAutoResizeStyle.HeaderSize);

                        if (!_iscList.ContainsKey(String.Format("{0:s}", isc.flyoverStart)))
                        {
                            _iscList.Add(String.Format("{0:s}", isc.flyoverStart), isc);
                        }
                    }
                    // The count is of the whole list, so the warning fires only when neither this
                    // location nor any earlier one has added a visible flyover.
                    if (listView1.Items.Count == 0)
                    {
                        Log("Zero items in the list");
                        Log(strIss);
                        GrowlIt("Zero items in the list", "There are no upcoming flyovers in " + sfu.name + ".", null); 
                    }
                }
                catch (Exception e)
                {
                    // One location's failure is logged and the loop goes on, so EndUpdate is still
                    // reached.
                    Log("Error checking " + sfu.name + ": " + e.Message);
                }
            }
            listView1.EndUpdate();
        }

        /// <summary>
        /// Sets each pending timer to the time now left until its target. On a System.Timers.Timer,
        /// setting Interval restarts the count, so drift over long waits is cleared.
        /// </summary>
        public void CalibrateTimers()
        {
            string debugString = "Old Interval, New Interval, Difference\n";

            lock (_flyoverNotificationList)
            foreach (KeyValuePair<string, FlyoverNotification> kvp in _flyoverNotificationList)
            {
                // The logged old value is the stored interval less 20,000 ms.
                var oldInterval = kvp.Value.Interval - 20000;
                var newInterval = kvp.Value.targetNotificationTime - DateTime.Now;
                var newTotalIntervalInMilliseconds = newInterval.TotalMilliseconds;
                kvp.Value.Interval = newTotalIntervalInMilliseconds;
                debugString += oldInterval + ", " + newTotalIntervalInMilliseconds + ", " + (newTotalIntervalInMilliseconds-oldInterval).ToString() + "\n";

                
            }
            Log(debugString);
        }

        /// <summary>
        /// Runs on the timer's thread. The text after "/~/" in the key is the start time, which
        /// finds the sighting in _iscList; for key "A/~/B", IndexOf finds the separator and +3
        /// skips it, leaving "B".
        /// </summary>
        public void UpcomingFlyover(object sender, ElapsedEventArgs e)
        {
            FlyoverNotification fon = (FlyoverNotification)sender;
            string flyoverKey = fon.key.Substring(fon.key.IndexOf("/~/") + 3);
            string flyoverName = fon.name;
            string title = flyoverName + ": " + _iscList[flyoverKey].title;
            // Start minus target equals the lead time, so the message says how long before the
            // start this alert was set, not the time measured at firing.
            TimeSpan timeToFlyover = fon.flyoverTime - fon.targetNotificationTime;
            string duration = _iscList[flyoverKey].duration;
            string flyoverStartDate = _iscList[flyoverKey].flyoverStart.Date.ToShortDateString();
            string flyoverStartTime = _iscList[flyoverKey].flyoverStart.ToShortTimeString();
            string maxElevation = _iscList[flyoverKey].maxElevation.ToString();
            string approach = _iscList[flyoverKey].approach;
            string departure = _iscList[flyoverKey].departure;
            string message = "Flyover begins " + FriendlyTimeToGo(timeToFlyover) +
                             "\nFlyover Date: " + flyoverStartDate +
                             "\nFlyover Time: " + flyoverStartTime +
                             "\nDuration: " + duration +
                             "\nMaximum Elevation: " + maxElevation +
                             "\nApproach: " + approach +
                             "\nDeparture: " + departure;

            GrowlIt(title, message, null);

            Log("Growling: " + title + ": " + message);
            // Removed after firing; since its alert moment has passed, a later refresh will not
            // make it again.
            lock (_flyoverNotificationList)
                _flyoverNotificationList.Remove(fon.key);
        }


        /// <summary>
        /// A new connector is made per call from the current settings. The current time is added to
        /// the title, and a null icon means the built-in ISS image.
        /// </summary>
        private void GrowlIt(string title, string message, string icon)
        {
            GrowlConnector growl = new GrowlConnector(_appSettings.strServerPassword,
                                                      _appSettings.strServerAddress,
                                                      _appSettings.iPort);
            title = title + " (" + DateTime.Now.ToShortTimeString() + ")";
            Notification notification = new Notification(_appSettings.strAppName,
                                                         "ISS Flyover", null,
                                                         title, message);
            if (icon == null)
            {
                notification.Icon = Resources.ISS_Image;
            }
            else
            {
                notification.Icon = icon;
            }

            growl.Notify(notification);
        }

        private void listView1_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Opens, appends and closes the file on each call; every error is ignored, so logging
        /// cannot throw into its callers.
        /// </summary>
        public static void Log(String logString)
        {
            try
            {
                if (_b_loggingEnabled)
                {
                    var sw = new StreamWriter(_logFile, true);
                    sw.WriteLine(DateTime.Now + ":" + logString);
                    sw.Close();
                }
            }
            catch
            {
            }
        }

        public static void SaveFile(String logString)
        {
            try
            {
                if (_b_loggingEnabled)
                {
                    // "/" and ":" from the culture-dependent DateTime text are replaced because
                    // they can't appear in file names; calls within the same second append to one
                    // file.
                    string file = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\IssFlyoverGrowler\\" + DateTime.Now.ToString().Replace("/", "-").Replace(":", ".") + ".txt";
                    var sw = new StreamWriter(file, true);
                    sw.WriteLine(DateTime.Now + ":" + logString);
                    sw.Close();
                }
            }
            catch
            {
            }
        }

        private void Form1_MouseDown(object sender, MouseEventArgs e)
        {
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            GetFlyoverData();
            if (_appSettings.b_checkServerForApplicationUpdates)
                CheckForApplicationUpdates();
        }

        /// <summary>
        /// Brings the window back from the tray and puts it in the taskbar again.
        /// </summary>
        private void notifyIcon1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            Show();
            WindowState = FormWindowState.Normal;
            ShowInTaskbar = true;
            this.Focus();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        /// <summary>
        /// Seconds are ignored. For example, 2 days, 3 hours and 1 minute give "in 2 days, 3 hours,
        /// 1 minute"; under one minute gives "Now".
        /// </summary>
        public string FriendlyTimeToGo(TimeSpan ts)
        {
            string friendlyString = "in ";
            string days = "";
            string hours = "";
            string minutes = "";

            if (ts.Days > 1) days = ts.Days + " days";
            if (ts.Days == 1) days = " 1 day";

            if (ts.Hours > 1) hours = ts.Hours + " hours";
            if (ts.Hours == 1) hours = "1 hour";

            if (ts.Minutes > 1) minutes = ts.Minutes + " minutes";
            if (ts.Minutes == 1) minutes = "1 minute";

            if (ts.Days > 0) friendlyString += days;
            if (ts.Days > 0 && ts.Hours > 0) friendlyString += ", ";
            if (ts.Hours > 0) friendlyString += hours;
            // These four minute rules add ", minutes" when days or hours come before them and the
            // minutes alone otherwise.
            if (ts.Days > 0 && ts.Hours == 0 && ts.Minutes > 0) friendlyString += ", " + minutes;
            if (ts.Days == 0 && ts.Hours > 0 && ts.Minutes > 0) friendlyString += ", " + minutes;
            if (ts.Days > 0 && ts.Hours > 0 && ts.Minutes > 0) friendlyString += ", " + minutes;
            if (ts.Days == 0 && ts.Hours == 0 && ts.Minutes > 0) friendlyString += minutes;
            if (ts.Days + ts.Hours + ts.Minutes == 0)  friendlyString = "Now";

            return friendlyString;
        }

        /// <summary>
        /// For example, 1 day, 2 hours and 5 minutes give "1d 2h 5m"; exactly 2 hours gives "2h "
        /// with a trailing space; under a minute gives "Now".
        /// </summary>
        public string ShortFriendlyTimeToGo(TimeSpan ts)
        {
            string friendlyString = "";
            string days = "";
            string hours = "";
            string minutes = "";

            if (ts.Days > 0) days = ts.Days + "d ";
            if (ts.Hours > 0) hours = ts.Hours + "h ";
            if (ts.Minutes > 0) minutes = ts.Minutes + "m";

            if (ts.Days > 0) friendlyString += days;
            if (ts.Hours > 0) friendlyString += hours;
            if (ts.Minutes > 0) friendlyString += minutes;
            if (ts.Days + ts.Hours + ts.Minutes == 0) friendlyString = "Now";

            return friendlyString;
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A user close only hides the window so the timers keep running; other reasons, such
            // as Application.Exit or a system shutdown, go ahead.
            if(e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }

        private void restoreToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Show();
            WindowState = FormWindowState.Normal;
            this.Focus();
            ShowInTaskbar = true;
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Under Mono, a tray icon still shown at exit is removed by its finalizer, which then
            // waits on the closed X connection and keeps the process from ending.
            notifyIcon1.Visible = false;
            // Application.Exit closes the form with a reason other than UserClosing, so
            // Form1_FormClosing doesn't cancel it.
            Application.Exit();
        }
    }
}
