/*
 * Data models for a game version, its patches and their download links. GameVersion derives its
 * total size from its patches.
 */
using System;
using System.Collections.Generic;

namespace Common.Models
{
    public class GameVersion
    {
        public int id { get; set; }
        public String version { get; set; }
        public String changelogs { get; set; }

        public List<String> file_list { get; set; }
        public List<PatchInfo> patches { get; set; }
        public Double totalSize 
        {
            get
            {
                // Sums file_size over all patches, in whatever unit they use. For patches of 10
                // and 2.5 the total is 12.5, and a null or empty list gives 0.
                if (patches != null && patches.Count > 0)
                {
                    double total = 0f;
                    patches.ForEach(x => total += x.file_size);
                    return total;
                }
                return 0;
            }
        }

        

    }
    public class PatchInfo
    {
        public String ver { get; set; }
        public String filename { get; set; }
        public String link { get; set; }
        public String hash { get; set; }
        public Double file_size { get; set; }
        public String saved_path { get; set; }

        public DateTime createdAt { get; set; }
        public DateTime downloadedAt { get; set; }
        public enum State
        {
            DONE,
            DOWNLOADING,
            PENDING
        }

        public PatchInfo.State state { get; set; }
        public PatchInfo()
        {
            // New patches start as PENDING, including ones created by JSON deserialization when no
            // state is given.
            state = State.PENDING;
        }
    }
    public class PatchLink
    {
        public String link { get; set; }
        public String hash { get; set; }
        /// <summary>
        /// Size here is a whole long, while PatchInfo.file_size is a double.
        /// </summary>
        public long size { get; set; }
    }
    public class VersionLink
    {
        public int id { get; set; }
        public String version { get; set; }
        public List<PatchLink> links { get; set; }
        public string changelogs { get; set; }
        public List<string> file_list { get; set; }
    }
}
