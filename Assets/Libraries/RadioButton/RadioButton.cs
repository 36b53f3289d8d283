using UnityEngine;

/// <summary>
/// This is a normal radiobutton function for buttons
/// </summary>
public class RadioButton : MonoBehaviour
{
    #region Variables

    /// <summary>
    /// This is the name of the radio button so we can give it a text when we are using string which button we want to have as selected
    /// </summary>
    [SerializeField]
    private string radioButtonName;

    /// <summary>
    /// This is the button state for off, the off radioicon will be shown when this is enabled
    /// </summary>
    [SerializeField]
    private GameObject radioOff;

    /// <summary>
    /// This is the button state for Selected, the On radioicon will be show when this is enabled
    /// </summary>
    [SerializeField]
    private GameObject radioOn;
    #endregion

    #region Properties

    /// <summary>
    /// Gets the name of the radio button so we can check which radiobutton has been selected in the radiogroup
    /// </summary>
    public string RadioButtonName
    {
        get
        {
            return this.radioButtonName;
        }
    }
    #endregion

    #region Methods

    /// <summary>
    /// This is to check if you may haven't set a name
    /// </summary>
    public void Awake()
    {
        // Awake only warns and returns. A button without a name still toggles through TurnOn and
        // TurnOff; it just cannot be picked by string.
        if (string.IsNullOrEmpty(this.radioButtonName))
        {
            Debug.LogWarning("This radiobutton doesn't have a name, RadioGroup can't set buttons via string without");
            return;
        }
    }

    /// <summary>
    /// The two icons are always set opposite each other, so exactly one shows. Both references must
    /// be assigned in the inspector.
    /// </summary>
    public void TurnOn()
    {
        this.radioOff.SetActive(false);
        this.radioOn.SetActive(true);
    }

    public void TurnOff()
    {
        this.radioOff.SetActive(true);
        this.radioOn.SetActive(false);
    }
    #endregion
}
