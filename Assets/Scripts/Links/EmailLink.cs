/*
 * Hides the object for empty input or a missing "@", shows the address without "mailto:", and
 * stores it starting with "mailto:", adding the prefix when absent.
 */
using UnityEngine;
public class EmailLink : Link
{
    public override void SetLink(string newLink)
    {
        if (CheckEmptyLink(newLink))
        {
            return;
        }

        if (!newLink.Contains("@"))
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogWarning("Invalid e-mail address, @ sign not found.", this);
            }
            gameObject.SetActive(false);
        }

        SetLinkText(newLink.Replace("mailto:", string.Empty));
        link = newLink.StartsWith("mailto:") ? newLink : "mailto:" + newLink;
    }
}
