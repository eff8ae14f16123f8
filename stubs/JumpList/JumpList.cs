// Stand-in for the JumpList library, which no registry serves: reads the entries of an
// .automaticDestinations-ms file, a compound file whose DestList stream lists them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using JumpList.Automatic;
using OpenMcdf;

namespace JumpList
{
    public static class JumpList
    {
        public static AutomaticDestination LoadAutoJumplist(string path)
        {
            using var root = RootStorage.OpenRead(path, StorageModeFlags.None);
            using var stream = root.OpenStream("DestList");
            using var reader = new BinaryReader(stream, Encoding.Unicode);
            return new AutomaticDestination(path, ReadDestList(reader));
        }

        /// <summary>
        /// A 32-byte header (format version, entry count, …), then one record per entry: ids and
        /// host name (88 bytes), entry number, a float, the last write as a FILETIME, the pin
        /// state, from version 3 on 16 more bytes, then the path as a counted UTF-16 string
        /// (followed by 4 bytes from version 3 on).
        /// </summary>
        private static List<AutoDestList> ReadDestList(BinaryReader reader)
        {
            var version = reader.ReadInt32();
            var count = reader.ReadInt32();
            reader.ReadBytes(24);
            var entries = new List<AutoDestList>();
            for (var i = 0; i < count; i++)
            {
                reader.ReadBytes(96);
                var lastModified = DateTimeOffset.FromFileTime(reader.ReadInt64());
                reader.ReadInt32();
                if (version >= 3)
                    reader.ReadBytes(16);
                var path = new string(reader.ReadChars(reader.ReadInt16()));
                if (version >= 3)
                    reader.ReadInt32();
                entries.Add(new AutoDestList(path, lastModified));
            }
            return entries;
        }
    }
}

namespace JumpList.Automatic
{
    public class AutomaticDestination
    {
        public AutomaticDestination(string sourceFile, List<AutoDestList> destListEntries)
        {
            SourceFile = sourceFile;
            AppId = new AppIdInfo(Path.GetFileNameWithoutExtension(sourceFile));
            DestListEntries = destListEntries;
        }

        public string SourceFile { get; }
        public AppIdInfo AppId { get; }
        public List<AutoDestList> DestListEntries { get; }
    }

    public class AppIdInfo
    {
        public AppIdInfo(string appId) => AppId = appId;

        public string AppId { get; }
    }

    public class AutoDestList
    {
        public AutoDestList(string path, DateTimeOffset lastModified)
        {
            Path = path;
            LastModified = lastModified;
        }

        public string Path { get; }
        public DateTimeOffset LastModified { get; }
    }
}
