/// <summary>
/// Stores the URL with a scheme added, showing that same text.
/// </summary>
public class WebsiteLink : Link
{
    public override void SetLink(string url)
    {
        if (CheckEmptyLink(url))
        {
            return;
        }

        link = ValidateHttps(url);
        SetLinkText(link);
    }
}
