using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Site folders of the VMS stand-in for the tests, the sample site's packets, and reflection on
    /// the parts of the code that only the program itself reaches.
    /// </summary>
    static class TestSite
    {
        private static readonly string SampleSite = FindSampleSite();

        private static string FindSampleSite()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(folder, "stubs", "site")))
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            return Path.Combine(folder, "stubs", "site");
        }

        /// <summary>A new empty site folder, or a copy of the sample site.</summary>
        public static string Create(bool copySample = false)
        {
            string site = Path.Combine(Path.GetTempPath(), "aicamera-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(site);
            if (copySample)
            {
                foreach (string file in Directory.GetFiles(SampleSite, "*.xml", SearchOption.AllDirectories))
                {
                    string copy = site + file.Substring(SampleSite.Length);
                    Directory.CreateDirectory(Path.GetDirectoryName(copy));
                    File.Copy(file, copy);
                }
            }
            return site;
        }

        /// <summary>A camera folder under the site holding the given packets, in order.</summary>
        public static void AddCamera(string site, string path, params string[] packets)
        {
            string folder = Path.Combine(site, path);
            Directory.CreateDirectory(folder);
            for (int i = 0; i < packets.Length; i++)
                File.WriteAllText(Path.Combine(folder, (i + 1).ToString("000") + ".xml"), packets[i]);
        }

        /// <summary>A packet of the sample site, by its path under the group folder.</summary>
        public static string Packet(string path) => File.ReadAllText(Path.Combine(SampleSite, "Lobby", path));

        /// <summary>Logs in to the site the way the service does: the management server at localhost.</summary>
        public static void LogIn(string site)
        {
            System.Environment.SetEnvironmentVariable("VIDEOOS_SITE", site);
            VideoOS.Platform.SDK.Environment.Login(new Uri("http://localhost"), false);
        }

        public static string[] EventLines(string site)
        {
            string file = Path.Combine(site, "events.txt");
            return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
        }

        public static void WaitUntil(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!condition() && DateTime.Now < end)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        public static T Get<T>(object target, string field)
        {
            Type type = target as Type ?? target.GetType();
            return (T)type.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target is Type ? null : target);
        }

        public static object Call(object target, string method, params object[] args)
        {
            Type type = target as Type ?? target.GetType();
            return type.GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic).Invoke(target is Type ? null : target, args);
        }
    }
}
