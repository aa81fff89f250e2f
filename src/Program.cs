using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace IssFlyoverGrowler
{
    /// <summary>
    /// One configured location: its sighting feed URL, a display name, and the lead times before
    /// each pass at which to notify.
    /// </summary>
    class SpaceflightUrlClass
    {
        public string spaceflightUrl;
        public string name;
        public List<TimeSpan> notificationTimes = new List<TimeSpan>();
    }

    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
