using System.Linq;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fills a dropdown with the scaling presets, applies the chosen preset and the VR One distortion
/// flag to CardboardScaler, and saves both through Settings.
/// </summary>
public class CardboardScalingSettingsUI : MonoBehaviour
{
    private Dropdown dropdown;

    [SerializeField]
    private Toggle vrOneDistortionToggle;

    private List<Pair> pairs = new List<Pair>();

    /// <summary>
    /// We want to read over the enum values and add them to our UI-element. Then dependent on the enum, set the proper values to our VR-application.
    /// </summary>
    public void Awake()
    {
        #region Linq Disclaimer
        // add a dropdown list in the interface so the user can scale the image he wants.
        // Lets get the components we need
        dropdown = GetComponent<Dropdown>();

        // Get all presets
        System.Array enumArray = System.Enum.GetValues(typeof(CardboardScaler.CBScalingPreset));
        for (int i = 0; i < enumArray.Length; i++)
        {
            int index = (int)enumArray.GetValue(i);
            // CardboardV2 is never offered; a stored CardboardV2 is shown as Cardboard further
            // down.
            if (index == (int)CardboardScaler.CBScalingPreset.CardboardV2) continue;
            Pair pair = new Pair
            {
                ScalingPreset = (CardboardScaler.CBScalingPreset)index,
                PairedOptionData = new Dropdown.OptionData(Master.Instance.LanguageManager.GetText(
                    index.ToString(), ((CardboardScaler.CBScalingPreset)enumArray.GetValue(i)).ToString()))
            };

            this.pairs.Add(pair);
        }

        // Reset the dropdown
        dropdown.ClearOptions();

        // order data
        this.pairs = this.pairs.OrderBy(p => p.PairedOptionData.text).ToList();

        // Add the ordered options
        dropdown.AddOptions(this.pairs.Select(p => p.PairedOptionData).ToList());

        // Existing PlayerPref?
        if (PlayerPrefs.HasKey("CBScale"))
        {
            int scale = PlayerPrefs.GetInt("CBScale");

            if (scale == (int)CardboardScaler.CBScalingPreset.CardboardV2) scale = (int)CardboardScaler.CBScalingPreset.Cardboard;

            // Get value
            Pair pair = this.pairs.First(p => (int)p.ScalingPreset == scale);

            // Set dropdown
            dropdown.value = dropdown.options.IndexOf(pair.PairedOptionData);

            this.vrOneDistortionToggle.gameObject.SetActive(pair.ScalingPreset == CardboardScaler.CBScalingPreset.VROne);
        }
        else
        {
            // Setting the value here does not save anything, because Awake runs before OnEnable
            // adds the listener.
            dropdown.value = dropdown.options.IndexOf(
                this.pairs.First(p => p.ScalingPreset == CardboardScaler.CBScalingPreset.Cardboard).PairedOptionData);
            this.vrOneDistortionToggle.gameObject.SetActive(false);

        }

        dropdown.RefreshShownValue();
        #endregion
    }

    /// <summary>
    /// The listener is added on every enable and removed on disable, so it is never registered
    /// twice.
    /// </summary>
    private void OnEnable()
    {
        if (dropdown != null)
        {
            // assign the method when the dropdown changed
            dropdown.onValueChanged.AddListener(Call);

            // Mimic no pref
            if (PlayerPrefs.HasKey("VROneDistortion"))
            {
                // bool.Parse throws FormatException for any stored text other than true or false
                // in any casing.
                CardboardScaler.VROneDistortion = bool.Parse(PlayerPrefs.GetString("VROneDistortion"));
                vrOneDistortionToggle.isOn = CardboardScaler.VROneDistortion;
            }
            else
            {
                // With no stored value, distortion defaults to off and the settings are saved.
                SetDistortionValue(false);
            }
        }
    }
    
    private void OnDisable()
    {
        if (dropdown != null)
        {
            // remove the method when the dropdown changed
            dropdown.onValueChanged.RemoveListener(Call);
        }
    }

    /// <summary>
    /// This method takes the new index of the dropdown to update the cardboard scaling values.
    /// </summary>
    /// <param name="newIndex">The index of the new selected value.</param>
    private void Call(int newIndex)
    {
        Pair selectedPair = pairs[newIndex];

        // Getting the VR window back at default size
        CardboardScaler.ScalingPreset = selectedPair.ScalingPreset;

        // make our toggle visible (only if VROneScaling is selected.)
        this.vrOneDistortionToggle.gameObject.SetActive(selectedPair.ScalingPreset == CardboardScaler.CBScalingPreset.VROne);

        // Write to file
        Settings.SaveSettings();
    }

    /// <summary>
    /// This method sets the VROne Distortion value when the dropdown menu value changed.
    /// </summary>
    /// <param name="value">The toggle value.</param>
    public void SetDistortionValue(bool value)
    {
        // Setting the cardboard scaling here to get the instant effect.
        CardboardScaler.VROneDistortion = value;

        // Write to file
        Settings.SaveSettings();
    }

    private class Pair
    {
        /// <summary> The raw value linker to an existing enum </summary>
        public CardboardScaler.CBScalingPreset ScalingPreset;
        /// <summary> Paired OptionData</summary>
        public Dropdown.OptionData PairedOptionData;
    }
}
