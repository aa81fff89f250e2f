using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using Xunit;

// The tests share one settings folder and Form1's static state, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IssFlyoverGrowler.Tests
{
    /// <summary>
    /// Points ApplicationData (XDG_CONFIG_HOME under Mono) at a temporary folder before any test
    /// touches Form1, and writes the settings file and the feeds that the program reads.
    /// </summary>
    static class TestFiles
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "IssFlyoverGrowlerTests-" + Guid.NewGuid().ToString("N"));
        public static readonly string SettingsFolder = Path.Combine(Root, "IssFlyoverGrowler");
        public static readonly string SettingsFile = Path.Combine(SettingsFolder, "IssFlyoverGrowler.xml");
        /// <summary>A port where no Growl host listens: the tests that use it show that Form1 starts all the same.</summary>
        public const int NoGrowlHost = 1;
        private static int _passCount;

        static TestFiles()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Root);
        }

        public static void WriteSettings(int port, string feeds, bool logging = false, bool minimized = false,
                                         bool updates = false, string password = "")
        {
            Directory.CreateDirectory(SettingsFolder);
            File.WriteAllText(SettingsFile,
                "<IssFlyoverGrowler><StartMinimized>" + minimized + "</StartMinimized><ServerAddress>127.0.0.1</ServerAddress>" +
                "<ServerPassword>" + password + "</ServerPassword><ServerPort>" + port + "</ServerPort>" +
                "<LoggingEnabled>" + logging + "</LoggingEnabled><CheckServerForApplicationUpdates>" + updates +
                "</CheckServerForApplicationUpdates><Urls>" + feeds + "</Urls></IssFlyoverGrowler>");
        }

        /// <summary>Runs the action with every web request sent to a proxy on the given loopback port.</summary>
        public static void ThroughProxy(int port, Action action)
        {
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
            try
            {
                action();
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
            }
        }

        public static string Location(string name, string feedUrl, params string[] times)
        {
            return "<SpaceflightUrl><Url>" + feedUrl + "</Url><Name>" + name + "</Name><NotificationTimes>" +
                   string.Concat(times.Select(t => "<Time>" + t + "</Time>")) + "</NotificationTimes></SpaceflightUrl>";
        }

        /// <summary>
        /// A pass start that no earlier test used, whole seconds, about the given time from now:
        /// Form1 keeps its alert timers in a static list keyed by start time.
        /// </summary>
        public static DateTime PassIn(TimeSpan fromNow)
        {
            DateTime now = DateTime.Now;
            return new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second)
                   + fromNow + TimeSpan.FromSeconds(Interlocked.Increment(ref _passCount));
        }

        public static string Description(DateTime start)
        {
            return "Title: ISS <br/> Date: " + start.ToString("yyyy-MM-dd") + " <br/> Time: " + start.ToString("HH:mm:ss") +
                   " <br/> Duration: 4 minutes <br/> Maximum Elevation: 45° <br/> Approach: 10 above NW <br/> Departure: 12 above SE <br/>";
        }

        /// <summary>Writes an RSS feed with one item per pass, titled "Pass N", and returns its file URL.</summary>
        public static string WriteFeed(params DateTime[] passes)
        {
            string path = Path.Combine(Root, Guid.NewGuid().ToString("N") + ".xml");
            string items = string.Concat(passes.Select((p, i) => "<item><title>Pass " + (i + 1) + "</title><description>" +
                                                                SecurityElement.Escape(Description(p)) + "</description></item>"));
            File.WriteAllText(path, "<rss version=\"2.0\"><channel><title>Sightings</title>" + items + "</channel></rss>", Encoding.UTF8);
            return new Uri(path).AbsoluteUri;
        }
    }

    /// <summary>
    /// A loopback server that records each request. A GNTP request is read to the end (the client
    /// closes its sending side) and answered -OK; an HTTP request is read to its blank line and
    /// answered with HttpBody.
    /// </summary>
    sealed class Receiver : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<string> _requests = new List<string>();
        public string HttpBody;

        public Receiver()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        public string[] Notifications
        {
            get { lock (_requests) return _requests.Where(r => r.StartsWith("GNTP/1.0 NOTIFY")).ToArray(); }
        }

        public string[] Requests
        {
            get { lock (_requests) return _requests.ToArray(); }
        }

        /// <summary>The first request that holds the text, waiting up to the given time for it.</summary>
        public string WaitFor(string text, int seconds = 10)
        {
            for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(50))
            {
                string found = Requests.FirstOrDefault(r => r.Contains(text));
                if (found != null)
                    return found;
            }
            return null;
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = _listener.AcceptTcpClient())
                    {
                        NetworkStream stream = client.GetStream();
                        MemoryStream received = new MemoryStream();
                        byte[] buffer = new byte[8192];
                        string text = "";
                        int n;
                        while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            received.Write(buffer, 0, n);
                            text = Encoding.UTF8.GetString(received.ToArray());
                            if (text.StartsWith("GET") && text.Contains("\r\n\r\n"))
                                break;
                        }
                        lock (_requests) _requests.Add(text);
                        string reply = text.StartsWith("GET")
                            ? "HTTP/1.0 200 OK\r\nContent-Type: text/xml\r\nContent-Length: " + Encoding.UTF8.GetByteCount(HttpBody) + "\r\n\r\n" + HttpBody
                            : "GNTP/1.0 -OK NONE\r\n\r\n";
                        byte[] bytes = Encoding.UTF8.GetBytes(reply);
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
