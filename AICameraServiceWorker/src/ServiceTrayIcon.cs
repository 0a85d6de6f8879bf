/*
 * Shows a tray icon, finds the metadata devices linked to cameras in the VideoOS configuration,
 * and creates one worker per metadata device. Two background threads then loop over every worker,
 * one calling the parse step and the other the send step. A one-second WinForms timer takes the
 * receive and send counts from each worker and shows them in the tray tooltip. Display must run
 * after construction to start the work, and Dispose stops the loops before it removes the servers.
 */
using System;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Threading;
using System.Collections.Generic;
using VideoOS.Platform;
using VideoOS.Platform.Data;

namespace AICameraServiceWorker
{
    internal class ServiceTrayIcon : IDisposable
    {
        private NotifyIcon m_NotifyIcon;
        private string title = "Elmebex AI Camera service for Milestone";

        /// <summary>
        /// Filled only in Display, before either thread starts; after that the threads and the
        /// timer only read it.
        /// </summary>
        List<AIObjectMetaWorker> lstAIObjectMetaWorker = new List<AIObjectMetaWorker>();
        /// <summary>
        /// Set by Dispose and checked by both loops at the start of each pass.
        /// </summary>
        private bool _stop;
        private bool bDebugLog = true;
        private Thread _threadXmlParse;
        private Thread _threadEventSend;
        private int nRcvDisplay = 0;
        private int nSendDisplay = 0;
        /// <summary>
        /// A WinForms timer raises Tick on the thread that created it, through its message loop.
        /// </summary>
        private System.Windows.Forms.Timer dispTimer;

        public ServiceTrayIcon()
        {
            m_NotifyIcon = new NotifyIcon();

            dispTimer = new System.Windows.Forms.Timer();
            dispTimer.Interval = 1000;
            dispTimer.Tick += new EventHandler(dispTimer_Tick);
            dispTimer.Start();
        }

        public void Dispose()
        {
            // Signals the loops to end and waits for the pass they are in before the servers are
            // removed.
            _stop = true;
            _threadXmlParse?.Join();
            _threadEventSend?.Join();
            dispTimer.Stop();
            dispTimer.Dispose();
            m_NotifyIcon.Dispose();
            VideoOS.Platform.SDK.Environment.RemoveAllServers();
        }

        public void Display()
        {
            // The icon file is looked for beside the executing assembly, not in the working
            // directory.
            Icon icon = new Icon(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "service.ico"));
            m_NotifyIcon.Icon = icon;
            m_NotifyIcon.Text = title;
            m_NotifyIcon.Visible = true;
            m_NotifyIcon.ContextMenu = null;

            // Returns top-level items only; AddMetadataSource descends into groups itself.
            List<Item> allCameras = Configuration.Instance.GetItemsByKind(Kind.Camera);
            AddMetadataSource(allCameras);

            _stop = false;

            _threadXmlParse = new Thread(RunXmlParse);
            _threadXmlParse.Name = "AICameraServiceWorker Thread Xml Parse";
            _threadXmlParse.Start();

            _threadEventSend = new Thread(RunEventSend);
            _threadEventSend.Name = "AICameraServiceWorker Thread Event Send";
            _threadEventSend.Start();

        }

        private void dispTimer_Tick(object sender, EventArgs e)
        {
            // Zeroed each tick, so the tooltip shows only counts gathered since the previous tick.
            nRcvDisplay = 0;
            nSendDisplay = 0;

            foreach(AIObjectMetaWorker worker in lstAIObjectMetaWorker)
            {
                // Exchange reads and zeroes each counter in one step, so an increment made by a
                // worker thread between the read and the reset is kept. For example, two workers
                // holding nRcv 12 and 3 give "Rcv: 15".
                nRcvDisplay += Interlocked.Exchange(ref worker.nRcv, 0);
                nSendDisplay += Interlocked.Exchange(ref worker.nSend, 0);
            }

            m_NotifyIcon.Text = title + "\nRcv: " + nRcvDisplay.ToString() + " Send: " + nSendDisplay.ToString();
        }



        /// <summary>
        /// Walks the item tree recursively; a null or empty list adds nothing.
        /// </summary>
        private void AddMetadataSource(List<Item> list)
        {
            if (list == null)
                return;
            if (list.Count == 0)
                return;

            foreach (Item item in list)
            {
                // An item counts as a camera only when its Kind is Camera and its ObjectId differs
                // from Kind.Camera; anything else is searched through its children.
                if (item.FQID.Kind == Kind.Camera && item.FQID.ObjectId != Kind.Camera)
                {
                    List<Item> relatedItems = item.GetRelated();
                    if (relatedItems != null)
                    {
                        foreach (Item relatedItem in relatedItems)
                        {
                            // Each related metadata item gets its own worker, so a camera with two
                            // metadata devices yields two workers.
                            if (relatedItem.FQID.Kind == Kind.Metadata)
                            {
                                AIObjectMetaWorker worker = new AIObjectMetaWorker();

                                try
                                {
                                    // The worker is added only if initialisation succeeds; a
                                    // failure drops it and the scan goes on.
                                    worker.InitMetadataSource(item, relatedItem);
                                    lstAIObjectMetaWorker.Add(worker);
                                }
                                catch (System.Exception)
                                {
                                    worker = null;
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (item.HasChildren != HasChildren.No)
                        AddMetadataSource(item.GetChildren());
                }
            }
        }


        private void RunXmlParse()
        {
            while (!_stop)
            {
                // Workers run one after another, so a slow DoXmlParse delays the rest of the pass.
                foreach (AIObjectMetaWorker worker in lstAIObjectMetaWorker)
                {
                    worker.DoXmlParse();
                }
                Thread.Sleep(5);
            }
            // The thread clears its own field once its loop has ended.
            _threadXmlParse = null;
        }

        private void RunEventSend()
        {
            while (!_stop)
            {
                foreach (AIObjectMetaWorker worker in lstAIObjectMetaWorker)
                {
                    // Runs independently of the parse loop, on its own five-millisecond cycle.
                    worker.DoEventSend();
                }
                Thread.Sleep(5);
            }
            _threadEventSend = null;
        }

    } //end class ServiceTrayIcon

}
