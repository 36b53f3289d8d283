using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This script controls the cooldown for a button.
/// It is only featured in script where the ControllerButton itself is implemented.
/// </summary>
public class CooldownButton : MonoBehaviour
{
    /// <summary> Time that has passed in the current cooldown </summary>
    private float currentTime = 0;

    /// <summary> The max time of spinning button at 100%</summary>
    private float cooldownTime = 2f;

    /// <summary> Flag for updating cooldown </summary>
    private bool inCooldown;

    /// <summary> Buttion component </summary>
    private Button button;

    /// <summary>
    /// Check if we have the right component.
    /// </summary>
    public void Awake()
    {
        // Call order: PrepareCooldown disables the button, StartCooldown starts the timer, and
        // Update re-enables it once cooldownTime (2 seconds of scaled time) has passed. Without
        // StartCooldown the button stays disabled.
        button = GetComponent<Button>();

        // If can't find component, output error and destroy.
        if (button == null)
        {
            Debug.LogError("Button was null: " + gameObject.name);
            // Destroy(this) removes only this component; the GameObject and its Button remain.
            Destroy(this);
        }
    }

    /// <summary>
    /// This method resets the cooldown of the spinner to start at zero percent.
    /// </summary>
    public void PrepareCooldown()
    {
        // reset time
        currentTime = 0;

        // Disable the interactivity of the listener while ambertime cooldown
        button.interactable = false;

        // Reset clicked flag.
        this.inCooldown = false;
    }

    /// <summary>
    /// This method triggers the update loop, and sets the clicked flag.
    /// </summary>
    public void StartCooldown()
    {
        // Set clicked flag to true to trigger cooldown
        inCooldown = true;
    }

    /// <summary>
    /// Resets the cooldown system to its default state
    /// </summary>
    void FinishCooldown()
    {
        // reset time
        currentTime = 0;

        // Disable cooldown
        this.inCooldown = false;

        // Enable the interactivity of the listener
        button.interactable = true;
    }

    /// <summary>
    /// Implement a waiting cooldown after being selected.
    /// </summary>
    public void Update()
    {
        // Check by flag
        if (this.inCooldown)
        {
            // Update the time of the animation
            currentTime += Time.deltaTime;

            // check if it's waited enough
            if (currentTime >= cooldownTime)
            {
                // onFinish, put everything to its default state
                FinishCooldown();
            }
        }
    }
}
