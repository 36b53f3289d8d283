/*
 * Toggles two loading overlays assigned in the inspector, a loading canvas and a black-circle
 * screen, either separately or together; SetAppInitLoadingScreen sets both to the same state.
 */
using UnityEngine;

public class LoadingScreen : Manager<LoadingScreen>
{
    #region Fields

    [SerializeField]
    private GameObject loadingCanvas;

    [SerializeField]
    private GameObject blackCircleLoadingScreen;

    #endregion

    #region Properties

    public GameObject LoadingCanvas
    {
        get
        {
            return loadingCanvas;
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Nothing to prepare on Awake; both objects come from serialized fields.
    /// </summary>
    public override void InitializeOnAwake()
    {
        
    }

    public void SetActiveBlackCircleLoadingScreen(bool value)
    {
        blackCircleLoadingScreen.SetActive(value);
    }

    public void SetActiveLoadingCanvas(bool value)
    {
        loadingCanvas.SetActive(value);
    }

    public void SetAppInitLoadingScreen(bool value)
    {
        SetActiveLoadingCanvas(value);
        SetActiveBlackCircleLoadingScreen(value);
    }

    #endregion

}
