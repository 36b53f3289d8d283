/*
 * Hoverable row button for the object browser: Activate moves ObjectBrowser one row forward or
 * back according to switchType. Each frame Update blocks the button, the collider and the hover
 * state while PanoramaManager reports switching, and restores them once it stops.
 */
using UnityEngine;
using UnityEngine.UI;

public class RowSwitcher : HoverableObject {
	public enum SwitchType{
		Next, Previous
	}
	public SwitchType switchType;
		
	BoxCollider boxCollider;
	[SerializeField]
	Button activationButton;
	
	public void Awake(){
		boxCollider = gameObject.GetComponent<BoxCollider>();

		if(activationButton == null){
			activationButton = GetComponentInChildren<Button>();
		}

		if(activationButton == null){
			Debug.LogError("No Button found in this PanoramaSwitch: " + transform.parent.name + "/" + gameObject.name);
		}
	}
	
	protected override void Update ()
	{
		base.Update();
		
		// Each setter runs only when its state differs, so nothing is rewritten on frames where
		// nothing changed.
		if(Manager<PanoramaManager>.Instance.isSwitching){

			if(activationButton != null && activationButton.interactable){
				activationButton.interactable = false;
			}

			boxCollider.enabled = false;
			disabled = true;
		}
		else{			
			if(activationButton != null && !activationButton.interactable){
				activationButton.interactable = true;
			}

			if(!boxCollider.enabled){
				boxCollider.enabled = true;
			}
			
			if(disabled){
				disabled = false;
			}
		}
	}
	
	public override void Activate(bool onTap){
		base.Activate(onTap);
		
		switch (switchType)
		{
			case SwitchType.Next:	
				Manager<ObjectBrowser>.Instance.GoToNextRow();
				break;
			case SwitchType.Previous:
				Manager<ObjectBrowser>.Instance.GoToPreviousRow();
				break;
			default:
				break;
		}
	}

}
