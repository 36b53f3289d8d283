/*
 * Loads the client's contact details from an XML document, preferring the web copy and keeping a
 * cached copy under the persistent data path, and shows them in UI texts, links and the social
 * media buttons. Initialize, or RefreshContactDetails through ReInitialize, clears
 * ContactDetailsData and then runs InitializeContactDetailsDocument. That coroutine picks a route
 * from whether the file is cached and whether the last connection succeeded. Every route parses a
 * document string with ReadContactDetailsDocument and stores the result through
 * SetContactDetails(string); the callers then check the field for null and fill the UI. localPath
 * and webPath are set only in Initialize, so it has to run before a refresh.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Contact details manager.
/// Manages the getting, loading and updating of the ContactDetails.xml document that is attached to the application.
/// </summary>
public class ContactDetailsManager : MonoBehaviour 
{
    #region Variables

	/// <summary>
	/// Receives the multi-line address built by Data.GetContactDetails.
	/// </summary>
	public Text ContactDetailText;
	
    /// <summary>
    /// Phone, email and website each have a Text that shows the raw value and a Link that gets the
    /// same value through SetLink.
    /// </summary>
    public Text PhoneText;

    public Text EmailText;

    public Text WebsiteText;

    public Link PhoneLink;

    public Link EmailLink;

    public Link WebsiteLink;

    /// <summary>
    /// The social media manager that handles the links of Facebook pages link and twitter links.
    /// </summary>
    public SocialMedia SocialMedia;

    /// <summary>
    /// Holds the last successfully parsed record. It is reset to null at the start of each
    /// (re)initialization, so null after loading means no route produced data.
    /// </summary>
    [HideInInspector]
    public Data ContactDetailsData;

    /// <summary>
    /// Built in Initialize as persistentDataPath plus /ContactDetails.xml; web copies are also
    /// written to this file.
    /// </summary>
    private string localPath;                                   /*!< The path of the local contact details document*/

    /// <summary>
    /// Either the override URL from Settings or a request URL built from the account GUID; set in
    /// Initialize.
    /// </summary>
    private string webPath;                                     /*!< The path of the web contact details document*/

    #endregion

	/// <summary>
	/// Initialize the contact manager and loads the contact details of the client
	/// </summary>
	public IEnumerator Initialize()
	{
        localPath =  Application.persistentDataPath + "/ContactDetails.xml";

        var settings = Manager<Settings>.Instance;
        // When the settings force a URL, the override is used as is; otherwise the query is
        // appended to WebRequestURL with the account GUID as the cid value.
        if (settings.EnforceContactDetailsURL)
        {
            webPath = settings.OvrContactDetailsURL;
        }
        else
        {
            webPath = settings.WebRequestURL + "getcontactdetails&cid=" + settings.AccountGUID;
        }

        // Cleared first so that the null check below reflects only this run.
        ContactDetailsData = null;

        // Waits until the whole load route has finished, including any downloads.
        yield return StartCoroutine(InitializeContactDetailsDocument());

        if (ContactDetailsData != null)
        {
            SetContactDetails();
        }
        else
        {
            Debug.LogError("Could not load Contact Details XML");
        }

	    // The loaded flag is set whether or not data was found; the result of the load is not
	    // passed to the animator.
	    Manager<AppInitialization>.Instance.AppInitAnimator.SetBool(AppInitialization.LoadedContactDetailsIndex, true);
	}

    /// <summary>
    /// Same sequence as Initialize, but it neither recomputes the paths nor touches the init
    /// animator.
    /// </summary>
    private IEnumerator ReInitialize()
    {
        if (UnityEngine.Debug.isDebugBuild)
        {
            Debug.Log("<color=yellow>Re-initializing Contact Details</color>");
        }

        ContactDetailsData = null;

        yield return StartCoroutine(InitializeContactDetailsDocument());

        if (ContactDetailsData != null)
        {
            SetContactDetails();
        }
        else
        {
            Debug.LogError("Could not load Contact Details XML");
        }
    }

	public void RefreshContactDetails()
	{
        // Starts ReInitialize as a coroutine on this component, so the call returns before loading
        // is done.
        StartCoroutine(ReInitialize());
	}

    /// <summary>
    /// Sets the content of the text and links to have the contact details.
    /// </summary>
    private void SetContactDetails()
    {
        // Requires ContactDetailsData to be non-null; both callers check it first.
        this.ContactDetailText.text = ContactDetailsData.GetContactDetails();

        this.PhoneText.text = ContactDetailsData.Phonenumber;
        this.PhoneLink.SetLink(ContactDetailsData.Phonenumber);

        this.EmailText.text = ContactDetailsData.Email;
        this.EmailLink.SetLink(ContactDetailsData.Email);

        this.WebsiteText.text = ContactDetailsData.Website;
        this.WebsiteLink.SetLink(ContactDetailsData.Website);

        // The social media buttons get the whole record and pick their own fields.
        this.SocialMedia.InitializeSocialMedia(this.ContactDetailsData);
    }

    /// <summary>
    /// Initializes the ContactDetailsDocument by checking some conditions, such as if a local document has ever been made
    /// or if the device is currently connecting to the internet.
    /// </summary>
    /// <returns>The contact details document.</returns>
    private IEnumerator InitializeContactDetailsDocument()
    {
        // Four cases follow from cache presence and Settings.LastConnectionSuccessful. Cached and
        // online tries an update and falls back to the cache. Cached and offline reads the cache.
        // Not cached and online downloads and caches. Not cached and offline has no branch, so
        // ContactDetailsData stays null and the caller logs an error.
        var isAvailableFromDisk = Manager<Cache>.Instance.IsAvailableFromDisk(localPath);

        if (isAvailableFromDisk && Settings.LastConnectionSuccessful)
        {
            // The update coroutine reports through these two callbacks and sets false and empty
            // first, so an early exit reads as a failed update.
            var updateSucceeded = false;
            var document = string.Empty;
            yield return StartCoroutine(UpdateContactDetailsXML(x => updateSucceeded = x, x => document = x));

            if (updateSucceeded)
            {
                // On success the web document has already been written to disk if it differed;
                // here it is only parsed into ContactDetailsData.
                SetContactDetails(document);
            }
            else
            {
                // Any failure in the update (download, parse, error element or timestamp) falls
                // back to the cached file.
                yield return StartCoroutine(LoadLocalContactDetailsData());

                // A non-empty error element is only logged here; the parsed record stays in
                // ContactDetailsData and is still shown by the caller.
                if (ContactDetailsData == null || !string.IsNullOrEmpty(ContactDetailsData.Error))
                {
                    Debug.LogError("Couldn't load local data because it is null or has an error");
                }
            }
        }
        else if (isAvailableFromDisk && !Settings.LastConnectionSuccessful)
        {
            // Offline with a cache, only the cached file is read and nothing is compared with the
            // web.
            yield return StartCoroutine(LoadLocalContactDetailsData());

            if (ContactDetailsData == null)
            {
                Debug.LogError("Couldn't load local data");
            }
        }
        else if (!isAvailableFromDisk && Settings.LastConnectionSuccessful)
        {
            if (UnityEngine.Debug.isDebugBuild)
            {
                Debug.Log("<color=yellow>Contact Details file is unavailable from disk but device is connect to the internet so downloading Contact Details file from the server.</color>");
            }

            // Filled by LoadWebContactDetailsData only when the download returned text.
            var webDocument = string.Empty;
            yield return StartCoroutine(LoadWebContactDetailsData(x => webDocument = x));

            // Null here means the download was empty or did not parse, and
            // ConnectionErrorWindow.CreateWindow is called.
            if (ContactDetailsData == null)
            {
                Debug.LogError("Couldn't load web contact details data");
                ConnectionErrorWindow.CreateWindow();
            }
            else
            {
                if (!string.IsNullOrEmpty(webDocument))
                {
                    // The raw downloaded text is cached at localPath, so the next start finds the
                    // file and takes one of the cached routes.
                    Manager<Cache>.Instance.WriteToDisk(localPath, webDocument);
                }
                else
                {
                    Debug.LogError("webDocument was null or empty!!");
                }
            }
        }
    }

    /// <summary>
    /// Loads the web contact details data and outputs the document.
    /// </summary>
    /// <returns>The web contact details data.</returns>
    /// <param name="webDoc">document output.</param>
    private IEnumerator LoadWebContactDetailsData(Action<string> webDoc)
    {
        // Without a web path the coroutine ends and ContactDetailsData is left as it was.
        if (string.IsNullOrEmpty(webPath))
        {
            Debug.LogError("Can't load web contact details document because the webPath is null or empty");
            yield break;
        }

        if (UnityEngine.Debug.isDebugBuild)
        {
            Debug.Log("<color=yellow>Loading Web Contact Details file...</color>");
        }
        
        string webDocument = string.Empty;
        // The last argument is false for web reads and true for the reads from localPath.
        yield return StartCoroutine(DownloadUtil.DownloadXmlDocument(webPath, x => webDocument = x, false));

        if (!string.IsNullOrEmpty(webDocument))
        {
            // A parse failure only logs, so ContactDetailsData can still be null after this.
            SetContactDetails(webDocument);

            // The callback gets the raw text only when it is non-empty; otherwise the caller's
            // variable keeps its empty default.
            if (!string.IsNullOrEmpty(webDocument))
            {
                webDoc(webDocument);
            }


            // Success is logged only when parsing actually produced data.
            if (UnityEngine.Debug.isDebugBuild && ContactDetailsData != null)
            {
                Debug.Log("<color=green>Web Contact Details file is loaded successfully</color>");
            }
        }
        else
        {
            Debug.LogError("Web document was null or empty");
        }
    }

    /// <summary>
    /// Loads the local contact details data.
    /// </summary>
    /// <returns>The local contact details data.</returns>
    private IEnumerator LoadLocalContactDetailsData()
    {
        // Without a local path the coroutine ends and ContactDetailsData is left as it was.
        if (string.IsNullOrEmpty(localPath))
        {
            Debug.LogError("Can't load local contact details document because the localPath is null or empty");
            yield break;
        }

        if (UnityEngine.Debug.isDebugBuild)
        {
            Debug.Log("<color=yellow>Loading Local Contact Details file...</color>");
        }

        var localDocument = string.Empty;
        // Reads the cached file through the same helper used for the web, with the flag set to
        // true.
        yield return StartCoroutine(DownloadUtil.DownloadXmlDocument(localPath, x => localDocument = x, true));

        if (!string.IsNullOrEmpty(localDocument))
        {
            SetContactDetails(localDocument);

            if (UnityEngine.Debug.isDebugBuild && ContactDetailsData != null)
            {
                Debug.Log("<color=green>Local Contact Details file is loaded successfully</color>");
            }
        }
        else
        {
            Debug.LogError("Local document was null or empty");
        }
    }

    /// <summary>
    /// Sets the contact details.
    /// </summary>
    /// <param name="document">Document.</param>
    private void SetContactDetails(string document)
    {
        // Returns null for empty input or for XML that fails to deserialize.
        var contactDetailsDocument = ReadContactDetailsDocument(document);

        // A failed parse keeps any earlier ContactDetailsData rather than clearing it, which is
        // why Initialize and ReInitialize reset the field beforehand.
        if (contactDetailsDocument != null)
        {
            this.ContactDetailsData = contactDetailsDocument;
        }
        else
        {
            Debug.LogError("Could not load document:\n" + document);
        }
    }

    /// <summary>
    /// Updates the contact details xml.
    /// </summary>
    /// <returns>IEnumerator for Courutine.</returns>
    /// <param name="updateSuccess">(True if all went well with updating, False if the update failed.</param>
    private IEnumerator UpdateContactDetailsXML(Action<bool> updateSuccess, Action<string> documentString)
	{
		if (UnityEngine.Debug.isDebugBuild)
		{
			Debug.Log("<color=yellow>Updating Contact Details XML</color>");
		}

        // Failure is reported before the first yield, so every early yield break below leaves the
        // caller with false and an empty document.
        updateSuccess(false);
        documentString(string.Empty);

        var localDocument = string.Empty;
        // Both copies are read one after the other, because the comparison needs both.
        yield return StartCoroutine(DownloadUtil.DownloadXmlDocument(localPath, x => localDocument = x, true));
        
		var webDocument = string.Empty;
        yield return StartCoroutine(DownloadUtil.DownloadXmlDocument(webPath, x => webDocument = x, false));

        // A chain of guards follows: both texts present, both parse, neither has an error element,
        // and both carry a timestamp. Failing any one of them ends the update as failed.
        if (string.IsNullOrEmpty(localDocument) || string.IsNullOrEmpty(webDocument))
        {
            Debug.LogError("Couldn't compare cause either of them is null or empty");
            yield break;
	    }

        var localContactDetailsData = ReadContactDetailsDocument(localDocument);
        var webContactDetailsData = ReadContactDetailsDocument(webDocument);

        if (localContactDetailsData == null || webContactDetailsData == null)
	    {
            Debug.LogError("Couldn't compare cause either of the Contact Details Data is null");
            yield break;
	    }

        if (!string.IsNullOrEmpty(localContactDetailsData.Error)  || !string.IsNullOrEmpty(webContactDetailsData.Error))
	    {
            Debug.LogError("Couldn't compare cause either of the Contact Details Data Errored");
            Debug.LogError("Local Error:\n" + localContactDetailsData.Error);
            Debug.LogError("Web Error:\n" +   webContactDetailsData.Error);
            yield break;
	    }

        if (string.IsNullOrEmpty(localContactDetailsData.Timestamp) || string.IsNullOrEmpty(webContactDetailsData.Timestamp))
	    {
            Debug.LogError("Couldn't compare cause either of the Contact Details Data Timestamps is null or empty");
            yield break;
	    }

        // Timestamps are compared as plain strings, so any difference counts as an update, not
        // only a newer one. For example, cached "100" and web "099" still replace the cache with
        // the web copy.
        if (localContactDetailsData.Timestamp != webContactDetailsData.Timestamp)
        {
            if (UnityEngine.Debug.isDebugBuild)
            {
                Debug.Log("<color=green>Updated Contact Details XML</color>");
            }

            // The callbacks run before the disk write; the caller reads them only after this
            // coroutine finishes.
            documentString(webDocument);
            updateSuccess(true);
            // Only a changed document is written back; an equal timestamp leaves the cached file
            // untouched.
            Manager<Cache>.Instance.WriteToDisk(localPath, webDocument);
        }
        else
        {
            if (UnityEngine.Debug.isDebugBuild)
            {
                Debug.Log("<color=green>Contact Details XML was already up to date, using Web Document</color>");
            }

            // Equal timestamps still hand back the web text, which the caller then parses.
            documentString(webDocument);
            updateSuccess(true);
        }
	}
    
    /// <summary>
    /// Reads the contact details document.
    /// </summary>
    /// <returns>The contact details document.</returns>
    /// <param name="doc">Document.</param>
    private Data ReadContactDetailsDocument(string doc)
    {
        // A new serializer is created on each call; the XmlRoot attribute on Data expects a root
        // element named data.
        var serializer = new XmlSerializer(typeof(Data));
        Data contactDetails = null;

        if (!string.IsNullOrEmpty(doc))
        {
            try
            {
                var readerSettings = new XmlReaderSettings();
                // DTD declarations are skipped and no resolver is set, so the reader does not
                // fetch external entities or schemas.
                readerSettings.DtdProcessing = DtdProcessing.Ignore;
                readerSettings.XmlResolver = null;

                using (var reader = new StringReader(doc))
                using (var xmlReader = XmlReader.Create(reader, readerSettings))
                {
                    // XmlSerializer ignores unknown elements, and missing ones leave their fields
                    // null.
                    contactDetails = (Data)serializer.Deserialize(xmlReader);
                }
            }
            catch (InvalidOperationException e)
            {
                // XmlSerializer reports malformed XML and a mismatched root as
                // InvalidOperationException; other exception types are not caught here.
                Debug.LogError("XMLException in ContactDetails.xml:\n" + e.Message);
            }
        }
        else
        {
            if (UnityEngine.Debug.isDebugBuild)
            {
                Debug.LogWarning("Contact Details Document is empty");
            }
        }

        // Null when the input was empty or parsing failed.
        return contactDetails;
    }

    /// <summary>
    /// The serializable data for the ContactDetails.xml
    /// </summary>
    [XmlRoot("data")]
    [System.Serializable]
    public class Data
    {
        /// <summary>
        /// The error.
        /// </summary>
        [XmlElement("error")]
        public string Error;

        /// <summary>
        /// The timestamp.
        /// </summary>
        [XmlElement("timestamp")]
        public string Timestamp;

        /// <summary>
        /// The companyname.
        /// </summary>
        [XmlElement("companyname")]
        public string Companyname;

        /// <summary>
        /// The contact person.
        /// </summary>
        [XmlElement("contactperson")]
        public string ContactPerson;

        /// <summary>
        /// The streetname.
        /// </summary>
        [XmlElement("street")]
        public string Streetname;

        /// <summary>
        /// The post code.
        /// </summary>
        [XmlElement("postalcode")]
        public string PostalCode;

        /// <summary>
        /// The city.
        /// </summary>
        [XmlElement("city")]
        public string City;

        /// <summary>
        /// The country.
        /// </summary>
        [XmlElement("country")]
        public string Country;

        /// <summary>
        /// The Phonenumber.
        /// </summary>
        [XmlElement("phonenumber")]
        public string Phonenumber;

        /// <summary>
        /// The email.
        /// </summary>
        [XmlElement("email")]
        public string Email;

        /// <summary>
        /// The website.
        /// </summary>
        [XmlElement("website")]
        public string Website;

        /// <summary>
        /// The facebook page.
        /// </summary>
        [XmlElement("facebook")]
        public string Facebook;

        /// <summary>
        /// The twitter page.
        /// </summary>
        [XmlElement("twitter")]
        public string Twitter;

        /// <summary>
        /// The google plus page.
        /// </summary>
        [XmlElement("googleplus")]
        public string GooglePlus;

        /// <summary>
        /// The reseller.
        /// </summary>
        [XmlElement("resellername")]
        public string ResellerName;

        /// <summary>
        /// Gets the contact details.
        /// </summary>
        /// <returns>The contact details.</returns>
        public string GetContactDetails()
        {
            // Joins six address fields with line breaks, and a null field concatenates as an empty
            // string. For example, Companyname "A" with every other field null gives "A" followed
            // by five line breaks.
            return Companyname + "\n" + ContactPerson + "\n" + Streetname + "\n" + PostalCode + "\n" + City + "\n" + Country;
        }
    }
}
