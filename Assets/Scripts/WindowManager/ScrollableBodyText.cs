/*
 * Switches a window body between a plain vertical layout and a masked scroll view, based on sizes
 * the window measures each frame. Going scrollable caps the body at the canvas height left after
 * the header, the button area, the padding and a fixed 16-unit margin.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent( typeof( VerticalLayoutGroup ) )]
[RequireComponent( typeof( ScrollRect ) )]
[RequireComponent( typeof( LayoutElement ) )]
[RequireComponent( typeof( Mask ) )]
[RequireComponent( typeof( Image ) )]
public class ScrollableBodyText : MonoBehaviour
{
    public enum ScrollableState { Scrollable, NotScrollable, Initialize }

    /// <summary>
    /// Starts as Initialize so that the ChangeState call in Awake is not skipped by the equal-state
    /// check.
    /// </summary>
    private ScrollableState _state = ScrollableState.Initialize;
    
    private VerticalLayoutGroup verticalGroup;
    private ScrollRect scrollRect;
    private LayoutElement layoutElement;
    private Mask mask;
    private Image image;
    private RectTransform bodyText;
    
    [SerializeField]
    private float totalWindowYPadding;

    public void Awake()
    {
        verticalGroup = GetComponent<VerticalLayoutGroup>();
        scrollRect = GetComponent<ScrollRect>();
        layoutElement = GetComponent<LayoutElement>();
        mask = GetComponent<Mask>();
        image = GetComponent<Image>();
        
        ChangeState( ScrollableState.NotScrollable );
    }

    private void ChangeState( ScrollableState newState )
    {
        if ( _state == newState )
        {
            return;
        }        

        // Only the vertical group is on when not scrollable; the scroll rect, layout element, mask
        // and image are on only when scrollable.
        verticalGroup.enabled = newState == ScrollableState.NotScrollable;
        scrollRect.enabled = newState == ScrollableState.Scrollable;
        layoutElement.enabled = newState == ScrollableState.Scrollable;
        mask.enabled = newState == ScrollableState.Scrollable;
        image.enabled = newState == ScrollableState.Scrollable;
        
        _state = newState;
    }

    public void UpdateScrollableText( float windowHeight, float headerHeight, float bodyTextHeight, float buttonAreaHeight )
    {
        float windowCanvasHeight = WindowManager.Instance.WindowCanvasHeight;
        float height = 16;

        // Example: canvas 1080, padding 40, header 60 and buttons 80 give 1080 − (16 + 40 + 60 +
        // 80) = 884 for the body.
        float maximumWindowHeight = windowCanvasHeight - ( height + totalWindowYPadding + headerHeight + buttonAreaHeight );

        switch (_state)
        {
            case ScrollableState.Scrollable:
                // The way back tests the body text against the cap, while the way in tests the
                // whole window against the canvas minus the margin (1064 with the numbers above).
                if ( bodyTextHeight <= maximumWindowHeight )
                {
                    ChangeState( ScrollableState.NotScrollable );
                }
                break;
            case ScrollableState.NotScrollable:
                if ( windowHeight > ( windowCanvasHeight - height ) )
                {
                    layoutElement.preferredHeight = maximumWindowHeight;
                    ChangeState( ScrollableState.Scrollable );
                }
                break;
        }
    }
}
