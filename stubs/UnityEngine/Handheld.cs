// Stand-in for the Unity engine: full-screen movie playback, printed as one line.
namespace UnityEngine
{
    public sealed class Handheld
    {
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
        {
            System.Console.Out.WriteLine("PlayFullScreenMovie: " + path);
            return true;
        }
    }

    public enum FullScreenMovieControlMode
    {
        Full = 0,
        Minimal = 1,
        CancelOnInput = 2,
        Hidden = 3
    }
}
