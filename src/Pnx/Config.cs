/*
 * Site-wide settings read by the Pnx code, and the fields of one saved grid record.
 */
using System;

namespace Project
{
    public static class Config
    {
        /// <summary>
        /// When true, Inform.Event writes its messages to the console.
        /// </summary>
        public static bool Debug = false;
        /// <summary>
        /// Base of each db/ request URL and of share links.
        /// </summary>
        public static string AppPath = "/";
        public static string ImgPath2 = "/img";
        public static string PnxUrl = "/pnx/";
        public static string HostUrl = "/";
        /// <summary>The Facebook name when connected (set by FbApi), else null.</summary>
        public static string UserName = null;
        public static string FbAppScope = "public_profile";
    }

    public class GridData
    {
        public string name;
        public string fileName;
        public double utc_modified;
        public string ownerId;
        public string userName;
        public bool shared;
    }
}
