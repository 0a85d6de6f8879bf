// Stand-in for the VMS SDK configuration (not the real SDK). Read once at login: every sub-folder
// of the site is an item; one holding *.xml packets is a camera, any other a group of cameras.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VideoOS.Platform
{
    public class Configuration
    {
        public static Configuration Instance { get; } = new Configuration();

        internal string SiteFolder;
        private List<Item> _cameras = new List<Item>();

        internal void Load(string siteFolder)
        {
            SiteFolder = siteFolder;
            _cameras = siteFolder == null ? new List<Item>() : Item.ReadFolders(siteFolder);
        }

        /// <summary>
        /// Any kind other than Camera gives an empty list in this stub, unlike the SDK, which
        /// returns the items of that kind.
        /// </summary>
        public List<Item> GetItemsByKind(Guid kind)
        {
            return kind == Kind.Camera ? new List<Item>(_cameras) : new List<Item>();
        }
    }

    public static class Kind
    {
        public static readonly Guid Camera = new Guid("5135ba21-f1dc-4321-806a-6ce2017343c0");
        public static readonly Guid Metadata = new Guid("5a8a4b71-9c25-4c46-a3f7-6a7f5d1b2e93");
        public static readonly Guid Folder = new Guid("2b8b4e0f-7d7a-4f55-9a4c-1c3e2d9d6f10");
    }

    public enum HasChildren
    {
        No,
        Yes
    }

    public class ServerId
    {
        internal string SiteFolder;
    }

    public class FQID
    {
        public ServerId ServerId { get; set; }
        public Guid ObjectId { get; set; } = Guid.NewGuid();
        public Guid Kind { get; set; }
    }

    public class Item
    {
        internal readonly string Folder;
        private readonly List<Item> _children = new List<Item>();

        internal Item(Guid kind, string folder)
        {
            Folder = folder;
            Name = Path.GetFileName(folder);
            FQID = new FQID { Kind = kind };
            if (kind == VideoOS.Platform.Kind.Folder)
                _children = ReadFolders(folder);
        }

        public FQID FQID { get; }
        public string Name { get; }
        public HasChildren HasChildren => FQID.Kind == VideoOS.Platform.Kind.Folder ? HasChildren.Yes : HasChildren.No;

        public List<Item> GetChildren() => new List<Item>(_children);

        public List<Item> GetRelated()
        {
            return FQID.Kind == VideoOS.Platform.Kind.Camera ? new List<Item> { new Item(VideoOS.Platform.Kind.Metadata, Folder) } : new List<Item>();
        }

        internal static List<Item> ReadFolders(string folder)
        {
            return Directory.GetDirectories(folder).OrderBy(d => d, StringComparer.Ordinal)
                .Select(d => new Item(Directory.GetFiles(d, "*.xml").Length > 0 ? VideoOS.Platform.Kind.Camera : VideoOS.Platform.Kind.Folder, d))
                .ToList();
        }
    }
}
