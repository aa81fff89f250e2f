// Stand-in for the Growl.Connector library (the GNTP client of Growl for Windows), which no
// package registry serves. It holds only the members that IssFlyoverGrowler calls, and each
// Register or Notify sends one real GNTP/1.0 request over TCP to the Growl host.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace Growl.Connector
{
    public class Application
    {
        public Application(string name) { Name = name; }
        public string Name { get; private set; }
        /// <summary>An Image, sent along with the request, or a string, sent as the icon's URL.</summary>
        public object Icon { get; set; }
    }

    public class NotificationType
    {
        public NotificationType(string name, string displayName) { Name = name; DisplayName = displayName; }
        public string Name { get; private set; }
        public string DisplayName { get; private set; }
        public object Icon { get; set; }
    }

    public class Notification
    {
        public Notification(string applicationName, string notificationName, string id, string title, string text)
        {
            ApplicationName = applicationName;
            Name = notificationName;
            ID = id;
            Title = title;
            Text = text;
        }
        public string ApplicationName { get; private set; }
        public string Name { get; private set; }
        public string ID { get; private set; }
        public string Title { get; private set; }
        public string Text { get; private set; }
        public object Icon { get; set; }
    }

    /// <summary>The URL that the Growl host opens when the notification is clicked.</summary>
    public class CallbackContext
    {
        public CallbackContext(string url) { Url = url; }
        public string Url { get; private set; }
    }

    public class CallbackData
    {
        public string Result { get; set; }
        public string NotificationID { get; set; }
        public string Data { get; set; }
        public string Type { get; set; }
    }

    public class Response
    {
    }

    public delegate void NotificationCallbackEventHandler(Response response, CallbackData callbackData, object state);

    public class GrowlConnector
    {
        private readonly string password;
        private readonly string hostname;
        private readonly int port;

        public GrowlConnector(string password, string hostname, int port)
        {
            this.password = password;
            this.hostname = hostname;
            this.port = port;
        }

        /// <summary>
        /// Declared for its subscribers. No request here asks for a socket callback, so it is never raised.
        /// </summary>
#pragma warning disable 67
        public event NotificationCallbackEventHandler NotificationCallback;
#pragma warning restore 67

        public void Register(Application application, NotificationType[] notificationTypes)
        {
            Request request = new Request();
            request.Header("Application-Name", application.Name);
            request.Icon("Application-Icon", application.Icon);
            request.Header("Notifications-Count", notificationTypes.Length.ToString());
            foreach (NotificationType type in notificationTypes)
            {
                request.Headers.Append("\r\n");
                request.Header("Notification-Name", type.Name);
                request.Header("Notification-Display-Name", type.DisplayName);
                request.Header("Notification-Enabled", "True");
                request.Icon("Notification-Icon", type.Icon);
            }
            Send("REGISTER", request);
        }

        public void Notify(Notification notification)
        {
            Notify(notification, null);
        }

        public void Notify(Notification notification, CallbackContext callbackContext)
        {
            Request request = new Request();
            request.Header("Application-Name", notification.ApplicationName);
            request.Header("Notification-Name", notification.Name);
            request.Header("Notification-ID", notification.ID);
            request.Header("Notification-Title", notification.Title);
            request.Header("Notification-Text", notification.Text.Replace("\r\n", "\n"));
            request.Icon("Notification-Icon", notification.Icon);
            if (callbackContext != null)
                request.Header("Notification-Callback-Target", callbackContext.Url);
            Send("NOTIFY", request);
        }

        /// <summary>
        /// Sends the request and reads the host's reply line. A host that can't be reached, or
        /// that answers -ERROR, is not reported: the call returns all the same.
        /// </summary>
        private void Send(string messageType, Request request)
        {
            try
            {
                MemoryStream message = new MemoryStream();
                Write(message, "GNTP/1.0 " + messageType + " NONE" + KeyHash() + "\r\n" + request.Headers + "\r\n");
                foreach (KeyValuePair<string, byte[]> resource in request.Resources)
                {
                    Write(message, "Identifier: " + resource.Key + "\r\nLength: " + resource.Value.Length + "\r\n\r\n");
                    message.Write(resource.Value, 0, resource.Value.Length);
                    Write(message, "\r\n\r\n");
                }
                using (TcpClient client = new TcpClient(hostname, port))
                {
                    client.ReceiveTimeout = 10000;
                    NetworkStream stream = client.GetStream();
                    message.WriteTo(stream);
                    client.Client.Shutdown(SocketShutdown.Send);
                    new StreamReader(stream).ReadLine();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// " MD5:keyhash.salt" for a password, where key = MD5(password bytes + salt) and
        /// keyhash = MD5(key); nothing without one.
        /// </summary>
        private string KeyHash()
        {
            if (String.IsNullOrEmpty(password))
                return "";
            byte[] salt = new byte[16];
            RandomNumberGenerator.Create().GetBytes(salt);
            byte[] passwordBytes = Encoding.UTF8.GetBytes(password);
            byte[] keyBasis = new byte[passwordBytes.Length + salt.Length];
            passwordBytes.CopyTo(keyBasis, 0);
            salt.CopyTo(keyBasis, passwordBytes.Length);
            MD5 md5 = MD5.Create();
            return " MD5:" + Hex(md5.ComputeHash(md5.ComputeHash(keyBasis))) + "." + Hex(salt);
        }

        private static string Hex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "");
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        private class Request
        {
            public readonly StringBuilder Headers = new StringBuilder();
            public readonly Dictionary<string, byte[]> Resources = new Dictionary<string, byte[]>();

            public void Header(string name, string value)
            {
                if (value != null)
                    Headers.Append(name + ": " + value + "\r\n");
            }

            /// <summary>
            /// A string icon is sent as its URL; an Image is sent as PNG bytes after the headers,
            /// named by the hex MD5 of those bytes.
            /// </summary>
            public void Icon(string name, object icon)
            {
                Image image = icon as Image;
                if (image == null)
                {
                    Header(name, icon as string);
                    return;
                }
                MemoryStream png = new MemoryStream();
                image.Save(png, ImageFormat.Png);
                byte[] data = png.ToArray();
                string id = Hex(MD5.Create().ComputeHash(data));
                Resources[id] = data;
                Header(name, "x-growl-resource://" + id);
            }
        }
    }
}
