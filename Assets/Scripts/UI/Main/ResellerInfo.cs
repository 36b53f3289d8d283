/*
 * Singleton that holds Inspector-assigned image, address and link components for a contact panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResellerInfo : Manager<ResellerInfo>
{
	public Image ClientImage;
	public WebsiteLink ClientImageWebsiteLink;
	public Text AddressText;
	public PhoneLink PhoneLink;
	public EmailLink EmailLink;
	public WebsiteLink WebsiteLink;

	public override void InitializeOnAwake() {}
}
