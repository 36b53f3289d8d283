using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This radiogroup class will let you select your radiobuttons either with a string or a reference to the radiobutton you want to select
/// </summary>
public class RadioGroup : MonoBehaviour 
{
    #region Variables

    /// <summary>
    /// This is the list of radiobuttons which have to be put into the inspector
    /// </summary>
    [SerializeField]
    private List<RadioButton> radioButtons = new List<RadioButton>();
    #endregion

    #region Methods

    /// <summary>
    /// You can call this if you want to switch to a radio button via a reference to the button
    /// </summary>
    /// <param name="button">Take a refernece to the radiobutton you want to switch to</param>
    public void SwitchToRadioButton(RadioButton button)
    {
        // A button outside the list is refused with an error, and the current selection stays as
        // it was.
        if (!this.radioButtons.Contains(button))
        {
            Debug.LogError("The button given is not in the radiobuttons list, did you forget to add it?");
            return;
        }
        
        // Everything is turned off first, the target included, and then the target is turned on,
        // which leaves exactly one button on. Swapping the two calls would leave nothing selected.
        TurnAllOff();
        button.TurnOn();
    }

    /// <summary>
    /// You can switch to your radio button via a string, the string needs to be the same as the radio button name which is setup
    /// in the radio button class in the inspector
    /// </summary>
    /// <param name="buttonName">The name of the button you want to switch to</param>
    public void SwitchToRadioButton(string buttonName)
    {
        // Names are matched exactly and case sensitive. When two buttons share a name, the first
        // in list order wins.
        var button = GetRadioButton(buttonName);
        if (button == null)
        {
            Debug.LogError("Can't find radiobutton with name: " + buttonName);
            return;
        }
        TurnAllOff();
        button.TurnOn();
    }

    /// <summary>
    /// This is used to get the actual radio button you want to change to
    /// </summary>
    /// <param name="buttonName">The name of the radiobutton which will be linked inside the list of radiobuttons and return that button</param>
    /// <returns>Radiobutton which has been found</returns>
    private RadioButton GetRadioButton(string buttonName)
    {
        return this.radioButtons.Where(x => x.RadioButtonName == buttonName).FirstOrDefault();
    }

    /// <summary>
    /// Turns off all radiobuttons, logically this is used if we swich to a certain radiobutton state which turns off any other radiobutton
    /// which can be turned off by using this method
    /// </summary>
    private void TurnAllOff()
    {
        // The list must have no empty slots, because a null entry throws here before the remaining
        // buttons are turned off.
        foreach (var button in this.radioButtons)
        {
            button.TurnOff();
        }
    }
    #endregion
}
