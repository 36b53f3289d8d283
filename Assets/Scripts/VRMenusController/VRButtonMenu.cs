/*
 * Drives a menu whose visuals are run by an Animator. Public calls fire Activate or Deactivate
 * triggers after checking the current base-layer state, and state behaviours on the animator set
 * the button holder's visibility and alpha. While the loading screen fades to and from black, the
 * menu counts as blocked, and a toggle then only closes it.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Controls the state and animations of the VRButtonMenu used in Two Dreams.
/// </summary>
public class VRButtonMenu : MonoBehaviour
{
    #region member fields
    private Animator anim;

	public Transform ButtonMenuRotationTransform;
	public GameObject ButtonHolder;
	public CanvasGroup ButtonCanvasGroup;

    #endregion
    
    #region private member fields
    private readonly int activateHash = Animator.StringToHash( "Activate" );
    private readonly int deactivateHash = Animator.StringToHash( "Deactivate" );
    /// <summary>
    /// These are compared against fullPathHash, so they must include the layer name and match the
    /// animator's state names exactly.
    /// </summary>
    private readonly int activeStateHash = Animator.StringToHash( "Base Layer.Active" );
    private readonly int inactiveStateHash = Animator.StringToHash( "Base Layer.Inactive" );
    private bool blocked;
    #endregion
    
    #region properties
    #endregion
    #region MonoBehaviour Messages
    public void Awake()
    {
        anim = GetComponent<Animator>();
        if (ButtonCanvasGroup == null)
            ButtonCanvasGroup = GetComponentInChildren<CanvasGroup>();
    }
	
	public void OnToggleMenu()
	{
	    AnimatorStateInfo state = anim.GetCurrentAnimatorStateInfo( 0 );
		// While blocked, a toggle asks to close. In any state other than Active or Inactive, such
		// as mid-fade, the toggle does nothing.
		if( blocked || state.fullPathHash == activeStateHash )
		{
			DeactivateMenu();
		}
		else if( state.fullPathHash == inactiveStateHash )
		{
			ActivateMenu();
		}
	}
    
    public void ActivateMenu()
    {
        if( anim.GetCurrentAnimatorStateInfo( 0 ).fullPathHash == activeStateHash )
        {
            return;
        }

	    // In duo-screen mode, unless the buttons are set to stay on, the menu refuses to open
	    // while a video is playing or restarting.
	    if( !Manager<Settings>.Instance.VRMenuButtonsAlwaysOn && CameraSwitcher.CurrentCameraMode == CameraSwitcher.CameraMode.DuoScreen )
	    {
		    if( Manager<VideoManager>.Instance.IsPlaying || Manager<VideoManager>.Instance.IsRestarting )
		    {
				return;
		    }
	    }

		if( ButtonMenuRotationTransform != null )
		{
			// Only the camera's yaw is copied, so the menu turns to face the viewer's heading but
			// stays level.
			Vector3 currentRotation = CameraContainer.Instance.CurrentCameraSet.CameraParent.transform.rotation.eulerAngles;
			ButtonMenuRotationTransform.rotation = Quaternion.Euler( new Vector3( 0.0f, currentRotation.y, 0.0f ) );
		}

	    anim.SetTrigger( activateHash );
    }
	
    public void DeactivateMenu()
    {
        if( anim.GetCurrentAnimatorStateInfo( 0 ).fullPathHash != inactiveStateHash )
        {
            anim.SetTrigger( deactivateHash );
        }
    }
	
	public void OnExit()
	{
		// Closes only from the fully active state; an exit during a fade lets that animation run
		// on.
		if( anim.GetCurrentAnimatorStateInfo( 0 ).fullPathHash == activeStateHash )
		{
			DeactivateMenu();
		}
	}

	public void OnEnable()
	{
		VRLoadingScreenManager.OnFadeInBlackScreenStart += Block;
		VRLoadingScreenManager.OnFadeOutBlackScreenFinished += Unblock;
	}

	public void OnDisable()
	{
		VRLoadingScreenManager.OnFadeInBlackScreenStart -= Block;
		VRLoadingScreenManager.OnFadeOutBlackScreenFinished -= Unblock;
	}
    #endregion
    #region public methods
    #endregion

    #region private methods

	private void Block()
	{
		blocked = true;
	}

	private void Unblock()
	{
		blocked = false;
	}
    #endregion
}
