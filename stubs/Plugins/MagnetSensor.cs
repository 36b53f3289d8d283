// Stand-in for the Google Cardboard SDK's MagnetSensor (the magnet trigger on the viewer's side).
// There is no magnetometer: the host raises the pull with Pull().
public class MagnetSensor
{
    public delegate void MagnetPull();

    public static event MagnetPull OnMagnetPull;

    /// <summary>
    /// Raises OnMagnetPull as if the magnet had been pulled. Host side only.
    /// </summary>
    public static void Pull()
    {
        MagnetPull handler = OnMagnetPull;
        if (handler != null)
            handler();
    }
}
