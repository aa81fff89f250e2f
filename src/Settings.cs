using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace IssFlyoverGrowler
{
    class Settings
    {
        public string strAppName = "ISS Flyover Growler"; //To match Growl's settings folder, we need the exact same app name
        private bool startMinimized; //Bool for starting the Growl Notifier window minimized
        private string serverAddress; //String for ip address of computer we will be sending the growl notifications to
        private string serverPassword; //String for network password of computer running Growl for Windows
        public List<SpaceflightUrlClass> sfuList = new List<SpaceflightUrlClass>();
        private bool loggingEnabled;
        private bool checkServerForApplicationUpdates;
        private int port;

        public bool b_StartMinimized { get { return startMinimized; } set { startMinimized = value; } }
        public string strServerAddress { get { return serverAddress; } set { serverAddress = value; } }
        public string strServerPassword { get { return serverPassword; } set { serverPassword = value; } }

        public bool b_LoggingEnabled { get { return loggingEnabled; } set { loggingEnabled = value; } }
        public bool b_checkServerForApplicationUpdates { get { return checkServerForApplicationUpdates; } set { checkServerForApplicationUpdates = value; } }

        public int iPort { get { return port; } set { port = value; } }

        internal static void SaveSettings(Settings newSettings)
        {
            // Writes the whole file from scratch, creating or overwriting it. The Urls section holds
            // newSettings.sfuList, each lead time in the d.hh:mm:ss form that ReadXmlFile reads.
            string strXmlPath = (Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)) + @"\IssFlyoverGrowler\IssFlyoverGrowler.xml";
            // A null encoding makes the writer use UTF-8. This throws if the IssFlyoverGrowler
            // folder does not exist yet, and only GetOrCreateSettingsFile creates that folder.
            XmlTextWriter writer = new XmlTextWriter(strXmlPath, null);
            writer.Formatting = Formatting.Indented;
            writer.WriteStartDocument(false);
            writer.WriteComment("Stores settings for the ISS Flyover Application");
            writer.WriteStartElement("IssFlyoverGrowler");
            writer.WriteElementString("StartMinimized", newSettings.b_StartMinimized.ToString());
            writer.WriteElementString("ServerAddress", newSettings.strServerAddress); // IP address the Growl server computer
            writer.WriteElementString("ServerPassword", newSettings.strServerPassword);
            writer.WriteElementString("ServerPort", newSettings.iPort.ToString()); // port number that Growl for Windows is set up to run on
            writer.WriteElementString("LoggingEnabled", newSettings.b_LoggingEnabled.ToString());
            writer.WriteElementString("CheckServerForApplicationUpdates", newSettings.b_checkServerForApplicationUpdates.ToString());

            writer.WriteStartElement("Urls");
            // The two WriteEndElement calls in the loop close NotificationTimes and SpaceflightUrl.
            // The two after it close Urls and the IssFlyoverGrowler root, so any new element must
            // go between matching start and end calls.
            foreach (SpaceflightUrlClass sfu in newSettings.sfuList)
            {
                writer.WriteStartElement("SpaceflightUrl");
                writer.WriteElementString("Url", sfu.spaceflightUrl);
                writer.WriteElementString("Name", sfu.name);
                writer.WriteStartElement("NotificationTimes");
                foreach (TimeSpan time in sfu.notificationTimes)
                    writer.WriteElementString("Time", time.ToString(@"d\.hh\:mm\:ss"));

                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteEndElement();

            writer.Flush();
            writer.Close();
        }
        /// <summary>
        /// Any failure while reading, including a missing file, bad XML, a bad bool or int, or a
        /// bad TimeSpan, lands in the catch and rewrites the file with defaults. A corrupt file is
        /// therefore replaced rather than reported, and kept as IssFlyoverGrowler.xml.bak.
        /// </summary>
        public Settings GetOrCreateSettingsFile()
        {
            string strXmlPath = (Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)) + @"\IssFlyoverGrowler\IssFlyoverGrowler.xml";
            string folderPath = (Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)) + @"\IssFlyoverGrowler";
            try
            {
                return ReadXmlFile();
            }
            catch
            {
                // A failure to create the folder is only shown to the user. The write below then
                // fails too and falls through to its own message.
                try
                {
                    if (!Directory.Exists(folderPath))
                    {
                        Directory.CreateDirectory(folderPath);
                    }    
                }
                catch (Exception e)
                {
                    System.Windows.Forms.MessageBox.Show("There was an error creating the settings folder at\n" + folderPath + "\nThe error returned was " + e.Message);
                }
                // These values should stay in step with the defaults passed to
                // SelectSingleNodeSafe in ReadXmlFile, so a missing element and a fresh file
                // behave alike.
                try
                {
                    // A file that could not be read is kept beside the defaults, so the user's
                    // settings are not lost.
                    if (File.Exists(strXmlPath))
                        File.Copy(strXmlPath, strXmlPath + ".bak", true);
                    XmlTextWriter writer = new XmlTextWriter(strXmlPath, null);
                    writer.Formatting = Formatting.Indented;
                    writer.WriteStartDocument(false);
                    writer.WriteComment("Stores settings for the ISS Flyover Growler Application");
                    writer.WriteStartElement("IssFlyoverGrowler");
                    writer.WriteElementString("StartMinimized", "false");
                    writer.WriteElementString("ServerAddress", "127.0.0.1");
                    writer.WriteElementString("ServerPassword", ""); 
                    writer.WriteElementString("ServerPort", "23053");
                    writer.WriteElementString("LoggingEnabled", "false");
                    writer.WriteElementString("CheckServerForApplicationUpdates", "true");                 
                    writer.WriteStartElement("Urls");
                    writer.WriteStartElement("SpaceflightUrl");
                    writer.WriteComment("Ensure the url is properly encoded, such as replacing ampersands with &amp;");
                    writer.WriteElementString("Url", "http://spaceflight.nasa.gov/realdata/sightings/cities/rss/index.cgi?country=United_States&region=Virginia&city=Chesapeake");
                    writer.WriteElementString("Name", "Chesapeake");
                    writer.WriteStartElement("NotificationTimes");
                    writer.WriteElementString("Time", "0.01:00:00");
     
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndElement();

                    writer.WriteEndElement();

                    writer.Flush();
                    writer.Close();
                    // Reads the defaults just written into this instance, which also replaces any
                    // values that a failed read had already set.
                    return ReadXmlFile();
                }
                catch (Exception e)
                {
                    System.Windows.Forms.MessageBox.Show("There was an error writing to the settings file at\n" + strXmlPath + "\nThe error returned was " + e.Message);
                    // When the file cannot be written, this fallback instance also has null
                    // strings, port 0 and no feeds.
                    return new Settings();
                }
            }
        }
        private Settings ReadXmlFile()
        {
            string strXmlPath = (Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)) + @"\IssFlyoverGrowler\IssFlyoverGrowler.xml";
            XmlDocument settingsDoc = new XmlDocument();
            // A null resolver stops the document from fetching any external DTD or entity while
            // loading.
            settingsDoc.XmlResolver = null;
            settingsDoc.Load(strXmlPath);
            // Clearing first lets repeated reads on the same instance replace the feed list
            // instead of appending duplicates.
            sfuList.Clear();
            // Only a missing element falls back to its default. Present text that is not "true",
            // "false", or a valid integer makes Convert throw, which ends the whole read.
            b_StartMinimized = Convert.ToBoolean(SelectSingleNodeSafe(settingsDoc, "/IssFlyoverGrowler/StartMinimized", "false"));
            strServerAddress = SelectSingleNodeSafe(settingsDoc, "/IssFlyoverGrowler/ServerAddress", "127.0.0.1");
            strServerPassword = SelectSingleNodeSafe(settingsDoc, "/IssFlyoverGrowler/ServerPassword", "");
            iPort = Convert.ToInt32( SelectSingleNodeSafe(settingsDoc, "/IssFlyoverGrowler/ServerPort", "23053") );
            b_LoggingEnabled = Convert.ToBoolean(SelectSingleNodeSafe(settingsDoc, "/IssFlyoverGrowler/LoggingEnabled", "false"));
            b_checkServerForApplicationUpdates = Convert.ToBoolean(SelectSingleNodeSafe(settingsDoc, "/IssFlyoverGrowler/CheckServerForApplicationUpdates", "true"));

            //looking for this node format
            //    <Urls>
            //      <SpaceflightUrl>
            //        <Url>http://spaceflight.nasa.gov/realdata/sightings/cities/rss/index.cgi?country=United_States&amp;region=Virginia&amp;city=Chesapeake</Url>
            //        <Name>Chesapeake</Name>
            //        <NotificationTimes>
            //          <Time>0.01:00:00</Time>
            //        </NotificationTimes>
            //      </SpaceflightUrl>
            //    </Urls>

            {
                // The relative path works here because SelectNodes is called on the document node,
                // whose child is the root element.
                XmlNodeList spaceflightUrlNodeList = settingsDoc.SelectNodes("IssFlyoverGrowler/Urls/SpaceflightUrl");
                foreach (XmlNode node in spaceflightUrlNodeList)
                {
                    SpaceflightUrlClass sfu = new SpaceflightUrlClass();
                    // Url and Name are required. If either is missing, SelectSingleNode returns
                    // null and InnerText throws, so the whole file is treated as unreadable.
                    sfu.spaceflightUrl = node.SelectSingleNode("Url").InnerText;
                    sfu.name = node.SelectSingleNode("Name").InnerText;
                    sfu.notificationTimes.Clear();
                    XmlNodeList notificationTimeNodes = node.SelectNodes("NotificationTimes/Time");
                    foreach (XmlNode subNode in notificationTimeNodes)
                    {
                        string timeString = subNode.InnerText;
                        // The time uses the d.hh:mm:ss form. For example, 0.01:00:00 is one hour
                        // and 1.00:30:00 is a day and a half hour. A malformed value throws and
                        // aborts the read.
                        TimeSpan thisTimeSpan = TimeSpan.Parse(timeString);
                        sfu.notificationTimes.Add(thisTimeSpan);
                    }
                    sfuList.Add(sfu);
                }
            }

            return this;
        }
        /// <summary>
        /// Returns defaultReturn when the node is absent, since calling InnerText on the null
        /// result throws. An element that is present but empty returns an empty string, not the
        /// default.
        /// </summary>
        private string SelectSingleNodeSafe(XmlDocument settingsDoc, string xpath, string defaultReturn)
        {
            string strResult = "";
            try
            {
                strResult = settingsDoc.SelectSingleNode(xpath).InnerText; 
            }
            catch
            {
                strResult = defaultReturn;
            }
            return strResult;
        }
    }
}
