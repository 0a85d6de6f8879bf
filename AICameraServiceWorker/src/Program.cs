/*
 * Runs the service as a single-instance tray application. A named mutex stops a second copy, the
 * VideoOS SDK is initialised, and the program logs in to the management server on localhost with
 * the current Windows credentials. If that login throws, it falls back to a login dialog whose
 * callback sets Connected. Only when connected does it show the tray icon and run the message
 * loop.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using VideoOS.Platform;
using VideoOS.Platform.SDK;
using System.Net;

using LoginDialogForm = VideoOS.Platform.SDK.UI.LoginDialog.DialogLoginForm;




namespace AICameraServiceWorker
{
    static class Program
    {
        static bool Connected;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            bool createdNew;
            // The process owns the mutex from creation; a second process finds the name already in
            // use and exits at once.
            Mutex mutex = new Mutex(true, "MUTEX_ELMEBEX_AICAMERASERVER_MILESTONE", out createdNew);
            if (!createdNew)
            {
                mutex.Dispose();
                Application.Exit();
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            VideoOS.Platform.SDK.Environment.Initialize();
            VideoOS.Platform.SDK.Media.Environment.Initialize();

            var uriBuilder = new UriBuilder("http://localhost");
            Uri uriManagementServer = uriBuilder.Uri;
            VideoOS.Platform.SDK.Environment.AddServer(uriManagementServer, CredentialCache.DefaultNetworkCredentials, false);
            try
            {
                VideoOS.Platform.SDK.Environment.Login(uriManagementServer, false);
                Connected = true;
            }
            catch (System.Exception)
            {
                Application.Run(new LoginDialogForm(SetLoginResult));
            }

            if (Connected)
            {
                try
                {
                    // Application.Run blocks until the message loop exits; the using block then
                    // disposes the tray icon.
                    using (ServiceTrayIcon ti = new ServiceTrayIcon())
                    {
                        ti.Display();                        
                        Application.Run();
                    }
                }
                catch (System.Exception exp)
                {
                    System.Diagnostics.Debug.WriteLine("@Main : " + exp.Message + ", StackTrace : " + exp.StackTrace);
                }
            }

            // The mutex is released only after the tray loop or the login dialog has ended.
            mutex.ReleaseMutex();
            mutex.Dispose();
        }

        private static void SetLoginResult(bool connected)
        {
            Connected = connected;
        }
    }
}
