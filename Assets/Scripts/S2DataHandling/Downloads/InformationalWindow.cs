/*
 * Creates and registers a window whose header uses the color manager's default menu window color
 * at alpha 0.8, with the given text, ID and priority.
 */
using UnityEngine;

public class InformationalWindow : Window
{
    public static Window CreateWindow( string headerText, string bodyText, int windowID = 0, int priority = 100 )
    {
        Window window = Window.CreateWindow();
        Color faded = Manager<ColorManager>.Instance.DefaultMenuWindowColor;
        faded.a = 0.8f;
        window.SetWindowInformation( faded, headerText, bodyText, windowID, priority );
        Window.RegisterWindow( window );

        return window;
    }
}
