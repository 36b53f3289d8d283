/*
 * Appends referral tracking parameters to the link unless "utm_source=" is already present. They
 * are joined by "&" when the link has a "?" and by "?" otherwise. This runs at Start for an
 * inspector value and in SetLink.
 */
using UnityEngine;

public class UTMTaggedLink : Link
{
    public void Start()
    {
        if(!string.IsNullOrEmpty(link))
        {
            CheckUTM();
        }
    }

    public override void SetLink(string newLink)
    {
        link = newLink;
        CheckUTM();
    }

    private void CheckUTM()
    {
        if (link.Contains("utm_source="))
        {
            return;
        }

        string separator = link.Contains("?") ? "&" : "?";
        link += string.Format("{2}{0}&utm_medium=referral&utm_campaign={1}", Application.platform == RuntimePlatform.Android ? "utm_source=Google_Play_Store" : "utm_source=Apple_Store", Application.productName.Replace(" ", "_"), separator);
    }
}
