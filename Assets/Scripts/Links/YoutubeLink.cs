using UnityEngine;

public class YoutubeLink : Link
{
    public override void SetLink(string newLink)
    {
        if (CheckEmptyLink(newLink))
        {
            return;
        }

        // App-scheme links pass through unchanged; watch URLs only get an http scheme when they
        // lack one.
        if (newLink.Contains("vnd.youtube://"))
        {
            link = newLink;
        }
        else if (newLink.Contains("www.youtube.com/watch?v="))
        {
            link = ValidateHttps(newLink);
        }
        else
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogWarning("Invalid youtube link");
            }
        }
    }
}
