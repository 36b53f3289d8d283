/*
 * Describes one queued build job: an identifier, app name and bundle ID, base and icon URLs, and
 * the BuildType to produce.
 */
using System.Collections;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace ZenvoDex.Shared
{
    #region Queue
    public class QueueItem
    {
        public string GUID;

        public string AppName;
        public string BundleID;

        public string BaseURLImages;
        public string BaseURLAppdata;

        public string IconsURL;

        public BuildType BuildType;
    }
    #endregion
}
