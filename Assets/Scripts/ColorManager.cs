using UnityEngine;
using System.Globalization;

/// <summary>
/// Holds the live UI colors plus separate default and override sets. Listeners repaint through the
/// static events when a live color changes.
/// </summary>
public class ColorManager : Manager<ColorManager>
{
    public delegate void OnColorChange(); 

    /// <summary>
    /// The events are static, so a subscriber stays referenced until it unsubscribes, even after
    /// this manager is destroyed.
    /// </summary>
    public static event OnColorChange MenuWindowColorChanged;
    public static event OnColorChange TextColorChanged;
    public static event OnColorChange BackgroundColorChanged;

    [Header("Override Colors")]
    public bool OverrideColorEditor = false;

    [Header("Client Colors")]
    [SerializeField]
    private Color menuWindowColor = new Color(0, 0, 0, 255);
    [SerializeField]
    private Color textColor = new Color(0, 0, 0, 255);
    [SerializeField]
    private Color backgroundColor = new Color(0, 0, 0, 255);

    [Header("Default Colors")]
    [SerializeField]
    private Color defaultMenuWindowColor = new Color(0, 0, 0, 255);
    [SerializeField]
    private Color defaultTextColor = new Color(0, 0, 0, 255);
    [SerializeField]
    private Color defaultBackgroundColor = new Color(0, 0, 0, 255);

    [SerializeField]
    private Color overrideMenuWindowColor = new Color(0, 0, 0, 255);
    [SerializeField]
    private Color overrideTextColor = new Color(0, 0, 0, 255);
    [SerializeField]
    private Color overrideBackgroundColor = new Color(0, 0, 0, 255);

    /// <summary>
    /// Gets and sets the MenuWindowColor
    /// </summary>
    public Color MenuWindowColor
    {
        get
        {
            return menuWindowColor;
        }
        set
        {
            // The field is always updated; only the notification is held back while
            // OverrideColorEditor is on.
            menuWindowColor = value;

            // Callback if not null
            if (MenuWindowColorChanged != null && !OverrideColorEditor)
            {
                MenuWindowColorChanged();
            }
        }
    }

    /// <summary>
    /// Gets and sets the DefaultMenuWindowColor
    /// </summary>
    public Color DefaultMenuWindowColor
    {
        get
        {
            return defaultMenuWindowColor;
        }
        set
        {
            defaultMenuWindowColor = value;
        }
    }

    /// <summary>
    /// Gets and sets the TextColor
    /// </summary>
    public Color TextColor
    {
        get
        {
            return textColor;
        }
        set
        {
            textColor = value;

            // Callback if not null
            if (TextColorChanged != null && !OverrideColorEditor)
            {
                TextColorChanged();
            }
        }
    }

    /// <summary>
    /// Gets and sets the DefaultTextColor
    /// </summary>
    public Color DefaultTextColor
    {
        get
        {
            return defaultTextColor;
        }
        set
        {
            defaultTextColor = value;
        }
    }

    /// <summary>
    /// Gets and sets the BackgroundColor
    /// </summary>
    public Color BackgroundColor
    {
        get
        {
            return backgroundColor;
        }
        set
        {
            backgroundColor = value;

            // Callback if not null
            if (BackgroundColorChanged != null && !OverrideColorEditor)
            {
                BackgroundColorChanged();
            }
        }
    }

    /// <summary>
    /// Gets and sets the DefaultBackgroundColor
    /// </summary>
    public Color DefaultBackgroundColor
    {
        get
        {
            return defaultBackgroundColor;
        }
        set
        {
            defaultBackgroundColor = value;
        }
    }

    /// <summary>
    /// Outside the editor the override flag is forced off, so in builds every setter raises its
    /// event.
    /// </summary>
    public override void InitializeOnAwake()
    {
        // Make sure the editor is not on during runtime
        // Clients should not be getting these colors, but just in case
        if (OverrideColorEditor && !Application.isEditor)
        {
            // Disallow until player/editor is turned off
            OverrideColorEditor = false;
        }
    }

