/*
 * Checks the rules that Form1 rests on, outside the window: reading, repairing and saving the
 * settings file, the sighting parser, and the countdown texts. The settings tests write a file
 * with TestFiles.WriteSettings and read it back through GetOrCreateSettingsFile. The parser test
 * passes TestFiles.Description text straight to the parser.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace IssFlyoverGrowler.Tests
{
    /// <summary>The rules that the jobs rest on: the settings file, the feed parser and the time texts.</summary>
    public class RuleTests
    {
        [Fact]
        public void A_bad_value_in_the_settings_file_replaces_it_with_the_defaults_and_keeps_it_as_bak()
        {
            TestFiles.WriteSettings(5000, TestFiles.Location("Home", "http://127.0.0.1/home.xml", "0.01:00:00"));
            // A port that is not a number makes the whole file unusable as settings.
            string bad = File.ReadAllText(TestFiles.SettingsFile).Replace("<ServerPort>5000", "<ServerPort>many");
            File.WriteAllText(TestFiles.SettingsFile, bad);

            Settings replaced = new Settings().GetOrCreateSettingsFile();

            Assert.Equal(23053, replaced.iPort);
            Assert.Equal("Chesapeake", replaced.sfuList.Single().name);
            // A second read still gives the default port, which shows that the defaults were
            // written back to disk.
            Assert.Equal(23053, new Settings().GetOrCreateSettingsFile().iPort);
            // The unreadable text is kept unchanged beside the new file as .bak.
            Assert.Equal(bad, File.ReadAllText(TestFiles.SettingsFile + ".bak"));
        }

        [Fact]
        public void Several_locations_and_lead_times_are_read()
        {
            // Lead times are TimeSpan texts in d.hh:mm:ss form, so "1.00:30:00" is one day and 30
            // minutes.
            TestFiles.WriteSettings(5000, TestFiles.Location("Home", "http://127.0.0.1/home.xml", "0.01:00:00", "1.00:30:00") +
                                          TestFiles.Location("Cabin", "http://127.0.0.1/cabin.xml", "0.00:10:00"), logging: true, password: "pw");

            Settings settings = new Settings().GetOrCreateSettingsFile();

            Assert.Equal(5000, settings.iPort);
            Assert.Equal("pw", settings.strServerPassword);
            Assert.True(settings.b_LoggingEnabled);
            Assert.Equal(new[] { "Home", "Cabin" }, settings.sfuList.Select(l => l.name));
            Assert.Equal("http://127.0.0.1/cabin.xml", settings.sfuList[1].spaceflightUrl);
            Assert.Equal(new[] { TimeSpan.FromHours(1), new TimeSpan(1, 0, 30, 0) }, settings.sfuList[0].notificationTimes);
        }

        [Fact]
        public void SaveSettings_writes_the_values_and_the_locations()
        {
            TestFiles.WriteSettings(5000, TestFiles.Location("Home", "http://127.0.0.1/home.xml", "0.00:10:00", "1.00:30:00") +
                                          TestFiles.Location("Cabin", "http://127.0.0.1/cabin.xml"));
            Settings settings = new Settings().GetOrCreateSettingsFile();
            settings.iPort = 6000;
            settings.b_StartMinimized = true;

            Settings.SaveSettings(settings);

            // A fresh read from disk shows that the changed values and the lists were all written,
            // not only kept in memory.
            Settings saved = new Settings().GetOrCreateSettingsFile();
            Assert.Equal(6000, saved.iPort);
            Assert.True(saved.b_StartMinimized);
            Assert.Equal(new[] { "Home", "Cabin" }, saved.sfuList.Select(l => l.name));
            Assert.Equal("http://127.0.0.1/home.xml", saved.sfuList[0].spaceflightUrl);
            Assert.Equal(new[] { TimeSpan.FromMinutes(10), new TimeSpan(1, 0, 30, 0) }, saved.sfuList[0].notificationTimes);
        }

        [Fact]
        public void The_parser_cuts_each_field_from_the_description()
        {
            DateTime start = new DateTime(2026, 12, 20, 18, 2, 0);

            // Each label in the description is followed by one space and each value by " <br/>",
            // which is the layout the parser's fixed offsets expect.
            IssSightingClass sighting = new IssSightingClass().ParseStringIntoIssSightingClass(TestFiles.Description(start));

            Assert.Equal(start, sighting.flyoverStart);
            Assert.Equal("4 minutes", sighting.duration);
            // The elevation text ends at the degree sign, so only the number 45 is converted.
            Assert.Equal(45, sighting.maxElevation);
            Assert.Equal("10 above NW", sighting.approach);
            Assert.Equal("12 above SE", sighting.departure);
        }

        [Fact]
        public void The_time_to_go_texts_join_days_hours_and_minutes()
        {
            // The form is built only to call its text methods, and empty settings keep it from
            // fetching or sending anything.
            TestFiles.WriteSettings(TestFiles.NoGrowlHost, "");
            using (Form1 form = new Form1())
            {
                Assert.Equal("in 2 days, 3 hours, 5 minutes", form.FriendlyTimeToGo(new TimeSpan(2, 3, 5, 0)));
                // Zero parts are dropped, so 3 days, 0 hours and 7 minutes gives no hours part. A
                // count of one drops the plural s.
                Assert.Equal("in 3 days, 7 minutes", form.FriendlyTimeToGo(new TimeSpan(3, 0, 7, 0)));
                Assert.Equal("in 2 hours, 1 minute", form.FriendlyTimeToGo(new TimeSpan(2, 1, 0)));
                Assert.Equal("in 1 hour", form.FriendlyTimeToGo(TimeSpan.FromHours(1)));
                Assert.Equal("in 5 minutes", form.FriendlyTimeToGo(TimeSpan.FromMinutes(5)));
                // Anything under a minute gives "Now", in both the long and the short form.
                Assert.Equal("Now", form.FriendlyTimeToGo(TimeSpan.FromSeconds(40)));

                Assert.Equal("1d 2h 5m", form.ShortFriendlyTimeToGo(new TimeSpan(1, 2, 5, 0)));
                // The short form drops zero parts the same way: 2 days, 0 hours and 4 minutes
                // gives "2d 4m".
                Assert.Equal("2d 4m", form.ShortFriendlyTimeToGo(new TimeSpan(2, 0, 4, 0)));
                Assert.Equal("Now", form.ShortFriendlyTimeToGo(TimeSpan.FromSeconds(40)));
            }
        }
    }
}
