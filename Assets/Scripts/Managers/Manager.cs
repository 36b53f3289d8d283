using UnityEngine;

/// <summary>
/// Base class of the scene's managers. There is one of each in the scene, reachable through Manager&lt;T&gt;.Instance
/// from the moment its Awake ran until its object is destroyed.
/// </summary>
/// <typeparam name="T">The manager itself</typeparam>
public abstract class Manager<T> : MonoBehaviour where T : Manager<T>
{
    #region Variables

    private static T instance;

    #endregion

    #region Get Methods

    /// <summary>
    /// The manager of the scene, null before its Awake and after its object is destroyed.
    /// </summary>
    public static T Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// The manager outside play mode (editor tools), where no Awake has set the Instance: looked up in the scene.
    /// </summary>
    public static T EditorInstance
    {
        get
        {
            if (instance != null)
                return instance;

            // Searches the scene on every call while no instance is set; the result is not stored.
            return FindObjectOfType<T>();
        }
    }

    #endregion

    #region MonoBehaviour Messages

    protected void Awake()
    {
        // Every Awake overwrites the field, so with two managers of one type the last to wake is
        // Instance.
        instance = (T)this;

        InitializeOnAwake();
    }

    public virtual void OnDestroy()
    {
        // Only the current instance clears the field, so destroying a replaced duplicate keeps the
        // live one reachable.
        if (instance == this)
            instance = null;
    }

    #endregion

    /// <summary>
    /// Called from Awake, once the Instance is set. Other managers are read in Start, not here.
    /// </summary>
    public abstract void InitializeOnAwake();
}
