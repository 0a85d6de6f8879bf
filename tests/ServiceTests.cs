/*
 * These tests drive the service program, its tray icon and single workers against throwaway site
 * folders built by TestSite. Each test creates a site, adds camera folders of XML packets, logs in
 * with VIDEOOS_SITE pointing at that folder, then runs Main, a ServiceTrayIcon or one
 * AIObjectMetaWorker. Private queues, counters and flags are read and private methods called
 * through reflection. Sent events are checked as tab-separated lines of the site's events.txt,
 * with the camera name first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AICameraServiceWorker;
using VideoOS.Platform;
using VideoOS.Platform.Data;
using VideoOS.Platform.SDK.UI.LoginDialog;
using Xunit;
using static Tests.TestSite;

namespace Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// Call finds Main by reflection, including non-public methods, and invokes it statically
        /// because the target is a Type.
        /// </summary>
        private static void RunMain() => Call(typeof(Program), "Main");

        /// <summary>Runs Main on this thread; onTick runs in its message loop every 200 ms until it returns false.</summary>
        private static void RunMainWith(Func<bool> onTick)
        {
            // A Windows Forms timer raises Tick on the thread that pumps messages, so onTick runs
            // inside Main's own message loop and can reach its forms; the using disposes the timer
            // once Main returns.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                // Returning false disables the timer, which ends the polling; returning true keeps
                // it ticking every 200 ms.
                timer.Tick += (sender, e) => timer.Enabled = onTick();
                timer.Start();
                RunMain();
            }
        }

        /// <summary>Parses one packet as a worker of a camera named "Cam" does.</summary>
        private static AIObjectMetaWorker Parse(string packet, out string site)
        {
            // The camera folder gets one empty packet file, so the worker has a metadata source to
            // bind to.
            site = Create();
            AddCamera(site, "Cam", "");
            LogIn(site);
            Item camera = Configuration.Instance.GetItemsByKind(Kind.Camera)[0];
            AIObjectMetaWorker worker = new AIObjectMetaWorker();
            worker.InitMetadataSource(camera, camera.GetRelated()[0]);
            // The packet goes straight into the worker's private XML queue, skipping live
            // delivery, and DoXmlParse turns it into events on _queueEvent.
            Get<ConcurrentQueue<string>>(worker, "_queueXml").Enqueue(packet);
            worker.DoXmlParse();
            return worker;
        }

        /// <summary>
        /// ToArray copies the queue without dequeuing, so a later DoEventSend still finds the
        /// events.
        /// </summary>
        private static AnalyticsEvent[] Events(AIObjectMetaWorker worker) => Get<ConcurrentQueue<AnalyticsEvent>>(worker, "_queueEvent").ToArray();

        [Fact]
        public void ASecondInstanceEndsAtOnce()
        {
            // With no site in the environment, Main falls back to its login dialog.
            System.Environment.SetEnvironmentVariable("VIDEOOS_SITE", null);
            bool secondEnded = false;
            // The first instance waits in its login dialog; a second one started meanwhile must
            // end without opening a dialog of its own.
            RunMainWith(() =>
            {
                // The second instance runs on a background thread so that, if it hangs, it cannot
                // keep the test process alive; Join returns false if it has not ended within 5 s.
                Thread second = new Thread(RunMain) { IsBackground = true };
                second.Start();
                secondEnded = second.Join(5000);
                // OpenForms is copied first because closing a form changes the collection during
                // enumeration; closing the dialog lets the first Main return.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    form.Close();
                return false;
            });
            Assert.True(secondEnded);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void WithoutALocalSiteTheLoginDialogDecidesWhetherTheProgramGoesOn(bool logIn)
        {
            string site = Create();
            AddCamera(site, "Cam", "");
            // The camera exists, but clearing VIDEOOS_SITE keeps Main from logging in without the
            // dialog.
            System.Environment.SetEnvironmentVariable("VIDEOOS_SITE", null);
            bool dialogShown = false;
            RunMainWith(() =>
            {
                DialogLoginForm dialog = Application.OpenForms.OfType<DialogLoginForm>().FirstOrDefault();
                // On a tick with no dialog open, the dialog has closed after a login or never
                // appeared; Application.Exit ends Main's loop so the test cannot hang. With logIn
                // true, the first tick clicks the button and the next tick exits.
                if (dialog == null)
                {
                    Application.Exit();
                    return false;
                }
                dialogShown = true;
                if (!logIn)
                {
                    dialog.Close();
                    return false;
                }
                // Single requires exactly one text box and one button; the site path is entered as
                // a file URI.
                dialog.Controls.OfType<TextBox>().Single().Text = new Uri(site).ToString();
                dialog.Controls.OfType<Button>().Single().PerformClick();
                return true;
            });
            Assert.True(dialogShown);
            Assert.Equal(logIn, Get<bool>(typeof(Program), "Connected"));
        }

        [Fact]
        public void TheTrayIconShowsTheTitleAndThePerSecondCounts()
        {
            string site = Create(copySample: true);
            LogIn(site);
            using (ServiceTrayIcon tray = new ServiceTrayIcon())
            {
                tray.Display();
                // The sample site's packets must yield six event lines before the counts are read.
                WaitUntil(() => EventLines(site).Length == 6);
                NotifyIcon icon = Get<NotifyIcon>(tray, "m_NotifyIcon");
                Assert.NotNull(icon.Icon);
                Assert.True(icon.Visible);

                // The tick is called directly. The first call shows the counts gathered so far,
                // and the second shows 0 and 0, so the test expects each tick to reset them.
                Call(tray, "dispTimer_Tick", null, EventArgs.Empty);
                Assert.Equal(Get<string>(tray, "title") + "\nRcv: 6 Send: 5", icon.Text);
                Call(tray, "dispTimer_Tick", null, EventArgs.Empty);
                Assert.EndsWith("\nRcv: 0 Send: 0", icon.Text);
            }
        }

        [Fact]
        public void EveryCameraInEveryFolderGetsAMetadataSource()
        {
            string site = Create();
            AddCamera(site, "Group/Sub/Cam1", "");
            AddCamera(site, "Group/Cam2", "");
            AddCamera(site, "Cam3", "");
            // An empty folder must yield no camera, while nested folders are searched.
            Directory.CreateDirectory(Path.Combine(site, "Empty"));
            LogIn(site);
            using (ServiceTrayIcon tray = new ServiceTrayIcon())
            {
                tray.Display();
                List<AIObjectMetaWorker> workers = Get<List<AIObjectMetaWorker>>(tray, "lstAIObjectMetaWorker");
                // A worker's camera name is the last segment of its folder path.
                Assert.Equal(new[] { "Cam1", "Cam2", "Cam3" }, workers.Select(worker => Get<Item>(worker, "_ItemCamera").Name).OrderBy(name => name));
                Assert.All(workers, worker => Assert.NotNull(Get<object>(worker, "_metadataLiveSource")));
            }
        }

        [Fact]
        public void ACameraWhoseMetadataSourceFailsDeliversNothingWhileTheOthersGoOn()
        {
            string site = Create();
            AddCamera(site, "Cam1", Packet("Hall/003.xml"));
            AddCamera(site, "Cam2", Packet("Hall/003.xml"));
            LogIn(site);
            // Gone since the configuration was read.
            Directory.Delete(Path.Combine(site, "Cam1"), true);
            using (ServiceTrayIcon tray = new ServiceTrayIcon())
            {
                tray.Display();
                WaitUntil(() => EventLines(site).Length > 0);
                // The extra 500 ms lets any late Cam1 line arrive before the check.
                Thread.Sleep(500);
                Assert.Equal(new[] { "Cam2" }, EventLines(site).Select(line => line.Split('\t')[0]));
            }
        }

        [Fact]
        public void OnlyPacketsWithVideoAnalyticsAreQueued()
        {
            string site = Create();
            // Three packets, the last one empty; the test expects two received and only the first
            // queued.
            AddCamera(site, "Cam", Packet("Entrance/001.xml"), Packet("Entrance/002.xml"), "");
            LogIn(site);
            Item camera = Configuration.Instance.GetItemsByKind(Kind.Camera)[0];
            AIObjectMetaWorker worker = new AIObjectMetaWorker();
            worker.InitMetadataSource(camera, camera.GetRelated()[0]);
            WaitUntil(() => worker.nRcv == 2);
            // The pause lets a late packet raise nRcv before the counts are checked.
            Thread.Sleep(300);

            Assert.Equal(2, worker.nRcv);
            Assert.Equal(1, worker.nSend);
            Assert.Equal(new[] { Packet("Entrance/001.xml") }, Get<ConcurrentQueue<string>>(worker, "_queueXml"));
        }

        [Fact]
        public void EachObjectWithAnImageRefBecomesAnEventWithItsBoxTypeTagAndTime()
        {
            // The timestamp is expected to follow the wall clock at parse time, not a time taken
            // from the packet, hence the bounds from DateTime.Now.
            DateTime before = DateTime.Now;
            // Two humans: the first without an ImageRef; the second's ImageRef lies 100 ms before the frame.
            AnalyticsEvent analyticsEvent = Events(Parse(Packet("Hall/003.xml"), out _)).Single();
            DateTime after = DateTime.Now;

            Assert.Equal("Person", analyticsEvent.EventHeader.Type);
            Assert.Equal("Cam", analyticsEvent.EventHeader.Source.Name);
            Assert.Equal("1008280004000000", analyticsEvent.EventHeader.CustomTag);
            Assert.InRange(analyticsEvent.EventHeader.Timestamp, before.AddMilliseconds(-100), after.AddMilliseconds(-100));
            // The polygon is closed by repeating its first point, giving five points for four
            // corners.
            AnalyticsObject box = analyticsEvent.ObjectList.Single();
            // left 96, right 128 at scale 1/128; top 0, bottom 64 at scale 1/64; translate -1.
            Assert.Equal(new[] { "0.375,0", "0.5,0", "0.5,0.5", "0.375,0.5", "0.375,0" },
                box.Polygon.PointList.Select(point => point.X.ToString(CultureInfo.InvariantCulture) + "," + point.Y.ToString(CultureInfo.InvariantCulture)));
        }

        [Fact]
        public void EachEventIsSentToTheEventServer()
        {
            AIObjectMetaWorker worker = Parse(Packet("Hall/003.xml"), out string site);
            EventHeader header = Events(worker).Single().EventHeader;
            worker.DoEventSend();

            // Each line holds the camera, the type, the UTC round-trip ("o") timestamp, the custom
            // tag and the space-separated polygon points.
            Assert.Equal(new[] { "Cam\tPerson\t" + header.Timestamp.ToUniversalTime().ToString("o") + "\t1008280004000000\t0.375,0 0.5,0 0.5,0.5 0.375,0.5 0.375,0" }, EventLines(site));
            // Sending empties the event queue.
            Assert.Empty(Events(worker));
        }

        [Theory]
        [InlineData("Entrance/001.xml", "Person 1008240106500000")]
        [InlineData("Hall/001.xml", "Person 1007138209800000")]
        [InlineData("Entrance/003.xml", "Vehicle 1009180000000000")]
        [InlineData("Hall/002.xml", "Face 1006129000000000, LicensePlate 1009000000000000")]
        public void TheCustomTagPacksTheAttributesOfEachType(string packet, string expected)
        {
            // Person: likelihood x10, gender, top colours, bottom colours, lengths, hat, bag.
            // Vehicle: type, colour. Face: gender, age, hat, glasses. Plate: likelihood alone.
            AnalyticsEvent[] events = Events(Parse(Packet(packet), out _));
            // Events are joined in queue order, so a packet with two objects, as in Hall/002.xml,
            // yields two comma-separated entries.
            Assert.Equal(expected, string.Join(", ", events.Select(e => e.EventHeader.Type + " " + e.EventHeader.CustomTag)));
        }
    }
}
