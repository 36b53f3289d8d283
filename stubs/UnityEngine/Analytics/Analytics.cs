// Stand-in for the Unity engine: Unity Analytics, printing each custom event as one line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok = 0
    }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            string pairs = eventData == null
                ? ""
                : string.Join(", ", eventData.Select(p => p.Key + "=" + Convert.ToString(p.Value, CultureInfo.InvariantCulture)));
            Console.Out.WriteLine("Analytics " + customEventName + ": " + pairs);
            // Always Ok here, unlike Unity, which can report failures such as a disabled service.
            return AnalyticsResult.Ok;
        }
    }
}
