using UnityEngine;
using UnityEngine.UI;
using PrivaNia.Downloads;

/// <summary>
/// This will generate reusable windows on the fly.
/// Typically warantied for windows where its instaniated and destroyed.
/// Don't use this for windows that are always instatiated in the scene, i.e. search window
/// or an advance options menu would probably need it's own unique section.
/// But a pop up window such as a missing information window can be generated
/// on the fly.
/// </summary>
public class WindowGenerator : MonoBehaviour
{
    private LanguageManager lm;

    /// <summary>
    /// Lowercase strings are the GetText keys; capitalized ones are passed as its second argument,
    /// like the header lookups.
    /// </summary>
    private const string yesString = "yes";
    private const string yesStringUpperCase = "Yes";
    private const string noString = "no";
    private const string noStringUpperCase = "No";

    public void Start()
    {
        // Set only here, so the window methods must not run before Start.
        lm = Master.Instance.LanguageManager;
    }

    public void ClearCacheFilesWindow()
    {
        // Create a new window
        string header = lm.GetText("ClearCacheHeader", string.Empty);
        // A missing or empty translation falls back to the built-in English text.
        if(string.IsNullOrEmpty(header))
        {
            header = "Clear cache";
        }

        string message = lm.GetText("ClearCacheBody",string.Empty);
        if (string.IsNullOrEmpty(message))
        {
            message = "Are you sure you want to clear the cache?";
        }
        

        Window window = InformationalWindow.CreateWindow(header, message, 0, 100);
        // No window was created, so no buttons are added and nothing else happens.
        if(window == null)
        {
            return;
        }

        // Clears any buttons the window already has, so only the Yes and No buttons below remain.
        window.RemoveButtons();

        // Yes button
        window.CreateButton("Buttons/ExpandableTextButton", lm.GetText(yesString,yesStringUpperCase), new UnityEngine.Events.UnityAction[]{
            Manager<Cache>.Instance.PurgeCache, window.CloseWindow
        });

        // No button
        window.CreateButton("Buttons/ExpandableTextButton", lm.GetText(noString,noStringUpperCase), new UnityEngine.Events.UnityAction[] { window.CloseWindow });

        window.SetWindowHeaderColor(Manager<ColorManager>.Instance.MenuWindowColor);
    }

    public void CancelAllDownloadsWindow()
    {
        Window window = InformationalWindow.CreateWindow("Cancel downloads", "Do you wish to cancel all current running downloads?", 0, 100);
        if(window == null)
        {
            return;
        }

        window.SetWindowHeaderColor(Manager<ColorManager>.Instance.MenuWindowColor);

        window.RemoveButtons();

        // Yes button
        window.CreateButton(string.Empty, lm.GetText(yesString, yesStringUpperCase), new UnityEngine.Events.UnityAction[]{
                Downloader.CancelAll, window.CloseWindow
            });

        // No button
        window.CreateButton(string.Empty, lm.GetText(noString, noStringUpperCase), new UnityEngine.Events.UnityAction[] { window.CloseWindow });
    }
}