    /// <summary>
    /// Sets the color data overrides the appdetailsmanager script field values
    /// </summary>
    /// <param name="data">The appdetailsmanager script data field</param>
    public void SetColorDataOrDefaultEditor(AppDetails.Data data)
    {
        // A null or empty hex selects the default, otherwise the parsed color from data is used.
        // Each assignment goes through the setter and may raise its event.
        MenuWindowColor = string.IsNullOrEmpty(data.Colors.MenuColorHex) ?
            DefaultMenuWindowColor :
            data.Colors.MenuColor;

        TextColor = string.IsNullOrEmpty(data.Colors.FontColorHex) ?
            DefaultTextColor :
            data.Colors.FontColor;

        BackgroundColor = string.IsNullOrEmpty(data.Colors.BackgroundColorHex) ?
            DefaultBackgroundColor :
            data.Colors.BackgroundColor;
    }

    /// <summary>
    /// Sets the colors to the override editor fields
    /// </summary>
    [ContextMenu("Override Colors")]
    private void OverrideColors()
    {
        Debug.Log("Overriding Colors!");
        // The setter skips its event while OverrideColorEditor is on, so it is raised here
        // instead. With the flag off the setter has already raised it and the check below does not
        // repeat it, so each event fires once either way.
        MenuWindowColor = overrideMenuWindowColor;

        if (MenuWindowColorChanged != null && OverrideColorEditor)
        {
            MenuWindowColorChanged();
        }

        TextColor = overrideTextColor;

        if (TextColorChanged != null && OverrideColorEditor)
        {
            TextColorChanged();
        }

        BackgroundColor = overrideBackgroundColor;

        if (BackgroundColorChanged != null && OverrideColorEditor)
        {
            BackgroundColorChanged();
        }
    }

    /// <summary>
    /// Sets the colors to the default editor fields
    /// </summary>
    [ContextMenu("Default Colors")]
    private void DefaultColors()
    {
        // Same pairing as OverrideColors: each event fires exactly once whatever the state of
        // OverrideColorEditor.
        MenuWindowColor = DefaultMenuWindowColor;

        if (MenuWindowColorChanged != null && OverrideColorEditor)
        {
            MenuWindowColorChanged();
        }

        TextColor = DefaultTextColor;

        if (TextColorChanged != null && OverrideColorEditor)
        {
            TextColorChanged();
        }

        BackgroundColor = DefaultBackgroundColor;

        if (BackgroundColorChanged != null && OverrideColorEditor)
        {
            BackgroundColorChanged();
        }
    }

    /// <summary>
    /// Sets all the colors to the predfined default zenvoDex Colors
    /// </summary>
    public void DefaultZenvoDexColors()
    {
        // Only the default fields change here. Live colors and listeners are untouched until
        // DefaultColors or SetColorDataOrDefaultEditor applies them.
        DefaultMenuWindowColor = HexToColor("0090B9FF");
        DefaultBackgroundColor = HexToColor("2E2E2EFF");
        DefaultTextColor = HexToColor("FFFFFFFF");
    }

    /// <summary>
    /// Converts a hex to Color
    /// </summary>
    /// <param name="hex"></param>
    /// <returns>A Unity Color struct</returns>
    private Color HexToColor(string hex)
    {
        // If the string was not null
        if (!string.IsNullOrEmpty(hex))
        {
            // remove the # sign
            if (hex.StartsWith("#"))
            {
                // Replace removes every '#' in the string, not just the leading one.
                hex = hex.Replace("#", string.Empty);
            }
        }

        // Do we still have a valid hex?
        if (!string.IsNullOrEmpty(hex) && hex.Length >= 6)
        {
            // Parse each value of RGB hex (!are in base 16!)
            int v1, v2, v3;
            try
            {
                // Only the first six digits are read, so any alpha pair such as a trailing FF is
                // ignored and alpha is always 1. For example "2E" parses to 46, which becomes
                // 46/255 ≈ 0.18.
                v1 = int.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
                v2 = int.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
                v3 = int.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
            }
            catch (System.FormatException exc)
            {
                Debug.LogError(exc.Message);
                // Malformed digits give white instead of throwing.
                return Color.white;
            }

            // Unity uses colors in 0-1 range
            return new Color((float)v1 / 255, (float)v2 / 255, (float)v3 / 255);
        }
        // Null, empty or fewer than six characters also give white.
        return Color.white;
    }
}
