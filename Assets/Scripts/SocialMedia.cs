using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This script is attached to the ContactManager.
/// It makes sure that we have the right links to buttons if the client has social media on his link, if not then we disable the butto. 
/// </summary>
public class SocialMedia : MonoBehaviour 
{
    [SerializeField]
    private WebsiteLink facebookButton;

    [SerializeField]
    private WebsiteLink twitterButton;

    [SerializeField]
    private WebsiteLink googlePlusButton;

    [SerializeField]
    private WebsiteLink websiteButton;

    [SerializeField]
    private GameObject socialMediaCollectionButton;

    /// <summary>
    /// Each of the four buttons is shown only when its URL in data is non-empty, and is hidden
    /// otherwise.
    /// </summary>
    public void InitializeSocialMedia(ContactDetailsManager.Data data)
    {
        SetSocialMediaButton(facebookButton, data.Facebook);
        SetSocialMediaButton(twitterButton, data.Twitter);
        SetSocialMediaButton(googlePlusButton, data.GooglePlus);
        SetSocialMediaButton(websiteButton, data.Website);
    }

    private void SetSocialMediaButton(WebsiteLink link, string url)
    {
        // A missing inspector reference is logged and skipped, so the remaining buttons are still
        // set up.
        if (link == null)
        {
            Debug.LogError("Link is null, forgot to link in Social Media?");
            return;
        }

        if (!string.IsNullOrEmpty(url))
        {
            link.gameObject.SetActive(true);
            link.SetLink(url);
        }
        else
        {
            // The button is only hidden; whatever link it held before stays on the component.
            link.gameObject.SetActive(false);
            return;
        }
    }
}
