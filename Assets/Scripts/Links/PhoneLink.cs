/*
 * Display text drops "tel:" but keeps spaces, while the stored link removes spaces and ensures the
 * prefix. For example, "12 34" shows as-is and opens "tel:1234".
 */
using UnityEngine;

public class PhoneLink : Link
{
    public override void SetLink(string newLink)
    {
        if (CheckEmptyLink(newLink))
        {
            return;
        }

        if (newLink.StartsWith("tel:"))
        {
            SetLinkText(newLink.Replace("tel:", string.Empty));
            link = RemoveSpaces(newLink);
        }
        else
        {
            SetLinkText(newLink);
            link = "tel:" + RemoveSpaces(newLink);
        }
    }

    private string RemoveSpaces(string input)
    {
        return input.Replace(" ", string.Empty);
    }
}
