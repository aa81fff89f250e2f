/*
 * Registers the application with a Growl server and sends it notifications, using the server
 * address, port, password and app name held in Settings. Every method builds its own
 * GrowlConnector from those settings, so no connection state is kept between calls. RegisterGrowl
 * declares two notification types, and the name passed to SendGrowl selects one of them.
 */
using Growl.Connector;
using System;
using System.Windows.Forms;

namespace IssFlyoverGrowler
{
    class Growler
    {
        public static void SendGrowl(string notificationName, string id, string title, string notificationText, Settings settings)
        {
            GrowlConnector growl = new GrowlConnector(settings.strServerPassword, settings.strServerAddress, settings.iPort);
            // The application name is the same strAppName that RegisterGrowl registers, which ties
            // this notification to that registration.
            Notification notification = new Notification(settings.strAppName, notificationName, null, title, notificationText);
            growl.Notify(notification);
        }
        private void SendGrowl(string notificationName, string id, string title, string notificationText, Settings settings, string callback)
        {
            GrowlConnector growl = new GrowlConnector(settings.strServerPassword, settings.strServerAddress, settings.iPort);
            Notification notification = new Notification(settings.strAppName, notificationName, null, title, notificationText);
            // The handler is attached before Notify so that a callback response for this
            // notification reaches growl_NotificationCallback.
            growl.NotificationCallback += growl_NotificationCallback;
            growl.Notify(notification);
        }
        private void growl_NotificationCallback(Response response, CallbackData callbackData, object state)
        {
            // Puts each callback field on its own line, separated by CRLF, for the message box.
            string msg = String.Format("Response Type: {0}\r\nNotification ID: {1}\r\nCallback Data: {2}\r\nCallback Data Type: {3}\r\n",
            callbackData.Result, callbackData.NotificationID, callbackData.Data, callbackData.Type);

            MessageBox.Show(msg,
                "Callback received", MessageBoxButtons.OK, MessageBoxIcon.Information,
                MessageBoxDefaultButton.Button1);
        }
        public static void RegisterGrowl(Settings appSettings)
        {
            Growl.Connector.Application application = new Growl.Connector.Application(appSettings.strAppName);
            GrowlConnector connector = new GrowlConnector( appSettings.strServerPassword, appSettings.strServerAddress, appSettings.iPort);
            // The embedded icon is converted to a bitmap once and shared by both notification
            // types below.
            application.Icon = IssFlyoverGrowler.Properties.Resources.ISS_trans3.ToBitmap();

            NotificationType notiIss = new NotificationType("ISS Flyover", "ISS Flyover");
            notiIss.Icon = application.Icon;
            NotificationType notiUpdate = new NotificationType("Application Update", "Application Update");
            notiUpdate.Icon = application.Icon;
            connector.Register(application,
                 new Growl.Connector.NotificationType[] { notiIss, notiUpdate });

        }
    }

}
