using UnityEngine;

/// <summary>
/// Creates an error window that indicates the user needs to connect to
/// the internet.
/// </summary>
public class ConnectionErrorWindow : Window
{
    public static Window CreateWindow()
    {
        Window errorWindow = Window.CreateWindow();
        // If the prefab or its Window component cannot be found, return null so nothing is
        // registered.
        if( errorWindow == null )
            return null;
        
        Color faded = Color.red;
        faded.a = 0.8f;
        // The ID is WindowCode.ConnectionError (503), and the priority of 100 matches the other
        // default windows.
        errorWindow.SetWindowInformation( faded, "Device not connected", 
            "Please connect to the internet and press refresh.", WindowCode.ConnectionError, 100 );

        Window.RegisterWindow( errorWindow );
        
        return errorWindow;
    }
}
