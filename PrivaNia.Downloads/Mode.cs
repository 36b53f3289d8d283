/*
 * Chooses whether a download command writes a file or returns a string.
 */
namespace PrivaNia.Downloads
{
    public enum Mode
    {
        ToDisk,
        ToMemory
    }
}
