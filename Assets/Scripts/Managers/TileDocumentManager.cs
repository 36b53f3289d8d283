/*
 * Loads, caches and refreshes an XML document that lists a customer's object collections and their
 * VR images and videos, and maps it onto serializable classes. On start or refresh it reads the
 * copy saved under the persistent data path and builds tiles from it. If the last connection
 * succeeded, it then downloads the web copy. When both copies exist it compares them by ID and
 * timestamp and deletes cached files and folders that are outdated or no longer listed, then
 * stores the web copy as current. The field tileDocumentData is shared by every step, is reset to
 * null at the start of each load, and stays null if no valid document is read. Nested classes turn
 * document paths into file paths under the persistent data path and check hotspot content.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Lanneza;
using UnityEngine;
using System.Xml.Serialization;

public class TileDocumentManager : MonoBehaviour
{
    #region Serialized Data

    /// <summary>
    /// The last document read, or null when no document could be read; TileDocumentData exposes it
    /// to other components.
    /// </summary>
    [SerializeField] TileDocumentManager.Data tileDocumentData;

    #endregion

    #region Initialization

    /// <summary>
    /// Where the document is saved on disk; ReInitialize and the refresh methods rely on Initialize
    /// having set this first.
    /// </summary>
    string localPath;

    /// <summary>
    /// Where the web copy is downloaded from; it is set once in Initialize.
    /// </summary>
    string webPath;

    public bool forceLocalXML;

    /// <summary>
    /// Works out both paths, loads the document, and builds object tiles only if a document was
    /// read.
    /// </summary>
    public IEnumerator Initialize()
    {
        localPath = Application.persistentDataPath + "/vrimages.xml";
        if (Manager<Settings>.Instance.EnforceVRImagesURL)
        {
            webPath = Manager<Settings>.Instance.OvrVRImagesURL;
        }
        else
        {
            // Built from the request URL, the account GUID and the app version, so the server
            // receives both the account and the client version as query values.
            webPath = Manager<Settings>.Instance.WebRequestURL + "getobjectdata&cid=" + Manager<Settings>.Instance.AccountGUID + "&version=" + Application.version;
        }

        // Cleared first so the null check below reflects only this load, not an older document.
        tileDocumentData = null;

        yield return StartCoroutine(InitializeTileDocumentData());

        if (tileDocumentData != null)
        {
            Master.Instance.TileManager.InitializeObjectTiles();
        }

        // Set whether or not loading worked, so app start-up moves on even with no data.
        Manager<AppInitialization>.Instance.AppInitAnimator.SetBool(AppInitialization.LoadedTiledocumentIndex, true);
    }

    /// <summary>
    /// Reloads the document with the paths set earlier; it does not recompute webPath, so settings
    /// changed after Initialize are not used.
    /// </summary>
    public IEnumerator ReInitialize()
    {
        if (Debug.isDebugBuild)
            Debug.Log("<color=yellow>Re-initializing Tile Document</color>");
        tileDocumentData = null;

        yield return StartCoroutine(InitializeTileDocumentData());

        if (tileDocumentData != null)
        {
            Master.Instance.TileManager.InitializeObjectTiles();
        }
    }

    public void RefreshVRImageTiles()
    {
        StartCoroutine(RefreshVRImages());
    }

    public void RefreshTileDocument()
    {
        StartCoroutine(ReInitialize());
    }

    /// <summary>
    /// Reloads the document and then rebuilds the VR image tiles of the object that was selected
    /// before. With no selected tile there is nothing to rebuild, so an open VR image view is
    /// closed and the reload is skipped.
    /// </summary>
    IEnumerator RefreshVRImages()
    {
        var currentSelectedObjectTile = Master.Instance.TileManager.CurrentSelectedTile;
        if (currentSelectedObjectTile == null)
        {
            if ((Manager<MenuStates>.Instance.CurrentState.State == MenuStates.State.VRImageView))
            {
                Manager<MenuStates>.Instance.CloseSideWindow(Manager<MenuStates>.Instance.CurrentState);
            }
            yield break;
        }

        // The ID is kept before the reload so the object can still be found in the rebuilt tile
        // list.
        var currentObjectID = currentSelectedObjectTile.ObjectID;
        yield return StartCoroutine(ReInitialize());
        
        if (currentSelectedObjectTile != null)
        {
            Master.Instance.TileManager.InitializeVRImageTiles(currentSelectedObjectTile);
        }
        else
        {
            var objectTileList = Master.Instance.TileManager.ObjectTileList;
            if (objectTileList != null && objectTileList.Count != 0)
            {
                // Looks up the rebuilt tile with the remembered ID; if none is found, the VR image
                // window is closed because its object is gone.
                var matchingTile = objectTileList.FirstOrDefault(x => x.ObjectID == currentObjectID);
                if (matchingTile != null)
                {
                    Master.Instance.TileManager.InitializeVRImageTiles(matchingTile);
                }
                else
                {
                    if (Debug.isDebugBuild)
                        Debug.LogError("<color=red>Tile doesn't exist anymore, closing VRImage window</color>");
                    if ((Manager<MenuStates>.Instance.CurrentState.State == MenuStates.State.VRImageView))
                    {
                        Manager<MenuStates>.Instance.CloseSideWindow(Manager<MenuStates>.Instance.CurrentState);
                    }
                }
            }
            else if ((Manager<MenuStates>.Instance.CurrentState.State == MenuStates.State.VRImageView))
            {
                Manager<MenuStates>.Instance.CloseSideWindow(Manager<MenuStates>.Instance.CurrentState);
            }
        }
        
    }
    #endregion

    #region Data Management - Cache and separate threads

    /// <summary>
    /// Shows saved data first and then tries the web, so tiles appear even offline or while the
    /// download is running. Paths: saved and online leads to a comparison and cache cleanup; saved
    /// and offline keeps the saved copy; online with nothing saved takes the web copy directly;
    /// offline with nothing saved leaves the data null.
    /// </summary>
    IEnumerator InitializeTileDocumentData()
    {
        bool isAvailableFromDisk = Manager<Cache>.Instance.IsAvailableFromDisk(localPath);
        if (isAvailableFromDisk)
        {
            Debug.Log("TILEDOC: Loading local data first.");
            string xmlString = string.Empty;
            yield return
                StartCoroutine(DownloadUtil.DownloadXmlDocument(localPath, (s => xmlString = s), true));

            // Parses the saved text and writes it back to disk; if parsing fails, tileDocumentData
            // stays null and the method stops before any download.
            InstantSetData(xmlString);

            if (tileDocumentData == null)
            {
                Debug.LogError("Local data could not be loaded.");
                yield break;
            }

            // Builds tiles from the saved copy now; Initialize or ReInitialize builds them again
            // after this coroutine ends.
            Master.Instance.TileManager.InitializeObjectTiles();
        }
        else
        {
            Debug.Log("TILEDOC: XML not locally available!");    
        }

        // The download is attempted only when the last connection succeeded, so offline starts
        // never wait on a request.
        if (Settings.LastConnectionSuccessful)
        {
            string remoteXml = string.Empty;
            Debug.Log("TILEDOC: Attempt remote download");
            yield return
                StartCoroutine(DownloadUtil.DownloadXmlDocument(webPath, (s => remoteXml = s), false));

            // An empty result counts as a timeout, and whatever data is already loaded stays in
            // use.
            if (string.IsNullOrEmpty(remoteXml))
            {
                Debug.Log("TILEDOC: Time-out on download XML data. Local data enforced.");
                yield break;
            }

            // With nothing saved there is nothing to compare or clean, so the web copy becomes
            // current at once.
            if (!isAvailableFromDisk)
            {
                InstantSetData(remoteXml);
                yield break;
            }

            // The parsed web document goes in as compareData; ManageCache re-reads the saved copy
            // itself before comparing.
            yield return StartCoroutine(ManageCache(tileDocumentData, remoteXml, Deserialize(remoteXml)));

            Debug.Log("TILEDOC: Successfully updated dataset");
        }
        else
        {
            Debug.Log("TILEDOC: Device is <color=red>not connected.</color>");
        }
    }

    /// <summary>
    /// Parses the text into tileDocumentData and saves it to disk only if it has a customer node.
    /// An error-only reply therefore never replaces the saved copy, though it still becomes the
    /// loaded data.
    /// </summary>
    void InstantSetData(string xmlString)
    {
        if (string.IsNullOrEmpty(xmlString))
        {
            Debug.LogError("Passed in XML data was null!");
            return;
        }

        tileDocumentData = Deserialize(xmlString);
        if (tileDocumentData != null && tileDocumentData.Customer != null)
        {
            Manager<Cache>.Instance.WriteToDisk(localPath, xmlString);
        }
    }

    /// <summary>
    /// Accepts a string only if it can be one path segment: not empty, not "." or "..", and with no
    /// slash, backslash or invalid file-name character. "42" passes; "../42" and "a/b" fail. IDs
    /// that fail never reach the delete calls below.
    /// </summary>
    static bool IsPlainName(string name)
    {
        return !string.IsNullOrEmpty(name) && name != "." && name != ".." && !HasPathChars(name);
    }

    /// <summary>
    /// Null counts as having no path characters, so a missing extension passes this test.
    /// </summary>
    static bool HasPathChars(string value)
    {
        return value != null && (value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || value.IndexOfAny(new[] { '/', '\\' }) >= 0);
    }
    

    /// <summary>
    /// Compares the saved document with the web document and deletes cached files whose timestamps
    /// changed or whose entries are gone, then stores the web document. Both documents must pass
    /// their checks first; on any failure the method logs and stops, and the saved copy stays
    /// current.
    /// </summary>
    IEnumerator ManageCache(Data baseData, string compareDataXmlString, Data compareData)
    {
        if (Debug.isDebugBuild)
            Debug.Log("<color=yellow>Updating Tile Document XML</color>");
        var cache = Manager<Cache>.Instance;

        string localXmlString = string.Empty;

        // The saved document is read again from disk, and the parsed copy that was passed in is
        // replaced, so the comparison uses exactly what is on disk.
        if (baseData != null)
        {
            yield return StartCoroutine(DownloadUtil.DownloadXmlDocument(localPath, (x => localXmlString = x), true));
            if (string.IsNullOrEmpty(localXmlString))
            {
                Debug.LogError("Local document is null or empty.");
                yield break;
            }
            baseData = Deserialize(localXmlString);    
        }
        
        // With no usable web data, or when local data is forced in Settings, the saved text is
        // applied again and no files are deleted.
        if (compareData == null || Settings.ForceLocalData)
        {
            if (Debug.isDebugBuild)
                Debug.Log(compareData == null ? "Web data is null. Abort comparison." : "Local data enforced in Settings.");
            InstantSetData(localXmlString);
            yield break;
        }

        // Problems are collected into one message; the throw only moves control into the catch,
        // which logs that message and ends the coroutine.
        var localErrorMsg = string.Empty;
        try
        {
            if (baseData == null)
                localErrorMsg += "Local data is null";
            else if (baseData.Customer == null)
                localErrorMsg += "Local data customer node is empty.";

            if (baseData != null && !string.IsNullOrEmpty(baseData.Error))
                localErrorMsg += "Local data returned an error: " + baseData.Error;

            if (baseData != null && baseData.Customer != null && baseData.Customer.Objects == null)
                localErrorMsg += "Local data objects array is empty.";

            if (!string.IsNullOrEmpty(localErrorMsg))
                throw new Exception();
        }
        catch
        {
            Debug.LogError(localErrorMsg);
            yield break;
        }

        // The same checks run on the web document so that the loops below can read both object
        // lists without null checks.
        var webErrorMsg = string.Empty;
        try
        {
            if (compareData == null)
                webErrorMsg += "Web data is null";
            if (!string.IsNullOrEmpty(compareData.Error))
                webErrorMsg += "Web data returned an error: " + compareData.Error;
            if (compareData.Customer == null)
                webErrorMsg += "Web data customer node is empty.";
            if (compareData.Customer.Objects == null)
                webErrorMsg += "Web data objects array is empty.";

            if (!string.IsNullOrEmpty(webErrorMsg))
                throw new Exception();
        }
        catch
        {
            Debug.LogError(webErrorMsg);
            yield break;
        }

        if (Debug.isDebugBuild)
            Debug.Log("<color=green>Both local and web tile documents are so far valid, comparing them for cleaning up the cache</color>");

        
        var localCollection = baseData.Customer.Objects;
        var webCollection = compareData.Customer.Objects;

        // Only objects found in both documents are compared here; objects missing from the web are
        // handled after this loop.
        foreach (var webObject in webCollection)
        {
            var localCollectionItem = localCollection.FirstOrDefault(x => x.ID == webObject.ID);
            // IDs that are not a single path segment are skipped because they build the cache
            // paths that get deleted.
            if (localCollectionItem == null || !IsPlainName(localCollectionItem.ID))
                continue;

            // Update Collection (if necessary)
            if (localCollectionItem.Timestamp != webObject.Timestamp)
            {
                if (Debug.isDebugBuild)
                    Debug.Log(
                        string.Format("Object timestamp mismatch, removing remnants:\n{0}",
                            localCollectionItem.CachedObjectThumbnailPath));
                // A changed object timestamp removes only its thumbnail, e.g. the file
                // persistentDataPath/42/42_object.jpg for ID "42"; the folder and its VR content
                // are kept.
                cache.DeleteFile(localCollectionItem.CachedObjectThumbnailPath);
            }

            // The sound file is deleted only if the saved entry has a sound timestamp and it
            // differs from the web one; an empty saved timestamp leaves the file alone.
            if (!string.IsNullOrEmpty(localCollectionItem.SoundTimestamp) && localCollectionItem.SoundTimestamp != webObject.SoundTimestamp)
            {
                if (Debug.isDebugBuild)
                    Debug.Log(
                        string.Format("Deleting old sound file:\n{0}",
                            localCollectionItem.CachedSoundFilePath));
                cache.DeleteFile(localCollectionItem.CachedSoundFilePath);
            }
        }
        
        // Deleting Collections, that are no longer required on the web
        var leftOverCollection = localCollection.Where(x => IsPlainName(x.ID) && webCollection.All(y => y.ID != x.ID));
        // Any saved object whose ID is absent from the web list loses its whole cache folder, e.g.
        // persistentDataPath/42.
        foreach (var obsoleteObject in leftOverCollection)
        {
            if (Debug.isDebugBuild)
                Debug.Log(string.Format("Object is no longer referenced on web, deleting\n{0}", obsoleteObject.CachedObjectFolder));
            cache.DeleteFolder(obsoleteObject.CachedObjectFolder);
        }

        // Seek and delete old VRContents
        var localVRContentSet = localCollection.Where(collection => IsPlainName(collection.ID))
            .SelectMany(collection => collection.VRContent)
            .Where(content => IsPlainName(content.ID) && !HasPathChars(content.Extension))
            .ToList();
        // The saved set keeps only entries whose collection ID and own ID are single path segments
        // and whose extension has no path characters; the web set is not filtered because it only
        // supplies IDs and timestamps for matching.
        var webVRContentSet = webCollection.SelectMany(collection => collection.VRContent).ToList();

        // VR content is matched by its own ID across all collections, not within its collection.
        foreach (var webVRContent in webVRContentSet)
        {
            var localVRContent = localVRContentSet.FirstOrDefault(image => image.ID == webVRContent.ID);
            if (localVRContent == null)
                continue;

            // Update VRImage (if necessary)
            if (localVRContent.Timestamp != webVRContent.Timestamp)
            {
                cache.DeleteFile(localVRContent.CachedThumbnailPath);

                // A jpg has one left and one right file. An mp4 has one pair per resolution. Any
                // other extension throws, which ends the coroutine before the web document is
                // stored.
                switch (localVRContent.Extension)
                {
                    case "jpg":
                        cache.DeleteFile(localVRContent.LeftPath, localVRContent.RightPath);
                        break;
                    case "mp4":
                        // Walks the enum from _960p upward while each value is defined, so only
                        // suffixes in one unbroken run from _960p are removed; for ID "7" in
                        // folder "42" the first names are persistentDataPath/42/7_960p_L.mp4 and
                        // persistentDataPath/42/7_960p_R.mp4.
                        for (var suffix = TargetVideoResolutionSuffix._960p; Enum.IsDefined(typeof(TargetVideoResolutionSuffix), suffix); suffix++)
                        {
                            cache.DeleteFile(string.Format("{0}{1}_L.{2}", localVRContent.CachedVRContentPath, suffix, "mp4"));
                            cache.DeleteFile(string.Format("{0}{1}_R.{2}", localVRContent.CachedVRContentPath, suffix, "mp4"));
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            
            // As with objects, each sound, subtitle or TBE sound file is deleted only when the
            // saved timestamp is set and differs from the web one.
            if (!string.IsNullOrEmpty(localVRContent.SoundTimestamp) && localVRContent.SoundTimestamp != webVRContent.SoundTimestamp)
                cache.DeleteFile(localVRContent.CachedVRSoundPath);
            
            if (!string.IsNullOrEmpty(localVRContent.SubtitleTimestamp) && localVRContent.SubtitleTimestamp != webVRContent.SubtitleTimestamp)
                cache.DeleteFile(localVRContent.CachedSubtitlePath);

            if (!string.IsNullOrEmpty(localVRContent.TbeSoundTimestamp) && localVRContent.TbeSoundTimestamp != webVRContent.TbeSoundTimestamp)
                cache.DeleteFile(localVRContent.CachedTBESoundPath);
        }

        // Delete no more referenced VRImages
        var leftOverVRImages = localVRContentSet.Where(x => webVRContentSet.All(y => y.ID != x.ID));
        // VR content missing from the web list has its left and right files and its sound deleted,
        // plus the left file of each mp4 resolution in the same run of enum values.
        foreach (var obsoleteVrContent in leftOverVRImages)
        {
            if (Debug.isDebugBuild)
                Debug.Log(
                    string.Format("Old VR Image that doesn't exist anymore in the webversion deleting:\n{0}\n{1}",
                        obsoleteVrContent.LeftPath, obsoleteVrContent.RightPath));

            cache.DeleteFile(obsoleteVrContent.LeftPath);
            cache.DeleteFile(obsoleteVrContent.RightPath);
            cache.DeleteFile(obsoleteVrContent.CachedVRSoundPath);
            for (var suffix = TargetVideoResolutionSuffix._960p; obsoleteVrContent.Extension == "mp4" && Enum.IsDefined(typeof(TargetVideoResolutionSuffix), suffix); suffix++)
                cache.DeleteFile(string.Format("{0}{1}_L.mp4", obsoleteVrContent.CachedVRContentPath, suffix));
        }
        
        // The web text becomes current and is written to disk, since its customer node was checked
        // above.
        InstantSetData(compareDataXmlString);
    }

    #endregion

    /// <summary>
    /// Returns null for empty text or for any read or parse exception, so callers only need a null
    /// check. The reader keeps only significant whitespace, normalizes text and resolves no
    /// external resources because XmlResolver is null.
    /// </summary>
    Data Deserialize(string doc)
    {
        if (string.IsNullOrEmpty(doc))
        {
            return null;
        }

        var serializer = new XmlSerializer(typeof(Data));
        Data obj;
        try
        {
            using (var sr = new StringReader(doc))
            using (var xr = new XmlTextReader(sr) { WhitespaceHandling = WhitespaceHandling.Significant, Normalization = true, XmlResolver = null })
            {
                obj = (Data)serializer.Deserialize(xr);   
            }
        }
        catch (Exception)
        {
            Debug.LogWarning("can't read data from this document");
            return null;
        }

        // Each VR image must learn its collection's ID before its cache paths can be used; without
        // this, collectionFolder stays null and paths come out as persistentDataPath//ID.
        if (obj.Customer != null)
        {
            obj.Customer.SetFolderDataOfChildren();
        }
        return obj;
    }

    #region Public functions

    /// <summary>
    /// Searches every collection and compares the string ID with the number's text, so 7 matches
    /// "7" but not "07". A document with a customer node must be loaded, otherwise this throws
    /// NullReferenceException.
    /// </summary>
    public VRImage GetVRContent(int targetID)
    {
        return
            TileDocumentData.Customer.Objects.SelectMany(c => c.VRContent)
                .FirstOrDefault(i => i.ID.Equals(targetID.ToString()));
    }

    public Data TileDocumentData
    {
        get
        { 
            return tileDocumentData;
        }
    }

    #endregion

    #region Data Class Wrappers

    /// <summary>
    /// Root of the document: a customer node with the object list, and an error node that
    /// ManageCache reports when it is not empty.
    /// </summary>
    [Serializable]
    [XmlRoot("data")]
    public class Data
    {
        [XmlElement("customer")]
        public Customer Customer;

        [XmlElement("error")]
        public string Error;
    }

    /// <summary>
    /// Wrapper for the hotspotdata element, whose nested data element holds the focus angle and the
    /// hotspot list.
    /// </summary>
    [Serializable]
    public class HotspotDataSet
    {
        [XmlElement("data")]
        public NestedData nestedData;

        [Serializable]
        public class NestedData
        {
            [XmlElement("focus")]
            public int FocusAngle;

            [XmlElement("hotspot")]
            public List<HotspotData> Hotspots;
        }
    }

    [Serializable]
    public class Customer
    {
        [XmlElement("object")]
        public List<ObjectCollection> Objects = new List<ObjectCollection>();

        /// <summary>
        /// Passes each collection's ID down to its VR content, because VRImage paths include that
        /// folder but the XML does not put it on the VR content element.
        /// </summary>
        public void SetFolderDataOfChildren()
        {
            if (Objects != null && Objects.Count > 0)
                Objects.ForEach(o=> { foreach (var i in o.VRContent) { i.SetCollectionFolder(o.ID);} });
        }
    }

    /// <summary>
    /// One object from the document; its ID is also the name of its cache folder under the
    /// persistent data path.
    /// </summary>
    [Serializable]
    public class ObjectCollection
    {
        
        [XmlAttribute("id")]
        public string ID;

        [XmlElement("timestamp")]
        public string Timestamp = string.Empty;
        
        [XmlElement("extension")]
        public string Extension = string.Empty;

        [XmlElement("description")]
        public string Description;
        
        [XmlElement("price")]
        public string Price;
        
        [XmlElement("youtubeurl")]
        public string YoutubeURL;
        
        [XmlElement("urlinfo")]
        public string InfoURL = string.Empty;
        
        [XmlElement("password")]
        public string Password = string.Empty;

        [XmlElement("soundtimestamp")]
        public string SoundTimestamp = string.Empty;

        [XmlElement("directoryname")]
        public string DirectoryName = string.Empty;

        [XmlElement("vrcontent")]
        public List<VRImage> VRContent = new List<VRImage>();

        /// <summary>
        /// For ID "42" this is persistentDataPath/42/42_object.jpg.
        /// </summary>
        public string CachedObjectThumbnailPath
        {
            get { return string.Format("{0}/{1}/{1}_object.jpg", Application.persistentDataPath, ID); }
        }

        public string CachedObjectFolder
        {
            get { return string.Format("{0}/{1}", Application.persistentDataPath, ID); }
        }

        public string CachedSoundFilePath
        {
            get { return string.Format("{0}/{1}/sound_object_{1}.mp3", Application.persistentDataPath, ID); }
        }

        /// <summary>
        /// Adds the price on a new line when one is set. The text is parsed as a float, and a parse
        /// failure leaves 0.
        /// </summary>
        public string GetDescription()
        {
            if (!string.IsNullOrEmpty(Price))
            {
                var priceTest = 0f;
                Single.TryParse(Price, out priceTest);
                // Whole prices use 0 as the FormatPrice argument and others use 2: "12" gives 12
                // with 0, and "12.5" gives 12.5 with 2.
                var priceString = (priceTest % 1 == 0) ? priceTest.FormatPrice(0) : priceTest.FormatPrice(2);
                return Description + "\n" + priceString;
            }
            return Description;
        }

        /// <summary>
        /// Needs at least one VR content entry; First throws on an empty list.
        /// </summary>
        public string GetCoverImagePath()
        {
            return VRContent.First().LeftPath;
        }

        /// <summary>
        /// Compares IDs as strings, so GetParentObject finds an image's collection through this.
        /// </summary>
        public bool HasImage(string ID)
        {
            return VRContent.Any(x => x.ID == ID);
        }
    }

    /// <summary>
    /// One VR image or video inside a collection. Its cache paths combine the collection folder set
    /// by SetCollectionFolder with its own ID.
    /// </summary>
    [Serializable]
    public class VRImage
    {
        [XmlAttribute("id")]
        public string ID;
        [XmlElement("timestamp")]
        public string Timestamp;
        [XmlElement("stereoscopic")]
        public bool Stereoscopic;
        [XmlElement("extension")]
        public string Extension;
        [XmlElement("maxresolution")]
        public string MaxVideoResolution;
        [XmlElement("description")]
        public string Description;
        [XmlElement("autoproceed")]
        public bool AutoProceed;
        [XmlElement("hotspotdata")]
        public HotspotDataSet HotspotWrappingClass;

        [XmlElement("soundtimestamp")]
        public string SoundTimestamp = string.Empty;

        [XmlElement("subtitletimestamp")]
        public string SubtitleTimestamp = string.Empty;

        [XmlElement("tbesoundtimestamp")]
        public string TbeSoundTimestamp = string.Empty;

        /// <summary>
        /// Not part of the XML; it is filled in by Customer.SetFolderDataOfChildren after each
        /// parse.
        /// </summary>
        string collectionFolder;

        #region XmlIgnore

        /// <summary>
        /// Returns a new empty list when no hotspot data exists, so items added to that list are
        /// not stored anywhere.
        /// </summary>
        [XmlIgnore]
        public List<HotspotData> Hotspots
        {
            get
            {
                if (HotspotWrappingClass != null && HotspotWrappingClass.nestedData != null)
                {
                    return HotspotWrappingClass.nestedData.Hotspots;
                }
                return new List<HotspotData>();
            }
        }

        /// <summary>
        /// 0 when the document gives no hotspot data.
        /// </summary>
        [XmlIgnore]
        public int FocusAngle
        {
            get
            {
                if (HotspotWrappingClass != null && HotspotWrappingClass.nestedData != null)
                {
                    return HotspotWrappingClass.nestedData.FocusAngle;
                }

                return 0;
            }
        }

        public void SetCollectionFolder(string folder)
        {
            collectionFolder = folder;
        }

        /// <summary>
        /// Base path without side or extension, e.g. persistentDataPath/42/7 for ID "7" in folder
        /// "42"; the other paths add suffixes to it or follow the same layout.
        /// </summary>
        public string CachedVRContentPath
        {
            get { return string.Format("{0}/{1}/{2}", Application.persistentDataPath, collectionFolder, ID); }
        }

        public string CachedThumbnailPath
        {
            get { return string.Format("{0}/{1}/{2}.jpg", Application.persistentDataPath, collectionFolder, ID); }
        }

        public string CachedVRSoundPath
        {
            get { return string.Format("{0}/{1}/sound_vrimage_{2}.mp3", Application.persistentDataPath, collectionFolder, ID); }
        }

        public string CachedTBESoundPath
        {
            get { return string.Format("{0}/{1}/{2}.tbe", Application.persistentDataPath, collectionFolder, ID); }
        }
        
        public string CachedSubtitlePath
        {
            get { return string.Format("{0}/{1}/{2}.srt", Application.persistentDataPath, collectionFolder, ID); }
        }

        /// <summary>
        /// With extension "jpg" this is persistentDataPath/42/7_L.jpg, and RightPath uses _R.
        /// </summary>
        public string LeftPath
        {
            get { return string.Format("{0}_L.{1}", CachedVRContentPath, Extension); }
        }
        public string RightPath
        {
            get { return string.Format("{0}_R.{1}", CachedVRContentPath, Extension); }
        }

        /// <summary>
        /// Prefixes "_" and parses without case checks, so "960p" gives _960p. An empty, null or
        /// unknown value makes the parse throw, and the result falls back to _1440p.
        /// </summary>
        public TargetVideoResolutionSuffix MaxResolutionSuffix
        {
            get
            {
                try
                {
                    var maxRes = Enum.Parse(typeof(TargetVideoResolutionSuffix), "_" + MaxVideoResolution, true);
                    return (TargetVideoResolutionSuffix)maxRes;
                }
                catch (Exception)
                {
                    return TargetVideoResolutionSuffix._1440p;
                }
            }
        }

        [XmlIgnore]
        public bool IsAvailableInCache;

        

        #endregion

        /// <summary>
        /// Sets the flag from whether a file exists at exactly CachedVRContentPath, with no side or
        /// extension added.
        /// </summary>
        public void CheckForCachedImage()
        {
            IsAvailableInCache = File.Exists(CachedVRContentPath);
        }

        /// <summary>
        /// Two entries count as equal when ID and timestamp match; other must not be null.
        /// </summary>
        public bool CheckEqual(VRImage other)
        {
            return ID == other.ID && Timestamp == other.Timestamp;
        }

        /// <summary>
        /// Searches the loaded document for the collection holding this ID; First throws if no
        /// collection holds it.
        /// </summary>
        public ObjectCollection GetParentObject()
        {
            return
                Master.Instance.TileDocumentManager.TileDocumentData.Customer.Objects.First(
                    c => c.HasImage(ID));
        }
    }

    /// <summary>
    /// A hotspot on a VR image. Its kind (warp to another image, text, or none) comes from the
    /// target ID and text, and Validate checks it against the loaded document.
    /// </summary>
    [Serializable]
    public class HotspotData
    {
        [Serializable]
        public enum HotspotContentType
        {
            TBD,
            None,
            Warp,
            Text
        }

        [XmlAttribute("id")]
        public string ID = string.Empty;
        [XmlElement("positionx")]
        public int PositionX;
        [XmlElement("positiony")]
        public int PositionY;
        [XmlElement("depth")]
        public int Depth;
        [XmlElement("targetid")]
        public int TargetID;
        [XmlElement("ignorehorizon")]
        public bool IgnoreHorizon;

        /// <summary>
        /// Sets the content type from the given values right away; deserialized hotspots keep TBD
        /// until Validate runs.
        /// </summary>
        public HotspotData(string id, int posX, int posY, int depth, int targetID, string text, string url)
        {
            ID = id;
            PositionX = posX;
            PositionY = posY;
            Depth = depth;
            TargetID = targetID;
            Text = text;
            URL = url;

            ContentType = DetermineContentType();
        }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to build hotspots from the document.
        /// </summary>
        public HotspotData()
        {
        }

        #region XmlIgnore

        /// <summary>
        /// The XML holds escaped text: reading the document unescapes it into URL, and writing
        /// escapes URL again. Text uses DecodedText the same way.
        /// </summary>
        [XmlElement("url")]
        public string DecodedURL
        {
            get { return WWW.EscapeURL(URL); }
            set { URL = WWW.UnEscapeURL(value);  }
        }

        [XmlElement("text")]
        public string DecodedText
        {
            get { return WWW.EscapeURL(Text); }
            set { Text = WWW.UnEscapeURL(value); }
        }

        [XmlIgnore] public HotspotContentType ContentType;
        [XmlIgnore] public string Text = string.Empty;
        [XmlIgnore] public string URL = string.Empty;
        [XmlIgnore] public string ValidateStatus = string.Empty;

        #endregion

        /// <summary>
        /// A nonzero target ID means warp. With target 0, non-empty text means text, and otherwise
        /// TBD.
        /// </summary>
        HotspotContentType DetermineContentType()
        {
            if (TargetID == 0)
            {
                if (Text != string.Empty)
                {
                    return HotspotContentType.Text;
                }
                return HotspotContentType.TBD;
            }
            return HotspotContentType.Warp;
        }

        /// <summary>
        /// Fixes the content type and returns whether the hotspot can be shown, adding reasons to
        /// ValidateStatus. Example: target 5 with no VR content "5" and empty text goes from warp
        /// to text to none, logs both reasons and returns false.
        /// </summary>
        public bool Validate()
        {
            ContentType = ContentType == HotspotContentType.TBD ? DetermineContentType() : ContentType;
            // A warp target is looked up in the loaded document, so this needs the document to be
            // loaded first.
            if (ContentType == HotspotContentType.Warp && Master.Instance.TileDocumentManager.GetVRContent(TargetID) == null)
            {
                ContentType = HotspotContentType.Text;
                ValidateStatus += string.Format("Target tile ID {0} doesn't exist. ", TargetID);
            }
            // Text with an empty string becomes none. None returns false. Warp with a target that
            // exists returns true.
            switch (ContentType)
            {
                    case HotspotContentType.Text:
                    if (Text == string.Empty)
                    {
                        ContentType = HotspotContentType.None;
                        ValidateStatus += "Hotspot text is empty.";
                        return false;
                    }
                    break;
                    case HotspotContentType.None:
                    return false;
            }
            return true;
        }
    }

    #endregion
}
