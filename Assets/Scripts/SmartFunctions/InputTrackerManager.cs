/*
 * Scene component that can start the static InputTracker on Awake with the chosen camera. It
 * copies the tracker's state, positions and scroll delta into public fields every frame so they
 * show in the Inspector.
 */
using UnityEngine;
using Lanneza;

public class InputTrackerManager : MonoBehaviour {

    public Camera CameraForTracker;

    public bool StartInputTrackerFromThisScript = true;
    public bool UpdateTrackerFields = true;

    public Lanneza.InputTracker.State state;
    public Vector3 pos;
    public Vector3 posGUI;
    public Vector3 posDelta;
    public float scrollDelta;

	// Use this for initialization
	void Awake () {
        // Turn this off when another component starts the tracker; each StartTracker call runs
        // another polling coroutine.
        if (StartInputTrackerFromThisScript) {
            InputTracker.EnableTracker();
            InputTracker.SetCamera(CameraForTracker);
            InputTracker.StartTracker(this);
        }
    }
	
	// Update is called once per frame
	void Update () {
        if (!UpdateTrackerFields) {
            return;
        }

        state       = InputTracker.state;
        pos         = InputTracker.pos;
        posGUI      = InputTracker.posGUI;
        posDelta    = InputTracker.posDelta;
        scrollDelta = InputTracker.scrollDelta;
	}
}
