using UnityEngine;

/// <summary>
/// This is a partial extension class method, so data and methods can be applied onto canvas object.
/// It only covers the Set and Get method specifically for the Canvas object and object type.
/// </summary>
public static class CanvasGroupExtension
{
    /// <summary>
    /// Sets the object active and inactive in general. Checks if we only want to change alpha of the object.
    /// </summary>
    /// <param name="canvas">The object type that the extension is enclosed to</param>
    /// <param name="active">The boolean flag determining if object is to be displayed and blocking raycast and interactable or not.</param>
    /// <param name="alphaOnly">Only used in situations where we don't want to touch raycasts or interactable.</param>
    public static void SetActive(this CanvasGroup canvas, bool active, bool alphaOnly = false)
    {
        // Alpha is only ever fully on or fully off; there is no partial fade here.
        canvas.alpha = active ? 1f : 0f;
        // With alphaOnly, interactable and blocksRaycasts keep their previous values, so an
        // invisible group can still take clicks.
        if (alphaOnly) { return; }

        canvas.interactable = active;
        canvas.blocksRaycasts = active;
    }

    /// <summary>
    /// Is the CanvasGroup active and not blocking raycasts and interactable?
    /// </summary>
    /// <param name="canvas">The object type that the extension is enclosed to</param>
    /// <returns></returns>
    public static bool IsActive(this CanvasGroup canvas)
    {
        // All three must hold, so a group shown with alphaOnly counts as active only if
        // interactable and blocksRaycasts were already on.
        return (canvas.alpha > 0.9f && canvas.interactable && canvas.blocksRaycasts);
    }
}
