using UnityEngine;
using UnityEngine.UI;

/// <summary>This script should be placed on text that you want to show the current version of the product running.</summary>
public class VersionNumber : MonoBehaviour
{
    //Private variables
    private Text versionText;

    /// <summary>
    /// Needs a Text on the same object. Version 1.2 shows as "V1.2 (" followed by the build date
    /// and ")".
    /// </summary>
    public void Start()
    {
        // Get the text component
        versionText = GetComponent<Text>();

        // Set the text to the version number
        versionText.text = string.Format("V{0} ({1})", Application.version, Settings.Instance.BuildDate);
    }
}
