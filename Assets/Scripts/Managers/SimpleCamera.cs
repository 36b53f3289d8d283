/*
 * Drives a camera rig in one of three modes: orbit around a look-at target, a top view that only
 * pans, and a walk mode at a fixed height. SimpleCamera owns the shared settings and one instance
 * of each mode class, and LateUpdate hands each frame to the active mode's SetPosition. Switching
 * modes, moving the rig or finishing an animation calls the active mode's Init so it re-reads the
 * transform. The AnimateTo and ZoomTo coroutines set flags that pause LateUpdate until they
 * finish.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Lanneza;

/// <summary>
/// Scene component holding the mode, the settings and the cameras; every mode object reads this
/// controller's transform, Lookat and limits.
/// </summary>
public class SimpleCamera : MonoBehaviour
{
    public enum Func { Orbit, Top, Walk }

    /// <summary>
    /// Set in Awake, so the most recently awakened instance wins.
    /// </summary>
    public static SimpleCamera Instance;

    public Func StartAtFunction;
    private Func _func;
    public Func func { get { return _func; } private set { _func = value; } }

    /// <summary>
    /// All cameras under this object; every field-of-view change is applied to each of them so they
    /// stay matched.
    /// </summary>
    List<Camera> cameraComponent;
    public bool canPan = true;
    public Transform RotationAdditive;
    public Transform Lookat;
    public bool disabled;

    public Vector2 zoomLimit = new Vector2(60f, 90f);
    public Vector2 orbitAngleLimit = new Vector2(5, 40f);
    public float zoomSpeed = 0.25f;
    public float walkSpeedKmH = 6;
    public Vector2 TabletLookSpeed;
    public Vector2 LookYMinMax = new Vector2(-45f, 10f);

    /// <summary>
    /// Lerp factor per second used both for orbit rotation smoothing and for scroll zoom.
    /// </summary>
    public readonly float damping = 5f;
    public float OrbitFixedDistance = 22.92118f;

    OrbitCam orbitCam;
    TopCam topCam;
    WalkCam walkCam;

    /// <summary>
    /// Field of view that scroll input steers toward; SetZoom(float) and Zoomer overwrite it so the
    /// damped zoom does not pull back to an old value.
    /// </summary>
    float targetZoom;

    /// <summary>
    /// While either flag is set, LateUpdate does nothing so the coroutines alone drive the
    /// transform and field of view.
    /// </summary>
    bool animating;
    bool zooming;

    /// <summary>
    /// Order matters: the camera list must be filled and the three modes built before SetFunc runs
    /// Init, and index 0 requires at least one child Camera. On this first SetFunc the backing
    /// field still holds its default, Orbit, so the orbit ResetTarget runs; it changes nothing
    /// because no base position has been recorded yet.
    /// </summary>
    void Awake()
    {
        if (cameraComponent == null)
        {
            cameraComponent = GetComponentsInChildren<Camera>().ToList();
        }
        Instance = this;
        orbitCam = new OrbitCam(this);
        topCam = new TopCam(this);
        walkCam = new WalkCam(this);
        SetFunc(StartAtFunction);
        targetZoom = cameraComponent[0].fieldOfView;
    }

    void OnDisable()
    {
    }

    void OnEnable()
    {
    }


    /// <summary>
    /// Runs after other updates so the camera follows objects moved this frame; walk mode gets no
    /// scroll zoom.
    /// </summary>
    void LateUpdate()
    {
        if (disabled || animating || zooming) return;
        if (func == Func.Orbit) orbitCam.SetPosition();
        else if (func == Func.Walk) walkCam.SetPosition();
        else if (func == SimpleCamera.Func.Top) topCam.SetPosition();

        if (func != Func.Walk) SetZoom();

        // Editor-only aid: draws the outline of the first camera's view at the distance of the
        // look-at target.
        if (Lookat != null)
        {
            float dist = Vector3.Distance(transform.position, Lookat.position);
            Ray ul = cameraComponent[0].ScreenPointToRay(new Vector3(cameraComponent[0].pixelRect.xMin, cameraComponent[0].pixelRect.yMin));
            Ray ur = cameraComponent[0].ScreenPointToRay(new Vector3(cameraComponent[0].pixelRect.xMax, cameraComponent[0].pixelRect.yMin));
            Ray lr = cameraComponent[0].ScreenPointToRay(new Vector3(cameraComponent[0].pixelRect.xMax, cameraComponent[0].pixelRect.yMax));
            Ray ll = cameraComponent[0].ScreenPointToRay(new Vector3(cameraComponent[0].pixelRect.xMin, cameraComponent[0].pixelRect.yMax));
            Debug.DrawLine(ul.GetPoint(dist), ur.GetPoint(dist), Color.red);
            Debug.DrawLine(ur.GetPoint(dist), lr.GetPoint(dist), Color.blue);
            Debug.DrawLine(lr.GetPoint(dist), ll.GetPoint(dist), Color.blue);
            Debug.DrawLine(ll.GetPoint(dist), ul.GetPoint(dist), Color.blue);
        }
    }

    /// <summary>
    /// Scroll moves the target in proportion to the current FOV, e.g. scroll 1, deltaTime 0.02,
    /// speed 0.25, FOV 60 adds 0.3; the result is clamped to zoomLimit (60 to 90 by default) and
    /// the cameras then ease toward it at deltaTime times damping per frame.
    /// </summary>
    void SetZoom()
    {
        targetZoom += (InputTracker.scrollDelta * Time.deltaTime * zoomSpeed * cameraComponent[0].fieldOfView);
        targetZoom = Mathf.Clamp(targetZoom, zoomLimit.x, zoomLimit.y);
        float zoom = Mathf.Lerp(GetComponent<Camera>().fieldOfView, targetZoom, Time.deltaTime * damping);
        cameraComponent.ForEach((Camera c) =>
        {
            c.fieldOfView = zoom;
        });
    }

    /// <summary>
    /// The outgoing mode restores the look-at target to where its Init found it, because this.func
    /// is read before being overwritten; pass init false to defer the new mode's Init.
    /// </summary>
    public void SetFunc(Func func, bool init = true)
    {
        switch (this.func)
        {
            case Func.Orbit: if (orbitCam != null) orbitCam.ResetTarget(); break;
            case Func.Top: if (topCam != null) topCam.ResetTarget(); break;
        }

        this.func = func;

        if (init) InitCam();
    }

    public void SetLookat(Transform newLookat, bool setPosition = true)
    {
        Lookat = newLookat;

        if (setPosition) InitCam();
    }

    /// <summary>
    /// Makes the active mode capture the current transform and look-at target; the null checks
    /// cover calls made before Awake built the modes.
    /// </summary>
    private void InitCam()
    {
        switch (func)
        {
            case Func.Orbit: if (orbitCam != null) orbitCam.Init(); break;
            case Func.Top: if (topCam != null) topCam.Init(); break;
            case Func.Walk: if (walkCam != null) walkCam.Init(); break;
        }
    }

    public OrbitCam OrbitCam
    {
        get { return orbitCam; }
    }

    /// <summary>
    /// Places the rig instantly, then re-initialises the mode so it does not snap back to its old
    /// stored angles.
    /// </summary>
    public void SetPosition(Transform pos)
    {
        transform.position = pos.position;
        transform.rotation = pos.rotation;
        InitCam();
    }

    public void SetPosition(Vector3 pos, Vector3 rot)
    {
        transform.position = pos;
        transform.eulerAngles = rot;
        InitCam();
    }

    /// <summary>
    /// Sets the FOV immediately with no easing.
    /// </summary>
    public void SetZoom(float to)
    {
        cameraComponent.ForEach((Camera c) =>
        {
            c.fieldOfView = to;
        });
        targetZoom = to;
    }

    public void AnimateTo(Transform pos, float time)
    {
        StartCoroutine(Animator(pos.position, pos.eulerAngles, time));
    }

    public void AnimateTo(Vector3 pos, Vector3 rot, float time)
    {
        StartCoroutine(Animator(pos, rot, time));
    }

    public void ZoomTo(float to, float time)
    {
        StartCoroutine(Zoomer(to, time));
    }

    /// <summary>
    /// Interpolates linearly from the current pose to the goal, then snaps to the exact goal,
    /// clears the flags and re-initialises the mode. A time of 0 gives percentage 1 on the single
    /// pass of the loop.
    /// </summary>
    IEnumerator Animator(Vector3 pos, Vector3 rot, float time)
    {
        animating = true;
        disabled = true;
        float currentTime = 0;

        // Outside walk mode the goal position is replaced so the camera keeps its distance from
        // the target but faces it along the requested rotation.
        if (func != Func.Walk && Lookat != null)
        {
            pos = OrbitPositionInit(pos, rot);
        }
        Vector3 startPos = transform.position;
        Quaternion startRot = transform.rotation;
        Debug.Log(string.Format("Animate from {0} to {1} in {2}s", transform.position, pos, time));
        while (currentTime <= time)
        {
            float percentage = time > 0 ? currentTime / time : 1;
            Vector3 newPos = Vector3.Lerp(startPos, pos, percentage);
            Quaternion newRot = Quaternion.Lerp(startRot, Quaternion.Euler(rot), percentage);
            transform.position = newPos;
            transform.rotation = newRot;
            currentTime += Time.deltaTime;
            yield return null;
        }
        Debug.Log("Done, set from " + transform.position + " to " + pos);
        transform.position = pos;
        transform.rotation = Quaternion.Euler(rot);
        disabled = false;
        animating = false;
        InitCam();
    }

    /// <summary>
    /// Keeps the distance from pos to Lookat and moves the point onto the line behind Lookat along
    /// rot's forward; e.g. pos 10 units away with rotation zero gives Lookat minus (0,0,10).
    /// </summary>
    Vector3 OrbitPositionInit(Vector3 pos, Vector3 rot)
    {
        Vector3 camToLookat = (pos - Lookat.position);
        return Lookat.position - (Quaternion.Euler(rot) * Vector3.forward * camToLookat.magnitude);
    }

    /// <summary>
    /// Interpolates the FOV of every camera over time; unlike Animator it leaves disabled
    /// untouched.
    /// </summary>
    IEnumerator Zoomer(float to, float time)
    {
        zooming = true;
        float currentTime = 0;
        float startFov = cameraComponent[0].fieldOfView;
        while (currentTime <= time)
        {
            float percentage = time > 0 ? currentTime / time : 1;
            float newZoom = Mathf.Lerp(startFov, to, percentage);
            cameraComponent.ForEach((Camera c) =>
            {
                c.fieldOfView = newZoom;
            });
            currentTime += Time.deltaTime;
            yield return null;
        }
        cameraComponent.ForEach((Camera c) =>
        {
            c.fieldOfView = to;
        });
        targetZoom = to;
        zooming = false;
        InitCam();
    }

    public float GetOrbitDistance()
    {
        return orbitCam.distance;
    }
}

/// <summary>
/// Orbit mode: yaw and pitch from pointer drags, panning of the target on a horizontal plane, and
/// an optional additive rotation taken from RotationAdditive.
/// </summary>
public class OrbitCam
{
    private SimpleCamera controller;

    /// <summary>
    /// xRot holds yaw (Euler y) and yRot holds pitch (Euler x), as Init shows.
    /// </summary>
    private float xRot;
    private float yRot;

    public Vector2 orbitAngleLimit { get { return controller.orbitAngleLimit; } }
    public Vector2 orbitSpeed = new Vector2(0.2f, 0.1f);

    private Quaternion desiredRotation;
    private Vector3 desiredTargetPosition;
    public float distance;
    /// <summary>
    /// Where the look-at target was at Init, so ResetTarget can move it back after panning.
    /// </summary>
    private Vector3? targetBasePosition;
    private bool panning;
    private Vector3? startPosition;

    Vector3 rotationWithGyro;
    /// <summary>
    /// Additive yaw held fixed while the additive pitch sits at a limit.
    /// </summary>
    float? clippedGyroY;

    public OrbitCam(SimpleCamera controller)
    {
        this.controller = controller;
    }

    /// <summary>
    /// Derives angles, pivot and distance from the current transform, so later frames keep the
    /// camera exactly where it was.
    /// </summary>
    public void Init()
    {
        xRot = controller.transform.rotation.eulerAngles.y;
        yRot = controller.transform.rotation.eulerAngles.x;
        desiredRotation = controller.transform.rotation;
        desiredTargetPosition = controller.Lookat != null ? controller.Lookat.position : controller.transform.position;
        distance = Vector3.Distance(controller.transform.position, desiredTargetPosition);
        if (controller.Lookat != null) targetBasePosition = controller.Lookat.position;
    }

    /// <summary>
    /// Returns (yaw, pitch), with pitch above 270 shifted into negative values, e.g. 350 becomes
    /// -10.
    /// </summary>
    public Vector2 GetCurrentRotationVector
    {
        get
        {
            float x = controller.transform.rotation.eulerAngles.x;
            if (x > 270) x -= 360f;
            float y = controller.transform.rotation.eulerAngles.y;
            if (y < -360) y += 360;
            else if (y > 360) y -= 360;
            return new Vector2(y, x);
        }
    }

    public Vector2 GetAdditiveRotationVector
    {
        get
        {
            float x = controller.RotationAdditive.rotation.eulerAngles.x;
            if (x > 270) x -= 360;
            float y = controller.RotationAdditive.rotation.eulerAngles.y;
            if (y < -360) y += 360;
            else if (y > 360) y -= 360;
            return new Vector2(y, x);
        }
    }

    /// <summary>
    /// Takes (yaw, pitch). With an additive transform, the stored base angles are the request minus
    /// the additive angles, so the sum built in SetPosition comes back to the requested rotation.
    /// </summary>
    public void OverrideRotation(Vector2 newRotation)
    {
        if (controller.RotationAdditive == null)
        {
            xRot = newRotation.x;
            yRot = newRotation.y;
            controller.transform.rotation = Quaternion.Euler(yRot, xRot, 0);
        }
        else
        {
            Vector2 adds = GetAdditiveRotationVector;
            xRot = newRotation.x - adds.x;
            yRot = newRotation.y - adds.y;
            controller.transform.rotation = Quaternion.Euler(newRotation.y, newRotation.x, 0);
        }
    }

    public void ResetTarget()
    {
        if (controller.Lookat != null)
        {
            if (targetBasePosition != null) controller.Lookat.position = (Vector3)targetBasePosition;
        }
    }

    /// <summary>
    /// Input only counts while the pointer is inside this camera's pixel rectangle.
    /// </summary>
    public void SetPosition()
    {
        bool inside = controller.GetComponent<Camera>().pixelRect.Contains((Vector2)InputTracker.pos);
        if (InputTracker.state == InputTracker.State.Hold && inside)
        {
            // A 10 pixel drag turns yaw by 2 degrees and pitch by 1 degree at the default
            // orbitSpeed.
            xRot += InputTracker.posDelta.x * orbitSpeed.x;
            yRot -= InputTracker.posDelta.y * orbitSpeed.y;
            if (xRot < -360) xRot += 360;
            else if (xRot > 360) xRot -= 360;
            yRot = yRot.ClampRotation(orbitAngleLimit.x, orbitAngleLimit.y);
        }
        else if (InputTracker.state == InputTracker.State.Right && controller.canPan && inside && controller.Lookat != null)
        {
            // The plane through the target is hit on the first frame to fix a grab point; each
            // later frame adds the offset from the grab point to the current hit to the pivot.
            Plane hPlane = new Plane(Vector3.up, controller.Lookat.position);
            Ray ray = controller.GetComponent<Camera>().ScreenPointToRay(InputTracker.pos);
            float distance;
            if (hPlane.Raycast(ray, out distance))
            {
                if (startPosition == null) startPosition = ray.GetPoint(distance);
                else
                {
                    Vector3 moveDir = ((Vector3)startPosition) - ray.GetPoint(distance);

                    desiredTargetPosition += moveDir;
                }
            }
            panning = true;
        }

        // Releasing the right button clears the grab point so the next drag starts fresh.
        if (!(InputTracker.state == InputTracker.State.Right) && panning)
        {
            panning = false;
            startPosition = null;
        }

        if (controller.Lookat != null)
            controller.Lookat.position = desiredTargetPosition;
        desiredRotation = Quaternion.Euler(yRot, xRot, 0);
        // Pitches above 180 are made negative before the limits apply, e.g. 350 becomes -10.
        if (controller.RotationAdditive != null)
        {
            Vector3 addRot = controller.RotationAdditive.eulerAngles;
            if ((addRot.x > 180f && addRot.x <= 360))
            {
                addRot.x = (-1f * ((360) - addRot.x));
            }
            addRot.x = addRot.x.ClampRotation(orbitAngleLimit.x, orbitAngleLimit.y);
            // While the additive pitch is held at a limit, its yaw is frozen at the value from the
            // first such frame; it is released once the pitch moves away from the limit.
            if (addRot.x == orbitAngleLimit.x || addRot.x == orbitAngleLimit.y)
            {
                if (clippedGyroY == null) clippedGyroY = addRot.y;
                else addRot.y = (float)clippedGyroY;
            }
            else clippedGyroY = null;
            Vector3 camRot = new Vector3(yRot, xRot, 0);
            camRot.x = camRot.x.ClampRotation(orbitAngleLimit.x, orbitAngleLimit.y);
            rotationWithGyro = addRot + camRot;
            if ((rotationWithGyro.x > 180f && rotationWithGyro.x <= 360))
            {
                rotationWithGyro.x = (-1f * ((360) - rotationWithGyro.x));
            }
            rotationWithGyro.x = rotationWithGyro.x.ClampRotation(orbitAngleLimit.x, orbitAngleLimit.y);
        }
        Quaternion usedDesired = controller.RotationAdditive != null ? Quaternion.Euler(rotationWithGyro) : desiredRotation;
        // Eases toward the goal rotation, drops roll, and puts the camera at distance behind the
        // pivot along the eased rotation.
        Quaternion myQ = Quaternion.Lerp(controller.transform.rotation, usedDesired, Time.deltaTime * controller.damping);
        controller.transform.rotation = Quaternion.Euler(new Vector3(myQ.eulerAngles.x, myQ.eulerAngles.y, 0));
        Vector3 position = (desiredTargetPosition) - ((myQ) * Vector3.forward * distance);
        controller.transform.position = position;
    }
}

/// <summary>
/// Top mode: keeps the current rotation and distance and only pans the pivot, using the same plane
/// drag as orbit mode.
/// </summary>
public class TopCam
{
    private float distance;

    private SimpleCamera controller;
    private bool panning;
    private Vector3? startPosition;
    private Vector3 targetBasePosition;
    private Vector3 desiredTargetPosition;

    public TopCam(SimpleCamera controller)
    {
        this.controller = controller;
    }

    public void Init()
    {
        // Without a look-at target the distance is 0 and the pivot is the camera's own position,
        // so SetPosition leaves it in place.
        distance = controller.Lookat != null ? Vector3.Distance(controller.transform.position, controller.Lookat.position) : 0;
        desiredTargetPosition = controller.Lookat != null ? controller.Lookat.position : controller.transform.position;
        if (controller.Lookat != null)
            targetBasePosition = controller.Lookat.position;
    }

    public void ResetTarget()
    {
        if (controller.Lookat != null)
        {
            controller.Lookat.position = targetBasePosition;
        }
    }

    public void SetPosition()
    {
        bool inside = controller.GetComponent<Camera>().pixelRect.Contains((Vector2)InputTracker.pos);
        if (InputTracker.state == InputTracker.State.Right && controller.canPan && inside && controller.Lookat != null)
        {
            Plane hPlane = new Plane(Vector3.up, controller.Lookat.position);
            Ray ray = controller.GetComponent<Camera>().ScreenPointToRay(InputTracker.pos);
            float distance;
            if (hPlane.Raycast(ray, out distance))
            {
                if (startPosition == null) startPosition = ray.GetPoint(distance);
                else
                {
                    Vector3 moveDir = ((Vector3)startPosition) - ray.GetPoint(distance);
                    desiredTargetPosition += moveDir;
                }
            }
            panning = true;
        }

        if (!(InputTracker.state == InputTracker.State.Right) && panning)
        {
            panning = false;
            startPosition = null;
        }
        // Camera sits at distance behind the pivot along its unchanged facing direction.
        Vector3 position = (desiredTargetPosition) - ((controller.transform.rotation) * Vector3.forward * distance);
        controller.transform.position = position;
    }
}

/// <summary>
/// Walk mode: moves the camera at a fixed height and turns it from a rotation captured when the
/// press starts.
/// </summary>
public class WalkCam
{
    private SimpleCamera controller;
    float height;
    public WalkCam(SimpleCamera controller)
    {
        this.controller = controller;
    }
    /// <summary>
    /// Records the height to walk at and removes any roll.
    /// </summary>
    public void Init()
    {
        height = controller.transform.position.y;
        Vector3 rot = controller.transform.localEulerAngles;
        rot.z = 0;
        controller.transform.localEulerAngles = rot;
    }

    /// <summary>
    /// Each press captures the pointer position and starting angles once; they are cleared on
    /// release so the next press starts again.
    /// </summary>
    public void SetPosition()
    {
        SetCamPosition();
        if (MouseDown)
        {
            if (StartMousePos == null || StartLocalEuler == null)
            {
                StartMousePos = InputTracker.pos;
                Vector3 euler = controller.transform.localEulerAngles;
                // Makes pitch signed so the clamp works: 350 becomes -10 and stays inside the
                // default LookYMinMax of -45 to 10 instead of clamping to 10.
                euler.x = ConvertAngleTo180Range(euler.x);
                StartLocalEuler = euler;
            }

            SetCamRotation();
        }
        else
        {
            StartLocalEuler = null;
            StartMousePos = null;
        }
    }

    Vector2? StartMousePos;
    Vector3? StartLocalEuler;

    void SetCamRotation()
    {
        Vector3 lookDelta = new Vector3();
        Vector3 finalRotation = (Vector3)StartLocalEuler + lookDelta;
        // Only pitch is clamped.
        finalRotation.x = Mathf.Clamp(finalRotation.x, controller.LookYMinMax.x, controller.LookYMinMax.y);
        controller.transform.localEulerAngles = finalRotation;
    }

    /// <summary>
    /// Movement follows the camera's right and forward axes, scaled by deltaTime and speed, with
    /// height pinned to the value from Init.
    /// </summary>
    void SetCamPosition()
    {
        float vValue = 0;
        float hValue = 0;
        Vector3 direction = controller.transform.right * vValue + controller.transform.forward * hValue;

        direction *= Time.deltaTime * WalkSpeedMS;

        Vector3 newPos = controller.transform.position + direction;
        newPos.y = height;
        if (WithinBounds(newPos)) controller.transform.position = newPos;
    }

    /// <summary>
    /// Rejects a move if any collider lies on the segment from the current position to the new one.
    /// </summary>
    bool WithinBounds(Vector3 worldPosition)
    {
        Ray ray = new Ray(controller.transform.position, worldPosition - controller.transform.position);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, Vector3.Distance(controller.transform.position, worldPosition))) return false;

        return true;
    }

    /// <summary>
    /// True for both the first frame of a press and while it is held.
    /// </summary>
    bool MouseDown
    {
        get { return InputTracker.state == InputTracker.State.Hold || InputTracker.state == InputTracker.State.Start; }
    }
    /// <summary>
    /// Converts km/h to m/s, e.g. 6 / 3.6 is about 1.67.
    /// </summary>
    float WalkSpeedMS
    {
        get { return controller.walkSpeedKmH / 3.6f; }
    }

    /// <summary>
    /// Wraps by whole turns into -180 to 180, e.g. 350 gives -10; 540 stops at 180 because the loop
    /// only runs above 180.
    /// </summary>
    float ConvertAngleTo180Range(float angle)
    {
        while (angle > 180 || angle < -180)
        {
            if (angle > 180) angle -= 360;
            if (angle < -180) angle += 360;
        }
        return angle;
    }
}
