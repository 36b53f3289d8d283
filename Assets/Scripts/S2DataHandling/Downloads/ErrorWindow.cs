/*
 * Builds a window with a red header at alpha 0.8, fills in header, body, ID and priority, then
 * registers it with the manager.
 */
using UnityEngine;

public class ErrorWindow : Window
{
    public static Window CreateErrorWindow( string headerText, string bodyText, int windowID = 0, int priority = 100 )
    {
        Window errorWindow = Window.CreateWindow();
        Color faded = Color.red;
        faded.a = 0.8f;
        errorWindow.SetWindowInformation( faded, headerText, bodyText, windowID, priority );
        Window.RegisterWindow( errorWindow );

        return errorWindow;
    }
}
