/*
 * Drives Form1 as it starts and checks what the window shows, keeps and writes. Each test first
 * writes a settings file and feeds with TestFiles, then builds a Form1, which reads them while it
 * is being constructed. The test then inspects the result through the listView1 rows, named
 * controls, or private fields read by reflection. Tests that must not reach a Growl host point the
 * settings at NoGrowlHost. Those whose start would go to the network wrap construction in
 * ThroughProxy with a port where nothing listens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace IssFlyoverGrowler.Tests
{
    /// <summary>The window's jobs, through Form1 as Program.Main starts it.</summary>
    public class Form1Tests
    {
        /// <summary>
        /// Reads a private field, instance or static, by its exact declared name. A wrong name
        /// makes GetField return null, so GetValue throws. A wrong T makes the cast throw.
        /// </summary>
        internal static T Field<T>(Form1 form, string name)
        {
            return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(form);
        }

        /// <summary>
        /// Turns each ListView row into its cells' texts in column order, so rows[0][0] is the pass
        /// title and later indices follow the columns checked in the list test.
        /// </summary>
        internal static string[][] Rows(Form1 form)
        {
            return ((ListView)form.Controls["listView1"]).Items.Cast<ListViewItem>()
                .Select(item => item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(cell => cell.Text).ToArray())
                .ToArray();
        }

        [Fact]
        public void Start_without_a_settings_file_writes_the_defaults_and_shows_the_version()
        {
            // Removing the whole settings folder means Form1 finds no settings file, so it must
            // create the default one checked below.
            if (Directory.Exists(TestFiles.SettingsFolder))
                Directory.Delete(TestFiles.SettingsFolder, true);

            Settings used = null;
            // The default feed and the update server are out of reach behind a proxy where nothing listens.
            TestFiles.ThroughProxy(1, () =>
            {
                using (Form1 form = new Form1())
                {
                    Assert.Equal("Version: " + form.VERSION, form.Controls["lblVersion"].Text);
                    Assert.Empty(Rows(form));
                    // _appSettings is captured while the form is alive, so its values can be
                    // asserted after the proxy has been put back.
                    used = Field<Settings>(form, "_appSettings");
                }
            });
            // These are the defaults expected in a fresh file: the loopback host, port 23053 and
            // exactly one location.
            Assert.Equal("127.0.0.1", used.strServerAddress);
            Assert.Equal(23053, used.iPort);
            Assert.Equal("Chesapeake", used.sfuList.Single().name);
        }

        [Fact]
        public void The_list_shows_each_pass_to_come_with_its_cells_and_leaves_out_past_ones_and_failed_feeds()
        {
            // The pass is 2 days, 3 hours and 30 minutes ahead, plus PassIn's few unique seconds.
            // The short countdown in the eighth cell therefore begins with "2d 3h " whatever
            // minute it shows.
            DateTime first = TestFiles.PassIn(new TimeSpan(2, 3, 30, 0));
            DateTime second = TestFiles.PassIn(TimeSpan.FromDays(5));
            // The feed's first item lies a day in the past, so Pass 1 must be left out and the
            // rows begin at Pass 2.
            string feed = TestFiles.WriteFeed(TestFiles.PassIn(TimeSpan.FromDays(-1)), first, second);
            // This file URL has nothing behind it, so the Down location's fetch fails. It must add
            // no row and must not stop the Home rows from loading.
            string missingFeed = new Uri(Path.Combine(TestFiles.Root, "missing.xml")).AbsoluteUri;
            TestFiles.WriteSettings(TestFiles.NoGrowlHost, TestFiles.Location("Down", missingFeed, "0.01:00:00") +
                                                           TestFiles.Location("Home", feed, "0.01:00:00"));

            using (Form1 form = new Form1())
            {
                string[][] rows = Rows(form);
                Assert.Equal(2, rows.Length);
                // The first seven cells are the title, the start in sortable form, the duration,
                // the maximum elevation, the approach, the departure and the location name. The
                // eighth, the countdown, is checked next.
                Assert.Equal(new[] { "Pass 2", first.ToString("s"), "4 minutes", "45", "10 above NW", "12 above SE", "Home" }, rows[0].Take(7));
                Assert.StartsWith("2d 3h ", rows[0][7]);
                Assert.Equal("Pass 3", rows[1][0]);
            }
        }

        [Fact]
        public void Refresh_fetches_the_changed_feed_again()
        {
            string feed = TestFiles.WriteFeed(TestFiles.PassIn(TimeSpan.FromDays(1)));
            TestFiles.WriteSettings(TestFiles.NoGrowlHost, TestFiles.Location("Home", feed));

            using (Form1 form = new Form1())
            {
                // PerformClick acts only on a button that can be selected, and that needs the form
                // to be shown.
                form.Show();
                // Overwrites the very feed file the form already loaded with a two-pass version.
                // Both rows can then appear only if Refresh fetches the feed again.
                File.Copy(new Uri(TestFiles.WriteFeed(TestFiles.PassIn(TimeSpan.FromDays(1)), TestFiles.PassIn(TimeSpan.FromDays(2)))).LocalPath,
                          new Uri(feed).LocalPath, true);

                ((Button)form.Controls["btnRefresh"]).PerformClick();

                Assert.Equal(new[] { "Pass 1", "Pass 2" }, Rows(form).Select(row => row[0]));
            }
        }

        [Fact]
        public void CalibrateTimers_resets_a_pending_alert_to_the_time_left()
        {
            DateTime pass = TestFiles.PassIn(TimeSpan.FromDays(3));
            TestFiles.WriteSettings(TestFiles.NoGrowlHost, TestFiles.Location("Home", TestFiles.WriteFeed(pass), "0.01:00:00"));

            using (Form1 form = new Form1())
            {
                // Finds this pass's alert timer by its flyover time. Single fails if the pass
                // produced no timer or more than one, which PassIn's unique start times keep from
                // happening across tests.
                FlyoverNotification alert = Field<Dictionary<string, FlyoverNotification>>(form, "_flyoverNotificationList")
                    .Values.Single(timer => timer.flyoverTime == pass);
                // Skewing the interval to ten days means the check below can pass only if
                // CalibrateTimers recomputes it.
                alert.Interval = TimeSpan.FromDays(10).TotalMilliseconds;

                form.CalibrateTimers();

                // The expected interval is the pass minus the one-hour lead time minus now, about
                // 3 days less 1 hour. This is taken after CalibrateTimers, so the real interval
                // lies at or just above it, within the 2000 ms slack.
                double timeLeft = (pass - TimeSpan.FromHours(1) - DateTime.Now).TotalMilliseconds;
                Assert.InRange(alert.Interval, timeLeft, timeLeft + 2000);
                Assert.True(alert.Enabled);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void LoggingEnabled_decides_whether_the_log_and_the_feed_copies_are_written(bool logging)
        {
            TestFiles.WriteSettings(TestFiles.NoGrowlHost, TestFiles.Location("Home", TestFiles.WriteFeed(TestFiles.PassIn(TimeSpan.FromDays(1)))), logging: logging);
            // Old .txt files are removed first, so only what this start writes is counted.
            foreach (string file in Directory.GetFiles(TestFiles.SettingsFolder, "*.txt"))
                File.Delete(file);

            new Form1().Dispose();

            string[] written = Directory.GetFiles(TestFiles.SettingsFolder, "*.txt").Select(Path.GetFileName).ToArray();
            // Both the log file and any other .txt file must appear when logging is on, and
            // neither when it is off.
            Assert.Equal(logging, written.Contains("IssFlyoverGrowlerLog.txt"));
            Assert.Equal(logging, written.Any(name => name != "IssFlyoverGrowlerLog.txt"));
        }

        [Fact]
        public void StartMinimized_starts_minimized_and_out_of_the_taskbar()
        {
            // An empty Urls element leaves no location, so the form starts without fetching any
            // feed.
            TestFiles.WriteSettings(TestFiles.NoGrowlHost, "", minimized: true);

            using (Form1 form = new Form1())
            {
                Assert.Equal(FormWindowState.Minimized, form.WindowState);
                Assert.False(form.ShowInTaskbar);
            }
        }

        [Fact]
        public void Closing_the_window_hides_it_and_Restore_brings_it_back()
        {
            TestFiles.WriteSettings(TestFiles.NoGrowlHost, "", minimized: true);

            using (Form1 form = new Form1())
            {
                form.Show();
                // Close on the shown form is expected to hide it rather than dispose it, since the
                // same instance is restored below.
                form.Close();
                Assert.False(form.Visible);

                // The restore item is reached through its field, because it is not in the form's
                // Controls collection.
                Field<ToolStripMenuItem>(form, "restoreToolStripMenuItem").PerformClick();

                Assert.True(form.Visible);
                Assert.Equal(FormWindowState.Normal, form.WindowState);
                Assert.True(form.ShowInTaskbar);
            }
        }
    }
}
