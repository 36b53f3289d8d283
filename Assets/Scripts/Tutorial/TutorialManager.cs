/*
 * Runs a swipeable slide tutorial. Starting it shows the tutorial root, hooks the swipe events and
 * shows the first slide. Left and right swipes step through the slides, and each step re-syncs
 * every slide's image and indicator toggles. Closing hides the root, unhooks the swipes and stores
 * a PlayerPrefs flag marking the tutorial done, which a context-menu action can clear.
 */
using System.Collections.Generic;
using Swiping;
using UnityEngine;
using UnityEngine.UI;

public class TutorialManager : Manager<TutorialManager>
{
    #region Slide Class
    [System.Serializable]
    public class Slide
    {
        public RectTransform SlideImage;
        public GameObject Active_Toggle;
        public GameObject InActive_Toggle;
    }
    #endregion

    #region SerializeField Variables
    [ SerializeField ]
    private GameObject tutorialParent;
    
    [ SerializeField ]
    private int currentSlide;

    [ SerializeField ]
    private List<Slide> Slides;
    #endregion
    
    #region /// Tutorial Methods ///
    public void StartTutorial()
    {
        tutorialParent.SetActive( true );
        // Removing before adding keeps a handler from being attached twice when StartTutorial is
        // called again while the tutorial is open.
        SwipeDetection.SwipeLeft -= NextSlide;
        SwipeDetection.SwipeRight -= PreviousSlide;
        SwipeDetection.SwipeLeft += NextSlide;
        SwipeDetection.SwipeRight += PreviousSlide;
        SetSlide( 0 );
    }
    
    [ContextMenu( "Next" )]
    private void NextSlide()
    {
        if( Debug.isDebugBuild ) Debug.Log( "Next Slide" );

        SetSlide( currentSlide + 1 );
    }
    
    [ContextMenu( "Previous" )]
    private void PreviousSlide()
    {
        if( Debug.isDebugBuild ) Debug.Log( "Previous Slide" );
        
        SetSlide( currentSlide - 1 );
    }
    
    public void SetSlide( int number )
    {
        // Out-of-range requests are ignored and currentSlide is kept. With five slides, a left
        // swipe on index 4 asks for 5 and nothing changes.
        if( number < 0 || number >= Slides.Count )
        {
            Debug.Log( "Out of bounds: " + number );
            return;
        }
        
        for( int i = 0; i < Slides.Count; i++ )
        {
            Slide slide = Slides[ i ];
            
            // Exactly one slide gets its active indicator and image shown; every other slide shows
            // its inactive indicator.
            slide.Active_Toggle.SetActive( i == number );
            slide.InActive_Toggle.SetActive( !( i == number ) );
            
            slide.SlideImage.gameObject.SetActive( i == number );
        }

        currentSlide = number;
    }

    public void CloseTutorial()
    {
        PlayerPrefs.SetString( "DoneTutorial", "true" );
        tutorialParent.SetActive( false );
        SwipeDetection.SwipeLeft -= NextSlide;
        SwipeDetection.SwipeRight -= PreviousSlide;
    }
    
    [ ContextMenu( "ResetTutorial" ) ]
    public void ClearPlayerPref()
    {
        if( PlayerPrefs.HasKey( "DoneTutorial" ) )
            PlayerPrefs.DeleteKey( "DoneTutorial" );
    }

    public bool IsTutorialActive => tutorialParent.activeSelf;
    
    public override void InitializeOnAwake()
    {
    }
    #endregion
}
