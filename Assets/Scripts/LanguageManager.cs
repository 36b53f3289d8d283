/*
 * Loads the language XML from the cached file, the web or the bundled Resources asset,
 * deserializes it into Data, and serves translated strings by id. Initialize must run as a
 * coroutine first. It resets languageData, and InitializeLanguageDocument picks a source from
 * cache presence and the last connection result. StoreSupportedLanguages and LoadLanguage then
 * read the chosen data. languageData is shared by all loaders and only replaced when a document
 * parses, so each fallback can test it for null. The static InitializedLanguage flag and the
 * OnInitialize event let other components wait for loading to finish.
 */
using System.Collections;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

/// <summary>
/// Class that can load and parse Language file and determines SystemLanguage
/// </summary>
public class LanguageManager : MonoBehaviour
{
    #region Fields
    /// <summary>
    /// Set true at the end of Initialize whether or not any document loaded; components check it to
    /// choose between reading text now and waiting for OnInitialize.
    /// </summary>
    public static bool InitializedLanguage = false;

    /// <summary>
    /// Parsed document currently in use; written only by SetLanguageData after a successful parse,
    /// so it stays null when every source fails.
    /// </summary>
    [SerializeField]
    private Data languageData;

    /// <summary>
    /// Local path towards Language File
    /// </summary>
    private string localPath;

    /// <summary>
    /// Web path towards language file
    /// </summary>
    private string webPath;

    /// <summary>
    /// List of supported language by device
    /// </summary>
    private List<SystemLanguage> SupportedLanguages = new List<SystemLanguage>();

    /// <summary>
    /// List of all supported languages
    /// </summary>
    private List<Language> SupportedLanguagesList = new List<Language>();

    /// <summary>
    /// Language
    /// </summary>
    private string languageString = "English";
    #endregion

    #region Events

    /// <summary>
    /// OnInitialize is raised only from LoadLanguage and only when languageData is non-null, so
    /// subscribers get no call when all sources fail.
    /// </summary>
    public delegate void OnLanguageManagerInitialize();

    /// <summary>
    /// On this manager initialized
    /// </summary>
    public static event OnLanguageManagerInitialize OnInitialize;

    #endregion

    #region Methods

    /// <summary>
    /// Initializes the LanguageManager
    /// </summary>
    /// <returns></returns>
    public IEnumerator Initialize()
    {
        //Set Document paths
        localPath = Application.persistentDataPath + "/Languages.xml";
        // Chooses the web location: the override URL when enforced, otherwise the base URL with
        // "Languages.xml" appended.
        if (Settings.Instance.EnforceLanguagesURL)
        {
            webPath = Settings.Instance.OvrLanguagesURL;
        }
        else
        {
            webPath = Settings.Instance.BaseURL + "Languages.xml";
        }
        
        // Cleared so the null checks after each loader reflect only this run's results.
        languageData = null;

        //Load Data
        yield return StartCoroutine(InitializeLanguageDocument());

        // Runs after the document load and before LoadLanguage; both read languageData and log an
        // error instead of acting when it is null.
        StoreSupportedLanguages();

        //Load Language From settings
        LoadLanguage();

        InitializedLanguage = true;
        // Tells the app start-up animator that the language step is done, through the
        // LoadedLanguageIndex parameter.
        AppInitialization.Instance.AppInitAnimator.SetBool(AppInitialization.LoadedLanguageIndex, true);
    }

