using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// We should not be able to press a button when we perhaps haven't enough account data.
/// We can use this script to solve this problem.
/// </summary>
public class DisableInteraction : MonoBehaviour
{
    /// <summary>
    /// Makes the button non-interactable once at start, then removes this component. Something else
    /// has to make the button interactable again.
    /// </summary>
    public void Start()
    {
        Button nextButton = GetComponent<Button>();
        if (nextButton != null)
        {
            nextButton.interactable = false;
        }
        else
        {
            Debug.LogError("Can't find button component, DisableInteraction misplaced?: " + gameObject.name);
        }

        Destroy(this);
    }
}
