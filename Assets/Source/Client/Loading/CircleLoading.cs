/*
 * Animates a filled Image as a spinner. Each frame it turns slowly about z, while a three-state
 * machine grows the fill from MinFillAmount to MaxFillAmount and shrinks it back. Between those
 * phases the machine spends one frame in Flip, which jumps the rotation and reverses the fill
 * direction. CircleState starts at Fill, the enum's first value.
 */
using UnityEngine.UI;
using UnityEngine;

[RequireComponent (typeof(Image))]
public class CircleLoading : MonoBehaviour
{
    public enum State { Fill, CatchUp, Flip };       // FSM fill states
    private State CircleState;                       // Private instance, to know the actual state
    private Image image;
    
    public float MinFillAmount = 0.15f;
    public float MaxFillAmount = 0.85f;
    public float FillSpeed = 0.45f;
    public float ReductSpeed = 0.65f;
    public float RotationSpeed = 0.5f;

    /// <summary>
    /// Set on each state change so that the first frame of Fill or CatchUp only clears it and
    /// leaves fillAmount unchanged.
    /// </summary>
    private bool waitOneTime = true;

    void Awake()
    {
        image = GetComponent<Image>();
		
		// Expects a sprite to be assigned; fillAmount only affects drawing once the Image type is
		// Filled.
		if(image.sprite.texture != null)
		{
        	image.type = Image.Type.Filled;
		}
    }

	/// <summary>
	/// Rotation speed is in degrees per second: with 0.5 at 60 frames per second, z drops by about
	/// 0.0083 degrees a frame.
	/// </summary>
	void Update ()
    {
        // Rotation is independant of the others actions, since it's just an angle rotation
        Vector3 c_RotationActu = new Vector3(image.rectTransform.rotation.eulerAngles.x,
                                             image.rectTransform.rotation.eulerAngles.y,
                                             image.rectTransform.rotation.eulerAngles.z - (Vector3.right * RotationSpeed * Time.deltaTime).x);
        image.rectTransform.rotation = Quaternion.Euler(c_RotationActu);


        // FSM implementation
        switch (CircleState)
        {
            // Fill State ;
            case State.Fill:
                if (image.fillAmount >= MaxFillAmount)
                {
                    image.fillAmount = MaxFillAmount;
                    CircleState = State.Flip;
                }
                else
                {
                    if (!waitOneTime)
                    {
                        // With defaults the fill rises 0.45 per second, so going from 0.15 to 0.85
                        // takes about 1.56 seconds. Clamping to MaxFillAmount above lets Flip see
                        // an exact match.
                        image.fillAmount = image.fillAmount + (Time.deltaTime * FillSpeed);
                    }
                    else waitOneTime = false;
                }
                break;

            // CatchUp state ;
            case State.CatchUp:
                if (image.fillAmount <= MinFillAmount)
                {
                    image.fillAmount = MinFillAmount;
                    CircleState = State.Flip;
                }
                else
                {
                    if (!waitOneTime)
                    {
                        // Shrinking by 0.70 at 0.65 per second takes about 1.08 seconds.
                        image.fillAmount = image.fillAmount - (Time.deltaTime * ReductSpeed);
                    }
                    else waitOneTime = false;
                }
                break;

            // Flip state ;
            case State.Flip:
                // For the math, we know already that 1tour = 360deg and we need 360*MaxFillAmount and 360*(1 - MinFillAmount)

                // Flip the rotation sense ...
                image.rectTransform.rotation = Quaternion.Euler(image.rectTransform.rotation.eulerAngles.x,
                                                                image.rectTransform.rotation.eulerAngles.y,
                                                                image.rectTransform.rotation.eulerAngles.z - (360.0f * MaxFillAmount - MinFillAmount));

                // Set a new state ...
                if (image.fillAmount >= MaxFillAmount)
                {
                    // The subtracted angle is 360 * MaxFillAmount minus MinFillAmount, which is
                    // 305.85 degrees with defaults. After a Fill the fill sits at its maximum, so
                    // drawing turns counterclockwise and the fill shrinks next.
                    image.fillClockwise = false;
                    waitOneTime = true;
                    CircleState = State.CatchUp;
                }
                else if (image.fillAmount <= MinFillAmount)
                {
                    image.fillClockwise = true;
                    waitOneTime = true;
                    CircleState = State.Fill;
                }
                break;
        }
	}
}
