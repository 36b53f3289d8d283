/*
 * Drives the app from text commands and reports what its screen shows. Execute echoes a line and
 * turns Run into an enumerator, and Step advances it once a frame until it ends or throws, so a
 * command that yields spreads over frames. Commands reach objects through Find, which walks the
 * live scene outside the prefab root and matches by exact name, name in any case, name without
 * "(Clone)", then by shown text. Show prints the active UI numbered the same way, so its names can
 * be given back to Find. BlockedBy and IsInteractable decide whether a tap or drag would reach its
 * target past windows, full screen layers and canvas groups.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The player's commands, one a line, run on the frame loop's thread between frames. A command that needs frames
/// (swipe, wait) goes on over the next frames; the next command waits for it.
/// show | tap NAME | type NAME TEXT | key escape | tilt portrait|landscape | swipe left|right | look NAME | drag NAME FRACTION |
/// magnet | notify | wait SECONDS | quit
/// NAME is an object's name, NAME[n] the n-th active object of that name (as show numbers them), or the text of a
/// button's label or of a text.
/// </summary>
public class PlayerConsole
{
    #region Variables

    /// <summary>
    /// Every echo, result and error goes here; Show only builds its text, and the show command
    /// writes it.
    /// </summary>
    readonly TextWriter output;
    /// <summary>
    /// Null while idle. Execute replaces it without looking at Busy, so a caller waits until Busy
    /// is false before the next line, or the earlier command stops where it was.
    /// </summary>
    IEnumerator<object> running;

    #endregion

    public PlayerConsole(TextWriter output)
    {
        this.output = output;
    }

    /// <summary>A command is still running over the coming frames.</summary>
    public bool Busy
    {
        get { return running != null; }
    }

    /// <summary>The user asked to quit.</summary>
    public bool QuitRequested { get; private set; }

    #region Running

    /// <summary>Starts a command; it runs up to its first wait for a frame.</summary>
    public void Execute(string line)
    {
        line = line.Trim();
        // Blank and "#" lines are skipped without an echo and leave a running command untouched.
        if (line.Length == 0 || line.StartsWith("#"))
            return;

        output.WriteLine("> " + line);
        // Run is lazy, so nothing of the command happens until MoveNext; the Step call here runs
        // it up to its first yield in this frame, and a command without yields (tap, show) is done
        // and Busy is false when Execute returns.
        running = Run(line).GetEnumerator();
        Step();
    }

    /// <summary>Goes on with the running command; called once a frame.</summary>
    public void Step()
    {
        if (running == null)
            return;

        bool more;
        try
        {
            // Exceptions of the command (bad arguments, Find failures, parse errors) come out of
            // MoveNext; catching them ends the command and prints only the message.
            more = running.MoveNext();
        }
        catch (Exception e)
        {
            output.WriteLine("error: " + e.Message);
            more = false;
        }

        if (!more)
            running = null;
    }

    IEnumerable<object> Run(string line)
    {
        // A null separator splits on whitespace, and the count of 2 keeps the rest of the line
        // whole: "type Name Hello world" gives the command "type" and the rest "Name Hello world".
        // The line is trimmed and not empty, so words[0] exists.
        string[] words = line.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
        string command = words[0].ToLowerInvariant();
        string rest = words.Length > 1 ? words[1].Trim() : string.Empty;

        switch (command)
        {
            case "show":
                output.Write(Show());
                break;
            case "tap":
                Tap(rest);
                break;
            case "type":
                Type(rest);
                break;
            case "key":
                if (!rest.Equals("escape", StringComparison.OrdinalIgnoreCase))
                    throw new ArgumentException("only key escape is known");
                // The key press is followed by one frame so the game's Update sees it before the
                // command ends.
                Input.PressKey(KeyCode.Escape);
                yield return null;
                break;
            case "tilt":
                Tilt(rest);
                break;
            case "swipe":
                // Each frame Swipe or Drag yields keeps this command running one more frame.
                foreach (object frame in Swipe(rest))
                    yield return frame;
                break;
            case "look":
                Look(rest);
                break;
            case "drag":
                foreach (object frame in Drag(rest))
                    yield return frame;
                break;
            case "magnet":
                MagnetSensor.Pull();
                break;
            case "notify":
                OneSignal.OpenNotification(new OSNotificationOpenedResult());
                break;
            case "wait":
                // Invariant culture, so "1.5" parses whatever the device's locale; a value that is
                // not a number throws and is printed as an error.
                float seconds = float.Parse(rest, CultureInfo.InvariantCulture);
                float until = Time.time + seconds;
                // Time.time is the frame time, so the loop yields until a frame reaches the
                // target: "wait 1.5" at time 10 ends on the first frame at 11.5 or later. A zero
                // or negative wait yields nothing.
                while (Time.time < until)
                    yield return null;
                break;
            case "quit":
                // Preferences are saved before the quit is asked for, and QuitRequested is set
                // before EngineHost hears of it.
                PlayerPrefs.Save();
                QuitRequested = true;
                EngineHost.RequestQuit();
                break;
            case "help":
                output.WriteLine("show | tap NAME | type NAME TEXT | key escape | tilt portrait|landscape | swipe left|right | look NAME | drag NAME FRACTION | magnet | notify | wait SECONDS | quit");
                break;
            default:
                // Step prints this as "error: unknown command ...".
                throw new ArgumentException("unknown command " + command + " (help lists them)");
        }
    }

    #endregion

    #region Commands

    void Tap(string name)
    {
        // Find throws when the name is missing, not active or ambiguous, which ends the command.
        GameObject target = Find(name);
        // The check comes first, so a tap on covered or animating UI only writes the reason.
        string blocked = BlockedBy(target);
        if (blocked != null)
        {
            output.WriteLine("tap " + target.name + ": blocked by " + blocked);
            return;
        }

        // A gaze target in VR: the tap activates it as a tap on the screen does
        HoverableObject hoverable = target.GetComponent<HoverableObject>();
        // BlockedBy lets gaze targets through. Activate(true) is the tap path that, for instance,
        // BrowserTileActivator follows to load its tile.
        if (hoverable != null)
        {
            hoverable.Activate(true);
            return;
        }

        // Walking up from the target lets a tap on a label or icon inside a button reach the
        // button. The nearest Toggle or Button wins, and on one object the Toggle is taken before
        // the Button.
        for (Transform t = target.transform; t != null; t = t.parent)
        {
            Toggle toggle = t.GetComponent<Toggle>();
            if (toggle != null)
            {
                if (!IsInteractable(toggle))
                    output.WriteLine("tap " + t.name + ": not interactable");
                else
                    toggle.isOn = !toggle.isOn;
                return;
            }

            Button button = t.GetComponent<Button>();
            if (button != null)
            {
                if (!IsInteractable(button))
                    output.WriteLine("tap " + t.name + ": not interactable");
                else
                    button.onClick.Invoke();
                return;
            }
        }

        output.WriteLine("tap " + target.name + ": nothing to tap there");
    }

    void Type(string rest)
    {
        // "type Email a b" sets "a b" into the field found by "Email"; "type Email" alone sets
        // empty text.
        string[] words = rest.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            throw new ArgumentException("type NAME TEXT");
        GameObject target = Find(words[0]);
        string text = words.Length > 1 ? words[1] : string.Empty;

        // GetComponentInChildren lets NAME be a parent of the field. An InputField is taken before
        // a Dropdown.
        InputField input = target.GetComponentInChildren<InputField>();
        if (input != null)
        {
            input.text = text;
            return;
        }

        Dropdown dropdown = target.GetComponentInChildren<Dropdown>();
        if (dropdown != null)
        {
            int index = dropdown.options.FindIndex(o => string.Equals(o.text, text, StringComparison.OrdinalIgnoreCase));
            // The option is looked up by its text in any case; when none matches, the text is
            // taken as the option's index if it is a number, else the error lists the options.
            if (index < 0 && !int.TryParse(text, out index))
                throw new ArgumentException("no option " + text + " (options: " + string.Join(", ", dropdown.options.Select(o => o.text)) + ")");
            dropdown.value = index;
            return;
        }

        throw new ArgumentException(target.name + " has no input field or dropdown");
    }

    void Tilt(string rest)
    {
        switch (rest.ToLowerInvariant())
        {
            case "portrait":
                // Both the device orientation read through Input and the screen orientation are
                // set, so code reading either sees the same turn.
                Input.deviceOrientation = DeviceOrientation.Portrait;
                Screen.orientation = ScreenOrientation.Portrait;
                break;
            case "landscape":
                Input.deviceOrientation = DeviceOrientation.LandscapeLeft;
                Screen.orientation = ScreenOrientation.LandscapeLeft;
                break;
            default:
                throw new ArgumentException("tilt portrait|landscape");
        }
    }

    /// <summary>One finger moving a third of the screen's width, over five frames.</summary>
    IEnumerable<object> Swipe(string rest)
    {
        int direction;
        switch (rest.ToLowerInvariant())
        {
            case "left": direction = -1; break;
            case "right": direction = 1; break;
            default: throw new ArgumentException("swipe left|right");
        }

        float y = Screen.height * 0.5f;
        // With a width of 900, "swipe right" starts at 297 and steps 100: x is 297, 397, 497, 597,
        // and the Ended touch stays at 597 because the step count stops at 3. "Swipe left" starts
        // at 603 and moves down to 303.
        float start = Screen.width * (direction < 0 ? 0.67f : 0.33f);
        float step = Screen.width / 9f * direction;
        TouchPhase[] phases = { TouchPhase.Began, TouchPhase.Moved, TouchPhase.Moved, TouchPhase.Moved, TouchPhase.Ended };
        for (int i = 0; i < phases.Length; i++)
        {
            float x = start + step * Math.Min(i, 3);
            // Each touch holds for one frame, since the loop yields after setting it.
            Input.SetTouches(new Touch { position = new Vector2(x, y), phase = phases[i] });
            yield return null;
        }
    }

    /// <summary>
    /// One finger pressing the middle of the object (a slider), moving to the fraction of its width over three frames and
    /// letting go: the object's pointer events (PointerDown, PointerUp) are raised where it takes them.
    /// </summary>
    IEnumerable<object> Drag(string rest)
    {
        string[] words = rest.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        // Exactly two words, so NAME cannot hold a space here.
        if (words.Length != 2)
            throw new ArgumentException("drag NAME FRACTION");
        GameObject target = Find(words[0]);
        // 0 is the left edge and 1 the right; the value is not clamped, so 1.2 goes past the edge.
        float to = float.Parse(words[1], CultureInfo.InvariantCulture);
        RectTransform rect = target.GetComponent<RectTransform>();
        // World point at fraction f of the rect's width: the distance from the pivot times the
        // width and the world scale, turned by the rect's rotation. With pivot 0.5, width 200,
        // scale 0.01 and f 0.75 it is 0.5 units along the rect's x axis from its position.
        Func<float, Vector3> point = f => rect.position + rect.rotation * new Vector3((f - rect.pivot.x) * rect.sizeDelta.x * rect.lossyScale.x, 0f, 0f);
        string blocked = BlockedBy(target);
        // Beyond BlockedBy, any CanvasGroup up the chain that lets no raycasts through blocks the
        // drag, as VideoMediaUI's TransitionHide leaves its controls.
        for (Transform t = target.transform; t != null && blocked == null; t = t.parent)
            if (t.GetComponent<CanvasGroup>() != null && !t.GetComponent<CanvasGroup>().blocksRaycasts)
                blocked = "the hidden " + t.name;
        if (blocked != null)
            output.WriteLine("drag " + target.name + ": blocked by " + blocked);

        // The pointer moves even when the drag is blocked, so code polling the mouse still sees
        // it; only the PointerDown and PointerUp calls are skipped.
        Input.SetMouse(true, point(0.5f));
        if (blocked == null)
            PersistentCall.RaisePointerEvent(target, "PointerDown");
        // The pointer goes from the middle to the target in thirds: with 1 it is at 0.667, 0.833
        // and 1.0 on the next three frames.
        for (int i = 1; i <= 3; i++)
        {
            yield return null;
            Input.SetMouse(true, point(Mathf.Lerp(0.5f, to, i / 3f)));
        }
        // One more frame held at the end, the release at the target, and a last frame so the
        // release is seen before the command ends.
        yield return null;
        Input.SetMouse(false, point(to));
        if (blocked == null)
            PersistentCall.RaisePointerEvent(target, "PointerUp");
        yield return null;
    }

    /// <summary>Turns the head (the camera the gaze is checked from) to face the object.</summary>
    void Look(string name)
    {
        GameObject target = Find(name);
        // While the object browser is active its own camera set is the reference, otherwise the
        // current set.
        bool browser = Manager<ObjectBrowser>.Instance != null && Manager<ObjectBrowser>.Instance.IsBrowserActive;
        CameraHolder holder = browser ? CameraContainer.Instance.GetCamholderByName(CameraContainer.ObjectBrowserCameraSet) : CameraContainer.Instance.CurrentCameraSet;
        Camera camera = HeadCamera(holder);

        Vector3 direction = target.transform.position - camera.transform.position;
        // A target at the camera's position gives no direction to look in.
        if (direction.magnitude < 1E-4f)
            throw new ArgumentException(target.name + " is where the camera is");
        Quaternion rotation = Quaternion.LookRotation(direction);

        // The head turns every camera set alike, as the gyroscope does; a single screen camera when it is looked through
        foreach (CameraHolder set in CameraContainer.Instance.CamHolderList)
        {
            // Sets without a SimpleCamera have their parent turned. A SimpleCamera set is turned
            // only when it is the one looked through: its additive rotation is cleared, the orbit
            // camera takes the yaw and pitch (an euler x of 350 becomes -10) and the camera itself
            // is turned.
            SimpleCamera simple = HeadCamera(set).GetComponent<SimpleCamera>();
            if (simple == null)
                set.CameraParent.transform.rotation = rotation;
            else if (set == holder)
            {
                if (simple.RotationAdditive != null)
                    simple.RotationAdditive.rotation = Quaternion.identity;
                Vector3 euler = rotation.eulerAngles;
                float pitch = euler.x > 180f ? euler.x - 360f : euler.x;
                simple.OrbitCam.OverrideRotation(new Vector2(euler.y, pitch));
                camera.transform.rotation = rotation;
            }
        }

        // Prints the new facing in the form Angles gives.
        output.WriteLine("looking at " + target.name + " " + Angles(rotation));
    }

    #endregion

    #region Finding objects

    /// <summary>The live objects of the scene (not the prefab templates), depth first.</summary>
    static IEnumerable<GameObject> AllObjects(bool activeOnly)
    {
        foreach (GameObject root in EngineHost.RootObjects)
        {
            // The root named SceneBuilder.PrefabsName holds templates; skipping it keeps them out
            // of Find, Show and the numbering.
            if (root.name == SceneBuilder.PrefabsName)
                continue;
            foreach (GameObject go in Walk(root, activeOnly))
                yield return go;
        }
    }

    static IEnumerable<GameObject> Walk(GameObject go, bool activeOnly)
    {
        // With activeOnly, an inactive object hides its whole subtree.
        if (go == null || (activeOnly && !go.activeInHierarchy))
            yield break;
        yield return go;
        // The children are copied before descending, so the walk goes over them as they were when
        // it reached the object.
        foreach (Transform child in go.transform.Cast<Transform>().ToArray())
            foreach (GameObject found in Walk(child.gameObject, activeOnly))
                yield return found;
    }

    /// <summary>NAME, NAME[n], or the text shown on a button, a toggle or a text.</summary>
    public static GameObject Find(string name)
    {
        int index = 0;
        string bare = name.Trim();
        // "Tile[2]" gives the index 2 and the name "Tile"; 0 means no index was given. A
        // non-number between the brackets, "[]" included, makes int.Parse throw.
        if (bare.EndsWith("]") && bare.Contains("["))
        {
            int open = bare.LastIndexOf('[');
            index = int.Parse(bare.Substring(open + 1, bare.Length - open - 2), CultureInfo.InvariantCulture);
            bare = bare.Substring(0, open);
        }

        List<GameObject> active = AllObjects(true).ToList();
        // Each looser match is tried only when the stricter one found nothing: exact name, then
        // any case, then without "(Clone)".
        List<GameObject> matches = active.Where(go => go.name == bare).ToList();
        if (matches.Count == 0)
            matches = active.Where(go => string.Equals(go.name, bare, StringComparison.OrdinalIgnoreCase)).ToList();
        if (matches.Count == 0)
            matches = active.Where(go => string.Equals(BaseName(go.name), bare, StringComparison.OrdinalIgnoreCase)).ToList();
        if (matches.Count == 0)
        {
            // By the text it shows: the object holding that text, or the button whose label it is
            matches = active.Where(go =>
            {
                Text text = go.GetComponent<Text>();
                return text != null && !string.IsNullOrEmpty(text.text) &&
                    (string.Equals(text.text, bare, StringComparison.OrdinalIgnoreCase) ||
                     string.Equals(text.text.Split('\n')[0], bare, StringComparison.OrdinalIgnoreCase));
            }).Select(go =>
            {
                for (Transform t = go.transform; t != null; t = t.parent)
                    if (t.GetComponent<Button>() != null || t.GetComponent<Toggle>() != null || t.GetComponent<HoverableObject>() != null)
                        return t.gameObject;
                return go;
            }).Distinct().ToList();
        }

        if (matches.Count == 0)
        {
            // Only the exact name is looked for among inactive objects, to tell "not active" from
            // "no object".
            bool exists = AllObjects(false).Any(go => go.name == bare);
            throw new ArgumentException(exists ? bare + " is not active" : "no object " + bare);
        }
        if (index == 0)
        {
            // With no index and several matches the error asks for one; the numbers are 1-based in
            // depth first order, as Show prints them.
            if (matches.Count > 1)
                throw new ArgumentException(matches.Count + " objects are " + bare + ": say " + bare + "[1] to " + bare + "[" + matches.Count + "]");
            return matches[0];
        }
        if (index < 1 || index > matches.Count)
            throw new ArgumentException("there are " + matches.Count + " " + bare);
        return matches[index - 1];
    }

    /// <summary>The name without the "(Clone)" that Instantiate adds.</summary>
    static string BaseName(string name)
    {
        // "Tile(Clone)" gives "Tile"; only that exact suffix is removed.
        return name.EndsWith("(Clone)") ? name.Substring(0, name.Length - "(Clone)".Length) : name;
    }

    /// <summary>
    /// The full screen layers, top first: what they cover is not seen and takes no taps.
    /// </summary>
    static readonly (string name, string what, bool opaque)[] Covers =
    {
        ("SplashCanvas", "the splash", true),
        ("LoadingCanvas", "the loading screen", true),
        ("TutorialCanvas", "the tutorial", false),
    };

    /// <summary>The top full screen layer that is showing, if any (of the opaque ones only: those that hide what is under them).</summary>
    static (GameObject canvas, string what) TopCover(bool opaqueOnly = false)
    {
        foreach (var cover in Covers)
        {
            // Show asks for the opaque layers only, so the tutorial blocks taps but does not hide
            // the UI from the listing.
            if (opaqueOnly && !cover.opaque)
                continue;
            GameObject canvas = AllObjects(true).FirstOrDefault(go => go.name == cover.name);
            // A layer counts as showing when its canvas is active and at least one of its direct
            // children is active; the first such layer in the list wins.
            if (canvas != null && canvas.transform.Cast<Transform>().Any(t => t.gameObject.activeSelf))
                return (canvas, cover.what);
        }
        return (null, null);
    }

    /// <summary>
    /// The UI takes no taps while it animates; a dialog window covers the UI under it, and so do the splash,
    /// the loading screen and the tutorial.
    /// </summary>
    static string BlockedBy(GameObject target)
    {
        // Gaze targets are never blocked here.
        if (target.GetComponent<HoverableObject>() != null)
            return null;

        // CanvasRoot gives the outermost canvas above the object, or null when there is none.
        GameObject canvas = CanvasRoot(target);
        // Without a current EventSystem, objects under a canvas count as blocked by the UI
        // animating.
        if (EventSystem.current == null && canvas != null)
            return "the UI animating";

        GameObject windows = GameObject.FindGameObjectWithTag("WindowCanvas");
        // Objects on the window canvas are never blocked; anything else is blocked while any
        // window under it is active.
        if (windows != null && canvas == windows)
            return null;
        if (windows != null && windows.transform.Cast<Transform>().Any(t => t.gameObject.activeSelf))
            return "a window";

        var top = TopCover();
        // While a full screen layer shows, only objects on that layer's canvas pass.
        if (top.canvas != null && canvas != top.canvas)
            return top.what;

        return null;
    }

    static GameObject CanvasRoot(GameObject go)
    {
        GameObject found = null;
        // The loop keeps overwriting found, so the topmost canvas up the chain is returned, not
        // the nearest.
        for (Transform t = go.transform; t != null; t = t.parent)
            if (t.GetComponent<Canvas>() != null)
                found = t.gameObject;
        return found;
    }

    static bool IsInteractable(Selectable selectable)
    {
        if (!selectable.interactable)
            return false;
        for (Transform t = selectable.transform; t != null; t = t.parent)
        {
            CanvasGroup group = t.GetComponent<CanvasGroup>();
            // A canvas group that is not interactable, or fully transparent, anywhere above makes
            // the selectable count as disabled.
            if (group != null && (!group.interactable || group.alpha <= 0f))
                return false;
        }
        return true;
    }

    #endregion

    #region Show

    /// <summary>What the screen shows: orientation, camera, eyes, video, subtitle and the active UI.</summary>
    public static string Show()
    {
        StringBuilder s = new StringBuilder();
        s.AppendLine("--- screen ---");
        s.AppendLine(string.Format("orientation: {0} (device {1}), {2}x{3}", Screen.orientation, Input.deviceOrientation, Screen.width, Screen.height));

        if (CameraContainer.Instance != null)
        {
            CameraHolder holder = CameraContainer.Instance.CurrentCameraSet;
            Camera camera = HeadCamera(holder);
            s.AppendLine(string.Format("camera: {0} ({1}){2}", CameraSwitcher.CurrentCameraMode, holder == null ? "none" : holder.SetupName,
                camera == null ? string.Empty : ", looking " + Angles(camera.transform.rotation)));
        }

        if (Manager<MenuStates>.Instance != null && Manager<MenuStates>.Instance.CurrentState != null)
            s.AppendLine(string.Format("menu: {0}{1}", Manager<MenuStates>.Instance.CurrentState.name,
                Manager<NavDrawer>.Instance != null && Manager<NavDrawer>.Instance.isOpen ? ", nav drawer open" : string.Empty));

        PanoramaManager panorama = Manager<PanoramaManager>.Instance;
        if (panorama != null)
        {
            // The eye renderers are private fields read by name; a renamed field throws
            // MissingFieldException, which the show command prints as an error.
            MeshRenderer left = Inspector.Get<Renderer>(panorama, "leftEye") as MeshRenderer;
            MeshRenderer right = Inspector.Get<Renderer>(panorama, "rightEye") as MeshRenderer;
            if (left != null && left.gameObject.activeInHierarchy)
                s.AppendLine(string.Format("eyes: left {0}, right {1}{2}", Eye(left), Eye(right),
                    panorama.CurrentTile != null ? " (content " + panorama.CurrentTile.VrContentID + " \"" + panorama.CurrentTile.Description + "\")" : string.Empty));
            else
                s.AppendLine("eyes: off");
        }

        VideoManager video = Manager<VideoManager>.Instance;
        if (video != null && video.Activated)
        {
            MediaPlayerCtrl player = video.GetComponent<MediaPlayerCtrl>();
            // A video at its end is reported so even if IsPlaying says otherwise; the 3D audio
            // part is left out while the decoder state is invalid.
            s.AppendLine(string.Format(CultureInfo.InvariantCulture, "video: {0} / {1} ms, {2}; sound: video {3}{4}", video.CurrentPosition, video.VideoLength,
                player.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.END ? "at its end" : video.IsPlaying ? "playing" : "paused", Inspector.Get<float>(player, "volume"),
                video.decoder.playState == TBE.TBPlayState.TB_STATE_INVALID ? string.Empty : ", 3D " + video.decoder.volume + " at " + video.decoder.externalClock + " ms"));
        }

        SubtitleManager subtitles = Manager<SubtitleManager>.Instance;
        if (subtitles != null && subtitles.SubtitleParent != null && subtitles.SubtitleParent.activeInHierarchy)
        {
            // Only the first Text under the subtitle parent is shown.
            Text line = subtitles.SubtitleParent.GetComponentsInChildren<Text>().FirstOrDefault();
            s.AppendLine("subtitle: \"" + (line != null ? OneLine(line.text) : string.Empty) + "\"");
        }

        AudioSource sound = SoundEngine.Instance != null ? SoundEngine.Instance.GetComponent<AudioSource>() : null;
        if (sound != null && sound.clip != null)
            s.AppendLine(string.Format(CultureInfo.InvariantCulture, "sound: {0} {1}, volume {2:0.##}", sound.clip.name, sound.isPlaying ? "playing" : "stopped", sound.volume));

        // The active UI, with duplicate names numbered as Find takes them
        List<GameObject> active = AllObjects(true).ToList();
        // counts holds how many active objects share each name; seen counts them as the tree is
        // walked, so the [n] numbers follow the same order as Find.
        Dictionary<string, int> counts = active.GroupBy(go => go.name).ToDictionary(g => g.Key, g => g.Count());
        Dictionary<string, int> seen = new Dictionary<string, int>();
        var cover = TopCover(true);
        foreach (GameObject root in EngineHost.RootObjects)
            if (root.name != SceneBuilder.PrefabsName && root.activeInHierarchy)
                ShowTree(root, 0, s, counts, seen, cover);

        return s.ToString();
    }

    static void ShowTree(GameObject go, int depth, StringBuilder s, Dictionary<string, int> counts, Dictionary<string, int> seen, (GameObject canvas, string what) cover)
    {
        // The counter goes up before any skip, so an object keeps its number even when it is not
        // printed.
        seen.TryGetValue(go.name, out int n);
        seen[go.name] = ++n;

        // Under a full screen layer only that layer and the dialog windows are seen
        if (cover.canvas != null && go != cover.canvas && go.GetComponent<Canvas>() != null && go.transform.parent != null && go.transform.parent.parent == null && !go.CompareTag("WindowCanvas")
            && Array.FindIndex(Covers, c => c.name == go.name) < 0 || (cover.canvas != null && go != cover.canvas && IsLowerCover(go, cover.canvas)))
        {
            s.Append(' ', depth * 2).Append(go.name).AppendLine(" (covered by " + cover.what + ")");
            SkipTree(go, seen);
            return;
        }

        // Only UI objects and gaze targets get a line, and button labels are folded into their
        // button's line. Children of an object without a line keep its depth.
        bool shown = IsShown(go) && !IsButtonLabel(go);
        if (shown)
        {
            // The [n] suffix appears only when the name is shared by more than one active object.
            string name = counts[go.name] > 1 ? go.name + "[" + n + "]" : go.name;
            s.Append(' ', depth * 2).Append(name).AppendLine(Describe(go));

            // A window slid off the screen, a closed drawer: nothing of it is seen
            if (IsOffScreen(go) || (go.name == "NavDrawerPanel" && Manager<NavDrawer>.Instance != null && !Manager<NavDrawer>.Instance.isOpen))
            {
                SkipTree(go, seen);
                return;
            }
            depth++;
        }

        foreach (Transform child in go.transform.Cast<Transform>().ToArray())
            if (child.gameObject.activeInHierarchy)
                ShowTree(child.gameObject, depth, s, counts, seen, cover);
    }

    /// <summary>What is under an object that is not shown still takes its numbers, as Find numbers every active object.</summary>
    static void SkipTree(GameObject go, Dictionary<string, int> seen)
    {
        // Skip(1) because the object itself was already counted in ShowTree.
        foreach (GameObject hidden in Walk(go, true).Skip(1))
            seen[hidden.name] = seen.TryGetValue(hidden.name, out int n) ? n + 1 : 1;
    }

    static bool IsOffScreen(GameObject go)
    {
        MenuState state = go.GetComponent<MenuState>();
        // A menu state counts as off screen when its x is at least the canvas width minus one and
        // it is not the current state: on a canvas 1080 wide, x 1079.5 is off screen.
        return state != null && Manager<MainUI>.Instance != null && go.GetComponent<RectTransform>().anchoredPosition.x >= Manager<MainUI>.Instance.CanvasSize.x - 1f
            && Manager<MenuStates>.Instance.CurrentState != state;
    }

    static bool IsLowerCover(GameObject go, GameObject top)
    {
        int index = Array.FindIndex(Covers, c => c.name == go.name);
        // True for a layer further down the list than the top one; an object that is no layer
        // gives false.
        return index >= 0 && index > Array.FindIndex(Covers, c => c.name == top.name);
    }

    static bool IsShown(GameObject go)
    {
        return go.transform is RectTransform || go.GetComponent<HoverableObject>() != null;
    }

    /// <summary>The label of a button or toggle: shown on the button's line.</summary>
    static bool IsButtonLabel(GameObject go)
    {
        Transform parent = go.transform.parent;
        // A label is a child named after its parent plus "Label" under a Button or Toggle: "Play"
        // with a child "PlayLabel".
        return parent != null && go.name == parent.name + "Label" && (parent.GetComponent<Button>() != null || parent.GetComponent<Toggle>() != null);
    }

    static string Describe(GameObject go)
    {
        List<string> parts = new List<string>();

        Button button = go.GetComponent<Button>();
        Toggle toggle = go.GetComponent<Toggle>();
        // A Toggle is described before a Button, so an object with both shows as a toggle.
        if (toggle != null)
            parts.Add("[toggle " + (toggle.isOn ? "on" : "off") + (IsInteractable(toggle) ? "" : ", disabled") + "]");
        else if (button != null)
            parts.Add(IsInteractable(button) ? "[button]" : "[button, disabled]");

        foreach (Transform child in go.transform)
        {
            Text label = child.GetComponent<Text>();
            // Only active labels are folded in.
            if (label != null && child.gameObject.activeSelf && IsButtonLabel(child.gameObject))
                parts.Add("\"" + OneLine(label.text) + "\"");
        }

        InputField input = go.GetComponent<InputField>();
        if (input != null)
            parts.Add("[input \"" + input.text + "\"]");

        Dropdown dropdown = go.GetComponent<Dropdown>();
        if (dropdown != null)
            parts.Add("[dropdown \"" + (dropdown.options.Count > dropdown.value ? dropdown.options[dropdown.value].text : "") + "\" of " +
                string.Join(", ", dropdown.options.Select(o => o.text)) + "]");

        Text text = go.GetComponent<Text>();
        if (text != null)
            parts.Add("\"" + OneLine(text.text) + "\"");

        Image image = go.GetComponent<Image>();
        if (image != null && image.sprite != null && image.sprite.name != "UISprite")
            parts.Add("image=" + (!string.IsNullOrEmpty(image.sprite.name) || image.sprite.texture == null ? image.sprite.name : TextureName(image.sprite.texture)));
        if (image != null && image.type == Image.Type.Filled)
            parts.Add("fill=" + image.fillAmount.ToString("0.00", CultureInfo.InvariantCulture));
        Graphic colored = go.GetComponent<IColorMaterial>() != null ? go.GetComponent<Graphic>() : null;
        if (colored != null)
            parts.Add(string.Format("color=#{0:X2}{1:X2}{2:X2}", (int)Math.Round(colored.color.r * 255f), (int)Math.Round(colored.color.g * 255f), (int)Math.Round(colored.color.b * 255f)));

        MediaPlayerCtrl movie = go.GetComponent<MediaPlayerCtrl>();
        if (movie != null)
            parts.Add(string.Format("[movie {0} / {1} ms, {2}]", movie.GetSeekPosition(), movie.GetDuration(), movie.GetCurrentState()));

        RawImage raw = go.GetComponent<RawImage>();
        if (raw != null)
            parts.Add("texture=" + (raw.texture != null ? TextureName(raw.texture) : "none"));

        CanvasGroup group = go.GetComponent<CanvasGroup>();
        if (group != null && group.alpha < 1f)
            parts.Add("alpha=" + group.alpha.ToString("0.##", CultureInfo.InvariantCulture));

        if (IsOffScreen(go))
            parts.Add("(off screen)");

        HoverableObject hoverable = go.GetComponent<HoverableObject>();
        if (hoverable != null)
        {
            // hovering is a private field of HoverableObject read by name.
            parts.Add("[gaze target" + (Inspector.Get<bool>(hoverable, "hovering") ? ", looked at" : "") + "]");
            CameraHolder holder = CameraContainer.Instance != null ? CameraContainer.Instance.CurrentCameraSet : null;
            Camera camera = HeadCamera(holder);
            if (camera != null)
            {
                Vector3 direction = go.transform.position - camera.transform.position;
                if (direction.magnitude > 1E-4f)
                    parts.Add("at " + Angles(Quaternion.LookRotation(direction)));
            }
        }

        return parts.Count == 0 ? string.Empty : " " + string.Join(" ", parts);
    }

    /// <summary>The camera the gaze is checked from: the left eye's in Cardboard, else the single one.</summary>
    static Camera HeadCamera(CameraHolder holder)
    {
        // A null holder gives a null camera, which Show and Describe check for.
        return holder == null ? null : holder.Setup == CameraHolder.CameraSetup.Duo ? holder.LeftCamera : holder.CenterCamera;
    }

    static string Eye(MeshRenderer eye)
    {
        Texture texture = eye.material.mainTexture;
        string name = texture != null ? TextureName(texture) : "nothing";
        Vector2 scale = eye.material.mainTextureScale;
        Vector2 offset = eye.material.mainTextureOffset;
        if (scale != Vector2.one || offset != Vector2.zero)
            name += string.Format(CultureInfo.InvariantCulture, " (uv scale {0:0.##},{1:0.##} offset {2:0.##},{3:0.##})", scale.x, scale.y, offset.x, offset.y);
        return name;
    }

    /// <summary>A texture's name, without the data folder or the web address it came from.</summary>
    static string TextureName(Texture texture)
    {
        string name = texture.name ?? string.Empty;
        string data = Application.persistentDataPath;
        if (name.StartsWith("file://"))
            name = "/" + name.Substring("file://".Length).TrimStart('/');
        if (!string.IsNullOrEmpty(data) && name.StartsWith(data))
            name = "{data}" + name.Substring(data.Length);
        Settings settings = Manager<Settings>.Instance;
        if (settings != null && !string.IsNullOrEmpty(settings.BaseURL) && name.StartsWith(settings.BaseURL))
            name = "{server}/" + name.Substring(settings.BaseURL.Length);
        return name.Length == 0 ? "(unnamed)" : name;
    }

    static string Angles(Quaternion rotation)
    {
        Vector3 euler = rotation.eulerAngles;
        // Euler x of 0..360 is mapped to -180..180 and printed negated, so an x of 350 prints
        // "pitch 10".
        float pitch = euler.x > 180f ? euler.x - 360f : euler.x;
        return string.Format(CultureInfo.InvariantCulture, "yaw {0:0} pitch {1:0}", euler.y, -pitch);
    }

    static string OneLine(string text)
    {
        // "a\r\nb" becomes "a / b", so a text never breaks a line of the listing.
        return (text ?? string.Empty).Replace("\r", string.Empty).Replace("\n", " / ");
    }

    #endregion
}
