using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Component that can be useed to translate text
/// </summary>
public class LanguageText : MonoBehaviour
{
    /// <summary>
    /// Get reference to text component
    /// </summary>
    private Text _textComponent;

    #region Inspector Fields

    /// <summary>
    /// ID of language section
    /// </summary>
    [SerializeField]
    private int languageID = int.MaxValue;

    /// <summary>
    /// ID of language section in string
    /// </summary>
    [SerializeField]
    private string id = string.Empty;

    #endregion

    #region Properties

    /// <summary>
    /// Looked up lazily. Without a Text component this destroys itself and returns null. The
    /// Destroy takes effect at the end of the frame, so this call still returns.
    /// </summary>
    private Text textComponent
    {
        get
        {
            if(_textComponent == null)
            {
                _textComponent = GetComponent<Text>();                
                if(_textComponent == null)
                {
                    Debug.LogError("No Text component found, deleting component on: " + this.gameObject.name);
                    Destroy(this);
                    return null;
                }
            }
            return _textComponent;
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Sets Listener
    /// </summary>
    public void Start()
    {
        InitializeStringID();

        // An empty id leaves the text untouched and never subscribes to the event.
        if (id != string.Empty)
        {
            // Once the manager has finished it will not raise OnInitialize again, so the text is
            // loaded directly here.
            if (LanguageManager.InitializedLanguage)
            {
                LoadTxt();
            }
            else
            {
                LanguageManager.OnInitialize += Initialize;
            }
        }
    }

    /// <summary>
    /// Sets the ID of the Languagetxt
    /// </summary>
    public void InitializeStringID()
    { 
        // Id precedence: the inspector string, then languageID (int.MaxValue means unset), then
        // the component's current text.
        if(id == string.Empty)
        {
            if(languageID != int.MaxValue)
            {
                Debug.LogWarning("LanguageID set to intvalue: <b>" + languageID + "</b> on go " + this.name, this);
                id = languageID.ToString();
            }
            else
            {
                id = textComponent == null ? string.Empty : textComponent.text;
                Debug.LogWarning("Language ID set to the text-content of " + this.name + " : <b>" + id + "</b>", this);
            }
        }
    }

    /// <summary>
    /// Sets the ID of the language text
    /// </summary>
    /// <param name="id">ID of desired language</param>
    public void SetLanguageID(string id)
    {
        this.id = id;
    }

    /// <summary>
    /// Event which gets subscribed to eventhandler for lanugae Initialize
    /// </summary>
    public void Initialize()
    {
        // Unsubscribes first, so the text loads only once per subscription.
        LanguageManager.OnInitialize -= Initialize;
        LoadTxt();
    }

    public void OnDestroy()
    {
        // Keeps the static event from holding on to a destroyed component.
        LanguageManager.OnInitialize -= Initialize;
    }

    /// <summary>
    /// Tries to load text
    /// </summary>
    private void LoadTxt()
    {
        // An empty result counts as not found, and the existing text is kept.
        string text = Master.Instance.LanguageManager.GetText(id, string.Empty);
        if(!string.IsNullOrEmpty(text))
        {
            textComponent.text = text;
        }
        else
        {
            Debug.LogWarning("Couldn't find the text corresponding with the language id\nLanguage ID: " + id, this);
        }
    }
    #endregion
}
