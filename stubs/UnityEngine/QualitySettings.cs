// Stand-in for the Unity engine: quality levels and the IMGUI switch, as data.
namespace UnityEngine
{
    public sealed class QualitySettings
    {
        /// <summary>
        /// These names and the starting level are fixed here; Unity reads both from the project's
        /// quality settings.
        /// </summary>
        static readonly string[] s_Names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        static int s_Level = 2;

        public static string[] names
        {
            get { return (string[])s_Names.Clone(); }
        }

        public static int GetQualityLevel()
        {
            return s_Level;
        }

        public static void IncreaseLevel(bool applyExpensiveChanges)
        {
            s_Level = Mathf.Min(s_Level + 1, s_Names.Length - 1);
        }

        public static void DecreaseLevel(bool applyExpensiveChanges)
        {
            s_Level = Mathf.Max(s_Level - 1, 0);
        }
    }

    public class GUI
    {
        public static bool enabled { get; set; } = true;
    }
}
