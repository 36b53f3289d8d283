using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Applies one ColorManager colour to a Text or Image with targetAlpha, and follows later changes
/// of that colour.
/// </summary>
public class IColorMaterial : MonoBehaviour
{
    public ComponentType Type = ComponentType.AppBar;

    [SerializeField]
    [Range(0, 1)]
    private float targetAlpha = 1;

    private Text textComponent;
    private Image imageComponent;

    public enum ComponentType
    {
        Text,
        ImageWithTextColor,
        AppBar,
        Background,
    }

    /// <summary> Initializes the ColorMaterial script. </summary>
    public void Start()
    {
        InitializeColorComponent();
        // Destroy(this) is deferred, so Start still reaches this check after a missing component;
        // both fields null skips colouring.
        if (textComponent != null || imageComponent != null)
            ChangeColor();
    }

    /// <summary> Initializes the ComponentType according to what type is set in the inspector. </summary>
    private void InitializeColorComponent()
    {
        // Type decides both the target component and the event subscribed to. OnDestroy must stay
        // in step with it.
        switch (Type)
        {
            case ComponentType.Text:
                textComponent = GetComponent<Text>();

                // Can't find Text Component, script misplaced?
                if (textComponent == null)
                {
                    Debug.LogError("Can't find text component to initialize color");
                    // Removal happens at the end of the frame. OnDestroy then removes a handler
                    // that was never added, which is a no-op for events.
                    Destroy(this);
                    return;
                }

                // Subscribe to the event
                ColorManager.TextColorChanged += ChangeColor;
                break;
            case ComponentType.ImageWithTextColor:
                imageComponent = GetComponent<Image>();

                // Can't find Image Component, script misplaced?
                if (imageComponent == null)
                {
                    Debug.LogError("Can't find image component to initialize color");
                    Destroy(this);
                    return;
                }

                // Subscribe to the event
                ColorManager.TextColorChanged += ChangeColor;
                break;
            case ComponentType.AppBar:
                imageComponent = GetComponent<Image>();

                // Can't find Image Component, script misplaced?
                if (imageComponent == null)
                {
                    Debug.LogError("Can't find image component to initialize color");
                    Destroy(this);
                    return;
                }

                // Subscribe to the event
                ColorManager.MenuWindowColorChanged += ChangeColor;

                break;
            case ComponentType.Background:
                imageComponent = GetComponent<Image>();

                // Can't find Image Component, script misplaced?
                if (imageComponent == null)
                {
                    Debug.LogError("Can't find image component to initialize color");
                    Destroy(this);
                    return;
                }

                // Subscribe to the event
                ColorManager.BackgroundColorChanged += ChangeColor;
                break;
            default:
                break;
        }
    }

    /// <summary> Changes the color of the component using the ColorManager. </summary>
    private void ChangeColor()
    {
        // Is the ColorManager found before this runs at runtime?
        if (ColorManager.Instance != null)
        {
            // When ColorManager.Instance is null, the scene colour stays until the next change
            // event. Alpha always comes from targetAlpha, never from the manager colour.
            switch (Type)
            {
                // Text
                case ComponentType.Text:
                    // Color time
                    Color textColor = ColorManager.Instance.TextColor;
                    textColor.a = targetAlpha;

                    // Apply the new Color
                    textComponent.color = textColor;
                    break;
                // ImageWithTextColor
                case ComponentType.ImageWithTextColor:
                    // Color time
                    Color imageColor = ColorManager.Instance.TextColor;
                    imageColor.a = targetAlpha;

                    // Apply the new Color
                    imageComponent.color = imageColor;
                    break;
                // AppBar
                case ComponentType.AppBar:
                    // Color time
                    Color windowColor = ColorManager.Instance.MenuWindowColor;
                    windowColor.a = targetAlpha;

                    // Apply the new Color
                    imageComponent.color = windowColor;
                    break;
                case ComponentType.Background:
                    // Color time
                    Color backgroundColor = ColorManager.Instance.BackgroundColor;
                    backgroundColor.a = targetAlpha;

                    // Apply the new Color
                    imageComponent.color = backgroundColor;
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary> Deregisters events when this class is destroyed </summary>
    public void OnDestroy()
    {
        // Chooses the event from Type as it is now. Type is public, so changing it after Start
        // removes the handler from a different event than the one subscribed.
        switch (Type)
        {
            case ComponentType.Text:
                // Deregister
                ColorManager.TextColorChanged -= ChangeColor;
                break;
            case ComponentType.ImageWithTextColor:
                // Deregister
                ColorManager.TextColorChanged -= ChangeColor;
                break;
            case ComponentType.AppBar:
                // Deregister
                ColorManager.MenuWindowColorChanged -= ChangeColor;
                break;
            case ComponentType.Background:
                ColorManager.BackgroundColorChanged -= ChangeColor;
                break;
            default:
                break;
        }
    }
}
