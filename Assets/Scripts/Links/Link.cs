/*
 * Base for clickable link components: subclasses normalize the raw value in SetLink and store it
 * in link, optionally showing text in linkText. OpenLink runs each registered callback, then opens
 * the stored link with Application.OpenURL; nothing happens when link is empty.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public abstract class Link : MonoBehaviour
{
    [SerializeField]
    protected string link;

    [SerializeField]
    private Text linkText;

    protected List<UnityAction> actions = new List<UnityAction>();
    public abstract void SetLink(string newLink);

    /// <summary>
    /// Adding the same delegate twice has no effect, so a callback runs once per click.
    /// </summary>
    public void SetClickCallback(UnityAction action)
    {
        if (!actions.Contains(action))
        {
            actions.Add(action);
        }
    }

    public void SetLinkText(string text)
    {
        if (linkText != null)
        {
            linkText.text = text;
        }
    }

    public bool CheckEmptyLink(string newLink)
    {
        bool isEmpty = string.IsNullOrEmpty(newLink);
        // Empty input hides the whole GameObject, and any other value shows it again.
        gameObject.SetActive(!isEmpty);

        if (Debug.isDebugBuild && isEmpty)
        {
            Debug.LogWarning("Link is empty or null", this);
        }
        return isEmpty;
    }

    public void EmptyLink()
    {
        link = null;
        SetLinkText(null);
    }

    public void OpenLink()
    {
        if (string.IsNullOrEmpty(link))
        {
            return;
        }
        if (actions != null && actions.Count > 0)
        {
            foreach (UnityAction action in actions)
            {
                if (action != null)
                {
                    action();
                }
            }
        }

        Application.OpenURL(link);
    }

    protected string ValidateHttps(string input)
    {
        if (input.StartsWith("https://") || input.StartsWith("http://"))
        {
            return input;
        }
        else if (input.StartsWith("www."))
        {
            return "http://" + input;
        }
        else
        {
            Debug.LogWarningFormat("This link might be an invalid link\n{0}", input);
            return "http://www." + input;
        }
    }
}
