/*
 * Checks the GNTP traffic that Form1 and Growler send by pointing the settings at a loopback
 * Receiver and reading back the raw requests it recorded. Registration and the no-passes notice
 * are expected while Form1 is being constructed. The flyover alert comes later from a timer, so
 * that test polls for it. The update tests also route Form1's web request through a second
 * Receiver acting as the HTTP proxy, which serves the appdata body each case sets.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace IssFlyoverGrowler.Tests
{
    /// <summary>The notifications, received from the program by a GNTP receiver of the test's own.</summary>
    public class GrowlTests
    {
        [Fact]
        public void Start_registers_both_types_and_the_alert_goes_out_at_the_lead_time()
        {
            // 61 seconds plus PassIn's added seconds, with a one-minute lead time, puts the alert
            // a few seconds after start, inside the 20-second wait below.
            DateTime pass = TestFiles.PassIn(TimeSpan.FromSeconds(61));
            using (Receiver growl = new Receiver())
            {
                TestFiles.WriteSettings(growl.Port, TestFiles.Location("Home", TestFiles.WriteFeed(pass), "0.00:01:00"));

                using (new Form1())
                {
                    // The first recorded request must be the registration, sent before any
                    // notification.
                    string register = growl.Requests.First();
                    // No password is set, so the request line carries no key hash. The application
                    // icon is an image, so it is sent as a resource and named by a resource URL.
                    Assert.StartsWith("GNTP/1.0 REGISTER NONE\r\nApplication-Name: ISS Flyover Growler\r\nApplication-Icon: x-growl-resource://", register);
                    // Register puts a blank line before each notification type's headers, and two
                    // types are expected.
                    Assert.Contains("Notifications-Count: 2\r\n\r\nNotification-Name: ISS Flyover\r\n", register);
                    Assert.Contains("\r\n\r\nNotification-Name: Application Update\r\n", register);
                    // An Identifier block shows that at least one image resource was appended
                    // after the headers.
                    Assert.Contains("\r\nIdentifier: ", register);

                    string alert = growl.WaitFor("Home: Pass 1", 20);
                    Assert.NotNull(alert);
                    Assert.Contains("Notification-Name: ISS Flyover\r\n", alert);
                    // The connector turns CRLF in the text into LF, so the body lines are joined
                    // by \n and only the header itself ends in \r\n.
                    Assert.Contains("Notification-Text: Flyover begins in 1 minute\nFlyover Date: " + pass.ToShortDateString() +
                                    "\nFlyover Time: " + pass.ToShortTimeString() + "\nDuration: 4 minutes\nMaximum Elevation: 45" +
                                    "\nApproach: 10 above NW\nDeparture: 12 above SE\r\n", alert);
                    // The title must end in a parenthesised part, whose content this test leaves
                    // open.
                    Assert.Matches(@"Notification-Title: Home: Pass 1 \(.+\)\r\n", alert);
                }
            }
        }

        [Fact]
        public void A_feed_with_no_pass_to_come_sends_Zero_items_in_the_list()
        {
            using (Receiver growl = new Receiver())
            {
                // The only pass ended two hours ago, so the location has nothing to come and a
                // single notice is expected.
                TestFiles.WriteSettings(growl.Port, TestFiles.Location("Cabin", TestFiles.WriteFeed(TestFiles.PassIn(TimeSpan.FromHours(-2))), "0.01:00:00"));

                using (new Form1())
                {
                    string notice = growl.Notifications.Single();
                    Assert.Contains("Notification-Title: Zero items in the list (", notice);
                    Assert.Contains("Notification-Text: There are no upcoming flyovers in Cabin.\r\n", notice);
                }
            }
        }

        [Fact]
        public void SendGrowl_sends_a_notification_and_a_password_puts_its_key_hash_on_the_request_line()
        {
            using (Receiver growl = new Receiver())
            {
                TestFiles.WriteSettings(growl.Port, "", password: "s3cret");

                // Sends directly, with settings read from the file just written, so that the
                // password reaches the connector.
                Growler.SendGrowl("ISS Flyover", null, "Hello", "World", new Settings().GetOrCreateSettingsFile());

                string request = growl.Notifications.Single();
                Assert.Contains("\r\nNotification-Name: ISS Flyover\r\nNotification-Title: Hello\r\nNotification-Text: World\r\n", request);
                // Captures the 32-digit key hash and the salt hex from the request line.
                Match hash = Regex.Match(request, "^GNTP/1.0 NOTIFY NONE MD5:([0-9A-F]{32})\\.([0-9A-F]+)\r\n");
                Assert.True(hash.Success, request);
                // Turns the salt hex back into bytes two digits at a time.
                byte[] salt = Enumerable.Range(0, hash.Groups[2].Value.Length / 2)
                    .Select(i => Convert.ToByte(hash.Groups[2].Value.Substring(i * 2, 2), 16)).ToArray();
                MD5 md5 = MD5.Create();
                // Recomputes MD5(MD5(password bytes + salt)) and expects it to equal the hash that
                // was sent.
                byte[] key = md5.ComputeHash(Encoding.UTF8.GetBytes("s3cret").Concat(salt).ToArray());
                Assert.Equal(BitConverter.ToString(md5.ComputeHash(key)).Replace("-", ""), hash.Groups[1].Value);
            }
        }

        /// <summary>
        /// Starts Form1 with the update check on, its request going through a proxy on the given
        /// loopback port (where the test's update server answers, or nothing listens).
        /// </summary>
        private static void StartWithUpdateCheckThrough(int proxyPort, Receiver growl)
        {
            // updates: true turns the check on, and an empty location list keeps any feed traffic
            // out of the two receivers.
            TestFiles.WriteSettings(growl.Port, "", updates: true);
            // The form is disposed at once, so the asserts that follow only see what the update
            // check did during construction.
            TestFiles.ThroughProxy(proxyPort, () => new Form1().Dispose());
        }

        /// <summary>
        /// In the first case the build date is new and the link is on the update server. In the
        /// second the date is not new, and in the third the link points at another host, so only
        /// the first case is announced.
        /// </summary>
        [Theory]
        [InlineData("20261213", "http://updates.example/new", true)]
        [InlineData("20110730", "http://updates.example/new", false)]
        [InlineData("20261213", "http://elsewhere.example/new", false)]
        public void The_update_check_announces_only_a_different_build_date_with_a_link_on_its_server(string buildDate, string link, bool announced)
        {
            using (Receiver growl = new Receiver())
            using (Receiver updateServer = new Receiver())
            {
                // The Receiver answers the proxied GET with this body.
                updateServer.HttpBody = "<appdata><latest_version>2.0</latest_version><build_date>" + buildDate +
                                        "</build_date><url>" + link + "</url></appdata>";
                StartWithUpdateCheckThrough(updateServer.Port, growl);

                // A request sent through a proxy carries the full URL on its request line, so it
                // starts with UPDATE_CHECKER_URL and its query.
                Assert.StartsWith("GET " + Form1.UPDATE_CHECKER_URL + "?app_name=", updateServer.Requests.Single());
                string[] notices = growl.Notifications;
                Assert.Equal(announced, notices.Length == 1);
                if (announced)
                {
                    Assert.Contains("\r\nNotification-Name: Application Update\r\n", notices[0]);
                    Assert.Contains("Please check http://updates.example/new for details.", notices[0]);
                    // The link is also sent as the callback target that the Growl host opens on a
                    // click.
                    Assert.Contains("\r\nNotification-Callback-Target: http://updates.example/new\r\n", notices[0]);
                }
            }
        }

        [Fact]
        public void An_unreachable_update_server_sends_nothing()
        {
            using (Receiver growl = new Receiver())
            {
                // Nothing listens on port 1, so the update request fails and no notice may follow.
                StartWithUpdateCheckThrough(1, growl);
                Assert.Empty(growl.Notifications);
            }
        }
    }
}
