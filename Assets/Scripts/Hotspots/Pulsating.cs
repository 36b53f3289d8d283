/*
 * Fades an Image between a menu color read on enable and a transparent copy, restoring the solid
 * color when disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class Pulsating : MonoBehaviour 
{
    private Image image;
    private Color originColor, fadedColor;
    private float t;

    [SerializeField]
    private float speed = 0.5f;

    private void Awake()
    {
        image = GetComponent<Image>();
    }
	
	void Update()
    {
        // PingPong keeps the blend between 1 and 0.2; at speed 0.5 one cycle takes 3.2 seconds.
        image.color = Color.Lerp(originColor, fadedColor, 1 - Mathf.PingPong(t, 0.8f));
        t += Time.deltaTime * speed;
    }

    public void OnDisable()
    {
        image.color = originColor;
    }

    public void OnEnable()
    {
        originColor = Manager<ColorManager>.Instance.MenuWindowColor;
        fadedColor = originColor;
        fadedColor.a = 0;
        image.color = fadedColor;

        t = 0;
    }
}
