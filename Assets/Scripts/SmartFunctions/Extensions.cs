/*
 * Extension helpers for resetting or copying transforms, wrapping and clamping Euler angles,
 * rounding floats and formatting euro prices with Dutch conventions.
 */
using UnityEngine;
using System.Globalization;

namespace Lanneza
{
public static class Extensions
{
    public static void Reset(this Transform transform)
    {
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        transform.localScale = Vector3.one;
    }

    public static void Match(this Transform transform, Transform other)
    {
        transform.position = other.position;
        transform.rotation = other.rotation;
        // localScale is copied rather than lossyScale, so the two sizes match only when both
        // parents scale alike.
        transform.localScale = other.localScale;
    }

    public static string ToString(this Vector3 v3)
    {
        return string.Format("({0},{1},{2})", v3.x, v3.y, v3.z);
    }

    /// <summary>
    /// Wraps by whole turns into the range -180 to 180; for example, 370 becomes 10 and -190
    /// becomes 170.
    /// </summary>
    public static float NormalizeRotation(this float angle)
    {
        while(angle < -180)
            angle += 360;
        while(angle > 180)
            angle -= 360;

        return angle;
    }

    public static Vector3 NormalizeRotation(this Vector3 rot)
    {
        rot.x = NormalizeRotation(rot.x);
        rot.y = NormalizeRotation(rot.y);
        rot.z = NormalizeRotation(rot.z);
        return rot;
    }

    public static Vector3 ClampRotation(this Vector3 rot, float min, float max)
    {
        rot.x = ClampRotation(rot.x, min, max);
        rot.y = ClampRotation(rot.y, min, max);
        rot.z = ClampRotation(rot.z, min, max);
        return rot;
    }

    /// <summary>
    /// Normalizes before clamping, so 350 with limits -45 and 45 is read as -10 and kept, not
    /// clamped to 45.
    /// </summary>
    public static float ClampRotation(this float angle, float min, float max)
    {
        angle = NormalizeRotation(angle);
        return Mathf.Clamp(angle, min, max);
    }

    public static float Round(this float number, int decimals)
    {
        // Example: 3.14159 with 2 decimals scales to 314.159, rounds to 314 and gives 3.14;
        // Mathf.Round sends exact .5 values to the even neighbour.
        float multiply = Mathf.Pow(10, decimals);
        return Mathf.Round(number * multiply) / multiply;
    }

    public static string FormatPrice(this float number, int decimals = 0)
    {
        float rounded = number.Round(decimals);

        //Making sure unity attaches the euro sign.
        var cultureInfo = new System.Globalization.CultureInfo("NL-nl", false);
        var numberFormatInfo = cultureInfo.NumberFormat;
        numberFormatInfo.CurrencyDecimalDigits = decimals;

        // Pattern 9 puts the minus sign before the currency symbol with a space, as in -€ 1,50.
        numberFormatInfo.CurrencyNegativePattern = 9;

        string converted = rounded.ToString("C", numberFormatInfo);
        // Whole-euro prices get the Dutch ",-" suffix; for example, 25 becomes € 25,-.
        if (decimals == 0) {
            converted = converted + ",-";
        }

        return converted;
    }
}
}