    /// <summary>
    /// Tries to check if the latest version of the local document is used and if so
    /// load it otherwise download latest version and write the document
    /// this can only happen if was connect to the internet
    /// </summary>
    /// <param name="updateSuccess"></param>
    /// <returns></returns>
    private IEnumerator UpdateLanguageXML(Action<bool> updateSuccess, Action<string> documentString )
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("<color=yellow>Updating Language XML</color>");
        }

        // Reports failure and an empty document up front, so every early exit below leaves the
        // caller with false.
        updateSuccess(false);
        documentString(string.Empty);

        string localDocument = string.Empty;
        // Fetches the cached copy, then the web copy; each string stays empty if its callback
        // delivers nothing.
        yield return StartCoroutine(DownloadUtil.DownloadXmlDocument(localPath, x => localDocument = x, true));

        string webDocument = string.Empty;
        yield return StartCoroutine(DownloadUtil.DownloadXmlDocument(webPath, x => webDocument = x, false));

        // A comparison needs both documents; if either is missing the caller falls back to the
        // cached file and then to Resources.
        if(string.IsNullOrEmpty(localDocument) || string.IsNullOrEmpty(webDocument))
        {
            Debug.LogError("Couldn't compare cause either of them is null or empty");
            yield break;
        }

        Data localLanguageData = ReadDocument(localDocument);
        Data webLanguageData = ReadDocument(webDocument);

        if(localLanguageData == null || webLanguageData == null)
        {
            Debug.LogError("Couldn't compare cause either of the Language Data is null");
            yield break;
        }

        // Timestamps are compared as plain strings, so any difference counts as an update, not
        // only a later one.
        if(string.IsNullOrEmpty(localLanguageData.TimeStamp) || string.IsNullOrEmpty(webLanguageData.TimeStamp))
        {
            Debug.LogError("Couldn't compare cause either of the Language Data Timestamps is null or empty");
            yield break;
        }

        // Either way the web document is handed back as the result; only a changed timestamp also
        // overwrites the cached file at localPath.
        if (localLanguageData.TimeStamp != webLanguageData.TimeStamp)
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("<color=green>Updated Language XML</color>");
            }
            documentString(webDocument);
            updateSuccess(true);
            Cache.Instance.WriteToDisk(localPath, webDocument);
        }
        else
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("<color=green>Language XML was already up to date, using Web Document</color>");
            }
            documentString(webDocument);
            updateSuccess(true);
        }
    }

    /// <summary>
    /// Initializes the Language document
    /// </summary>
    /// <returns></returns>
    private IEnumerator InitializeLanguageDocument()
    {
        // There are four cases from cache presence and last connection. Cached and online compares
        // and updates, and cached and offline reads the cache. Not cached and online downloads,
        // and neither uses the Resources asset.
        bool isAvailableFromDisk = Cache.Instance.IsAvailableFromDisk(localPath);

        if (isAvailableFromDisk && Settings.LastConnectionSuccessful)
        {
            bool updateSucceeded = false;
            string languageDocument = string.Empty;
            yield return StartCoroutine(UpdateLanguageXML(x => updateSucceeded = x, x => languageDocument = x));

            // False means one of the documents or timestamps was missing or unreadable, so the
            // cached file is tried next.
            if(updateSucceeded)
            {
                SetLanguageData(languageDocument);
            }
            else
            {
                yield return StartCoroutine(LoadLocalLanguageData());
                // Still null means the cached file was empty or didn't parse.
                if (languageData == null)
                {
                    Debug.LogError("Couldn't load local data so going to load from resources");
                    LoadResourcesLanguageData();
                }
            }
        }
        else if(isAvailableFromDisk && !Settings.LastConnectionSuccessful)
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("<color=yellow>Language file is available from disk but device is not online, Loading Locally available Language File</color>");
            }
            yield return StartCoroutine(LoadLocalLanguageData());
            if (languageData == null)
            {
                Debug.LogError("Couldn't load local data so going to load from resources");
                LoadResourcesLanguageData();
            }
        }
        else if(!isAvailableFromDisk && Settings.LastConnectionSuccessful)
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("<color=yellow>Language file is unavailable from disk but device is connect to the internet so downloading Language file from the server.</color>");
            }
            string webDocument = string.Empty;
            // The downloaded text comes back through the callback so it can be cached below.
            yield return StartCoroutine(LoadWebLanguageData(x => webDocument = x));
            // Null here means the download was empty or didn't parse, since the field was cleared
            // at the start of Initialize.
            if (languageData == null)
            {
                if (Debug.isDebugBuild)
                {
                    Debug.LogError("Couldn't load web data so going to load from resources");
                }
                LoadResourcesLanguageData();
            }
            else if(!string.IsNullOrEmpty(webDocument))
            {
                // Written to disk only after it parsed, so an unparsable download is not cached.
                Cache.Instance.WriteToDisk(localPath, webDocument);
            }
            else
            {
                Debug.LogError("webDocument was null or empty!!");
            }
        }
        else
        {
            // No cache and no connection: only the asset bundled in Resources is left.
            LoadResourcesLanguageData();
        }
    }

    /// <summary>
    /// Loads the resources available language xml
    /// </summary>
    [ContextMenu("Load Resources Data")]
    private void LoadResourcesLanguageData()
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("<color=red>Loading resources language file...</color>");
        }
        // Loads the TextAsset named "Languages" from a Resources folder; the result is null when
        // no such asset exists.
        var defaultLanguageFile = (TextAsset)Resources.Load("Languages", typeof(TextAsset));

        if (defaultLanguageFile != null)
        {
            SetLanguageData(defaultLanguageFile.text);
            if (Debug.isDebugBuild && languageData != null)
                Debug.Log("<color=green>Successfully loaded Resources Language file...</color>");
        }
        else
        {
            Debug.LogError("Resources Language document is null");
        }
    }

    /// <summary>
    /// Loads the web available xml
    /// </summary>
    /// <returns></returns>
    private IEnumerator LoadWebLanguageData(Action<string> webDoc)
    {
        if(string.IsNullOrEmpty(webPath))
        {
            Debug.LogError("Can't load web language because the webPath is null or empty");
            yield break;
        }

        if (Debug.isDebugBuild)
        {
            Debug.Log("<color=yellow>Loading Web Language file...</color>");
        }

        string webDocument = string.Empty;
        yield return StartCoroutine(DownloadUtil.DownloadXmlDocument(webPath, x => webDocument = x, false));

        if (!string.IsNullOrEmpty(webDocument))
        {
            SetLanguageData(webDocument);

            if(!string.IsNullOrEmpty(webDocument))
            {
                // Hands the raw text back so the caller can write it to disk after the parse has
                // been checked.
                webDoc(webDocument);
            }

            if (Debug.isDebugBuild && languageData != null)
            {
                Debug.Log("<color=green>Web Language file is loaded successfully</color>");
            }
        }
        else
        {
            Debug.LogError("Web language document was null or empty");
        }
    }

    /// <summary>
    /// Loads the local xml from disk if available
    /// </summary>
    /// <returns></returns>
    private IEnumerator LoadLocalLanguageData()
    {
        if(string.IsNullOrEmpty(localPath))
        {
            Debug.LogError("Can't load local language because the localPath is null or empty");
            yield break;
        }

        if (Debug.isDebugBuild)
        {
            Debug.Log("<color=yellow>Loading Local Language file...</color>");
        }

        string localDocument = string.Empty;
        yield return StartCoroutine(DownloadUtil.DownloadXmlDocument(localPath, x => localDocument = x, true));

        if (!string.IsNullOrEmpty(localDocument))
        {
            SetLanguageData(localDocument);

            if (Debug.isDebugBuild && languageData != null)
            {
                Debug.Log("<color=green>Local Language file is loaded successfully</color>");
            }
        }
        else
        {
            Debug.LogError("Local document was null or empty");
        }
    }

    /// <summary>
    /// Returns the correct string depending on the language id
    /// </summary>
    /// <param name="id"> ID of the language string </param>
    /// <param name="defaultReturn"> Default return when could not find language file </param>
    /// <returns> String that corresponds with id </returns>
    public string GetText(string id, string defaultReturn = "")
    {
        // The current language is matched by exact name against languageString, and with no match
        // the default is returned. Ids compare case-insensitively and the first match wins, e.g.
        // id "Welcome" finds a text entry with id "welcome".
        var foundLanguage = SupportedLanguagesList.Where(x => x.Name == languageString).FirstOrDefault();

        if(foundLanguage != null)
        {
            var text = foundLanguage.Text.Where(x => x.Id.ToLower() == id.ToLower()).FirstOrDefault();
            if(text != null)
            {
                return text.Item;
            }
        }

        return defaultReturn;
    }

    /// <summary>
    /// Deserializes the string into the XML Language data class
    /// </summary>
    /// <param name="doc"></param>
    /// <returns></returns>
    private Data ReadDocument(string doc)
    {
        Data returnLanguageData = null;

        XmlSerializer serializer = new XmlSerializer(typeof(Data));
        if (!string.IsNullOrEmpty(doc))
        {
            try
            {
                // DTD processing is ignored and no XmlResolver is set, so external entities and
                // DTDs are not fetched.
                using (StringReader reader = new StringReader(doc))
                using (XmlReader xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
                {
                    returnLanguageData = (Data)serializer.Deserialize(xmlReader);
                }
            }
            catch (InvalidOperationException e)
            {
                // Only InvalidOperationException, the type XmlSerializer uses for malformed input,
                // is caught and turned into a null result; other exception types pass to the
                // caller.
                Debug.LogError("Language document is not readable:\n" + e.Message);
            }
        }
        return returnLanguageData;
    }

    /// <summary>
    /// Setter for languageData which is different then ReadDocument
    /// </summary>
    /// <param name="document"></param>
    private void SetLanguageData(string document)
    {
        Data data = ReadDocument(document);
        // On a failed parse the previous languageData is kept and the whole document text is
        // logged.
        if(data != null)
        {
            languageData = data;
        }
        else
        {
            Debug.LogError("Could not load document:\n" + document);
        }
    }

    /// <summary>
    /// Loads the language
    /// </summary>
    private void LoadLanguage()
    {
        //Load the file and its corresponding language
        if (languageData != null)
        {
            // Shares languageData's list rather than copying it, so GetText reads the parsed
            // entries directly.
            SupportedLanguagesList = languageData.SupportedLanguages;
            // This string must equal a language name attribute exactly, or GetText returns its
            // default for every id.
            languageString = Settings.Instance.GetLanguageAsString();

            if (OnInitialize != null)
            {
                OnInitialize();
            }
        }
        else
        {
            Debug.LogError("Can't load language data because the document is empty, using application default");
        }

    }

    /// <summary>
    /// Returns if System Language is supported by local Language XML
    /// </summary>
    /// <returns> if System langauge is supported </returns>
    public bool IsSystemLanguageAvailable()
    {
        // Linear scan of the list built by StoreSupportedLanguages; it is empty, and the answer
        // false, until that has run with data.
        foreach(SystemLanguage language in SupportedLanguages)
        {
            if(Application.systemLanguage == language)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Is Language Supported by languageData
    /// </summary>
    /// <returns></returns>
    public bool IsSupportedLanguage(SystemLanguage lang)
    {
        foreach (SystemLanguage language in SupportedLanguages)
        {
            if (language == lang)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Stores the supported languages into a list for a quick availability check
    /// should only be called after its confirmed that the system language is supported
    /// </summary>
    private void StoreSupportedLanguages()
    {
        if(languageData != null)
        {
            // Cleared first so a repeated call doesn't add duplicates.
            SupportedLanguages.Clear();
            foreach (Language language in languageData.SupportedLanguages)
            {
                // Each name attribute must exactly match a SystemLanguage member name such as
                // "English"; Enum.Parse throws ArgumentException for any other name.
                SupportedLanguages.Add((SystemLanguage)Enum.Parse(typeof(SystemLanguage), language.Name));
            }
        }
        else
        {
            Debug.LogError("No cached language data yet");
        }
    }
    #endregion

    #region Class

    /// <summary>
    /// Maps the root element "data": its "timestamp" child, compared during updates, and a
    /// "supportedlanguages" wrapper holding one "language" element per language.
    /// </summary>
    [Serializable]
    [XmlRoot("data")]
    public class Data
    {
        [XmlElement("timestamp")]
        public string TimeStamp;

        [XmlArray("supportedlanguages")]
        public List<Language> SupportedLanguages = new List<Language>();
    }

    [Serializable]
    [XmlType("language")]
    public class Language
    {
        [XmlAttribute("name")]
        public string Name;

        /// <summary>
        /// No wrapper element: each "text" element sits directly inside its "language", with an
        /// "id" attribute and the translated string as its content.
        /// </summary>
        [XmlElement("text")]
        public List<Text> Text = new List<Text>();
    }

    [Serializable]
    public class Text
    {
        [XmlAttribute("id")]
        public string Id;

        [XmlText]
        public string Item;
    }

    #endregion
}
