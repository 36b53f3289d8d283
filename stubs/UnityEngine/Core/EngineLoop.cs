// Stand-in for the Unity engine: the object registry, lifecycle messages, coroutines and the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    internal static class EngineLoop
    {
        internal static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        internal static readonly List<Transform> s_Roots = new List<Transform>();
        internal static readonly List<Component> s_Components = new List<Component>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        internal static readonly List<Object> s_DestroyQueue = new List<Object>();
        internal static int s_Frame;
        internal static bool s_QuitRequested;
        internal static readonly EngineSynchronizationContext s_Context = new EngineSynchronizationContext();

        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_Messages = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        static readonly object[] s_NoArgs = new object[0];
        static readonly object[] s_FocusArgs = { true };

        #region Registry

        internal static void EnsureContext()
        {
            if (!ReferenceEquals(SynchronizationContext.Current, s_Context))
                SynchronizationContext.SetSynchronizationContext(s_Context);
        }

        internal static void RegisterGameObject(GameObject go)
        {
            EnsureContext();
            s_GameObjects.Add(go);
            s_Roots.Add(go.transform);
        }

        internal static Component CreateComponentRaw(GameObject go, Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = go;
            go.m_Components.Add(c);
            s_Components.Add(c);
            return c;
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (Object.IsNull(go))
                return null;
            EnsureContext();
            if (type == typeof(Transform))
                return go.transform;
            if (type == typeof(RectTransform))
                return ToRectTransform(go);
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (req.m_Type0 != null && go.GetComponent(req.m_Type0) == null)
                    AddComponent(go, req.m_Type0);
            Component c = CreateComponentRaw(go, type);
            if (c is MonoBehaviour)
                Cloner.FillSerializedDefaults(c, 0);
            RefreshComponent(c);
            return c;
        }

        internal static RectTransform ToRectTransform(GameObject go)
        {
            Transform old = go.transform;
            if (old is RectTransform existing)
                return existing;
            RectTransform rt = new RectTransform();
            rt.m_GameObject = go;
            rt.m_Parent = old.m_Parent;
            rt.m_Children.AddRange(old.m_Children);
            foreach (Transform child in rt.m_Children)
                child.m_Parent = rt;
            rt.m_LocalPosition = old.m_LocalPosition;
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.m_LocalScale = old.m_LocalScale;
            List<Transform> siblings = Siblings(old);
            siblings[siblings.IndexOf(old)] = rt;
            go.m_Components[0] = rt;
            s_Components.Add(rt);
            old.m_Destroyed = true;
            s_Components.Remove(old);
            return rt;
        }

        static List<Transform> Siblings(Transform t)
        {
            return t.m_Parent != null ? t.m_Parent.m_Children : s_Roots;
        }

        internal static void Reparent(Transform t, Transform parent)
        {
            Siblings(t).Remove(t);
            t.m_Parent = parent;
            Siblings(t).Add(t);
        }

        internal static void SetAsLastSibling(Transform t)
        {
            List<Transform> list = Siblings(t);
            if (list.Remove(t))
                list.Add(t);
        }

        internal static Object FindObjectOfType(Type type)
        {
            if (type == typeof(GameObject))
            {
                foreach (GameObject go in s_GameObjects)
                    if (!go.m_Destroyed && go.activeInHierarchy)
                        return go;
                return null;
            }
            foreach (Component c in s_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c) && c.m_GameObject.activeInHierarchy)
                    return c;
            return null;
        }

        internal static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in s_GameObjects)
                if (!go.m_Destroyed && go.activeInHierarchy && go.CompareTag(tag))
                    return go;
            return null;
        }

        #endregion

        #region Activation and messages

        internal static bool IsActiveInHierarchy(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.m_Parent)
                if (!t.m_GameObject.m_ActiveSelf || t.m_GameObject.m_Destroyed)
                    return false;
            return true;
        }

        /// <summary>Brings every component under go in line with its active and enabled state.</summary>
        internal static void RefreshHierarchy(GameObject go)
        {
            if (go.m_Destroyed)
                return;
            foreach (Component c in go.m_Components.ToArray())
                RefreshComponent(c);
            foreach (Transform child in go.transform.m_Children.ToArray())
                RefreshHierarchy(child.m_GameObject);
        }

        internal static void RefreshComponent(Component c)
        {
            if (c.m_Destroyed)
                return;
            GameObject go = c.m_GameObject;
            bool active = go.activeInHierarchy;
            if (!active && c is MonoBehaviour mb)
                StopAllCoroutines(mb);
            if (active && !c.m_Awoken)
            {
                c.m_Awoken = true;
                SendMessage(c, "Awake");
                if (c.m_Destroyed)
                    return;
                active = go.activeInHierarchy;
            }
            bool live = active && c.IsSwitchedOn;
            if (live && !c.m_Live)
            {
                c.m_Live = true;
                SendMessage(c, "OnEnable");
            }
            else if (!live && c.m_Live)
            {
                c.m_Live = false;
                SendMessage(c, "OnDisable");
                // keepAnimatorStateOnDisable is off: a disabled Animator goes back to its default state and values
                (c as Animator)?.ResetToDefault();
            }
        }

        static MethodInfo FindMessage(Type type, string name, Type[] parameters)
        {
            Dictionary<string, MethodInfo> cache;
            lock (s_Messages)
            {
                if (!s_Messages.TryGetValue(type, out cache))
                    s_Messages[type] = cache = new Dictionary<string, MethodInfo>();
            }
            MethodInfo found;
            lock (cache)
            {
                if (cache.TryGetValue(name, out found))
                    return found;
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, parameters, null);
                    if (found != null)
                        break;
                }
                cache[name] = found;
            }
            return found;
        }

        internal static void SendMessage(Component c, string name)
        {
            Invoke(c, name, Type.EmptyTypes, s_NoArgs);
        }

        internal static void Invoke(Component c, string name, Type[] parameters, object[] args)
        {
            if (!(c is MonoBehaviour))
                return;
            MethodInfo m = FindMessage(c.GetType(), name, parameters);
            if (m == null)
                return;
            try
            {
                // The return value is dropped, so a Start declared as IEnumerator only builds its
                // enumerator and never runs its body, while Unity runs it as a coroutine.
                m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        #endregion

        #region Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("Coroutine couldn't be started because the routine is null!");
                return null;
            }
            if (Object.IsNull(owner) || !owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + (owner is null ? "" : owner.name) + "' is inactive!");
                return null;
            }
            EnsureContext();
            Coroutine co = new Coroutine();
            co.m_Owner = owner;
            co.m_Routine = routine;
            s_Coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co)
        {
            if (co == null || co.m_Done)
                return;
            Stop(co);
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            for (int i = s_Coroutines.Count - 1; i >= 0; i--)
            {
                Coroutine co = s_Coroutines[i];
                if (ReferenceEquals(co.m_Owner, owner))
                    Stop(co);
            }
        }

        static void Stop(Coroutine co)
        {
            co.m_Done = true;
            s_Coroutines.Remove(co);
            // whoever waited on a stopped coroutine goes on at the next frame
            foreach (Coroutine waiter in co.m_Waiters)
            {
                if (waiter.m_Done)
                    continue;
                waiter.m_Waiting = null;
                waiter.m_YieldFrame = s_Frame;
            }
            co.m_Waiters.Clear();
        }

        static void Finish(Coroutine co)
        {
            co.m_Done = true;
            s_Coroutines.Remove(co);
            Coroutine[] waiters = co.m_Waiters.ToArray();
            co.m_Waiters.Clear();
            foreach (Coroutine waiter in waiters)
                if (!waiter.m_Done)
                    Step(waiter);
        }

        /// <summary>Runs the routine up to its next yield that has to wait.</summary>
        static void Step(Coroutine co)
        {
            while (true)
            {
                if (co.m_Done)
                    return;
                co.m_Waiting = null;
                co.m_IsDone = null;
                bool moved;
                try
                {
                    moved = co.m_Routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(co);
                    return;
                }
                if (co.m_Done)
                    return;
                if (!moved)
                {
                    Finish(co);
                    return;
                }
                object yielded = co.m_Routine.Current;
                co.m_YieldFrame = s_Frame;

                // Any yielded object with a public readable bool isDone property holds the
                // coroutine until it turns true; Unity waits like this for AsyncOperation, but
                // there other unknown objects only wait one frame.
                Func<bool> isDone = yielded != null && !IsOwnInstruction(yielded) ? IsDoneProbe(yielded) : null;
                if (yielded is IEnumerator nested && isDone == null)
                {
                    yielded = Object.IsNull(co.m_Owner) || !co.m_Owner.m_GameObject.activeInHierarchy ? null : StartCoroutine(co.m_Owner, nested);
                    if (co.m_Done)
                        return;
                }

                if (yielded is Coroutine child)
                {
                    if (child.m_Done)
                        continue;
                    child.m_Waiters.Add(co);
                    co.m_Waiting = child;
                    return;
                }
                if (yielded is WaitForSeconds wait)
                    co.m_ResumeTime = Time.s_Time + wait.m_Seconds;
                else
                    co.m_IsDone = isDone;
                co.m_Waiting = yielded;
                return;
            }
        }

        static bool IsOwnInstruction(object o)
        {
            return o is Coroutine || o is WaitForSeconds || o is WaitForEndOfFrame || o is WaitUntil;
        }

        static Func<bool> IsDoneProbe(object o)
        {
            PropertyInfo p = o.GetType().GetProperty("isDone", BindingFlags.Instance | BindingFlags.Public);
            if (p != null && p.PropertyType == typeof(bool) && p.CanRead)
                return () => (bool)p.GetValue(o);
            return null;
        }

        static bool ReadyAfterUpdate(Coroutine co)
        {
            if (co.m_YieldFrame >= s_Frame)
                return false;
            object w = co.m_Waiting;
            if (w is Coroutine || w is WaitForEndOfFrame)
                return false;
            if (w is WaitForSeconds)
                return Time.s_Time >= co.m_ResumeTime;
            if (w is WaitUntil until)
            {
                try
                {
                    return until.m_Predicate();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(co);
                    return false;
                }
            }
            if (co.m_IsDone != null)
            {
                try
                {
                    return co.m_IsDone();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    return true;
                }
            }
            return true;
        }

        static void RunCoroutines()
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
                if (!co.m_Done && ReadyAfterUpdate(co))
                    Step(co);
        }

        static void RunEndOfFrameCoroutines()
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
                if (!co.m_Done && co.m_Waiting is WaitForEndOfFrame)
                    Step(co);
        }

        #endregion

        #region Destroy

        internal static void QueueDestroy(Object obj)
        {
            if (obj.m_DestroyQueued)
                return;
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed. Destroy the GameObject instead.");
                return;
            }
            obj.m_DestroyQueued = true;
            s_DestroyQueue.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed)
                return;
            if (obj is GameObject go)
                DestroyGameObject(go);
            else if (obj is Component c)
                DestroyComponent(c);
            else
                obj.m_Destroyed = true;
        }

        static void CollectSubtree(GameObject go, List<GameObject> result)
        {
            result.Add(go);
            foreach (Transform child in go.transform.m_Children)
                CollectSubtree(child.m_GameObject, result);
        }

        static void DestroyGameObject(GameObject go)
        {
            List<GameObject> all = new List<GameObject>();
            CollectSubtree(go, all);
            Triggers2D.Exit(all);
            foreach (GameObject g in all)
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (c is MonoBehaviour mb)
                        StopAllCoroutines(mb);
                    if (c.m_Live && !c.m_Destroyed)
                    {
                        c.m_Live = false;
                        SendMessage(c, "OnDisable");
                    }
                }
            foreach (GameObject g in all)
                foreach (Component c in g.m_Components.ToArray())
                    if (c.m_Awoken && !c.m_Destroyed)
                    {
                        c.m_Awoken = false;
                        SendMessage(c, "OnDestroy");
                    }
            Siblings(go.transform).Remove(go.transform);
            foreach (GameObject g in all)
            {
                foreach (Component c in g.m_Components)
                {
                    // coroutines started from OnDisable or OnDestroy end with the object too
                    if (c is MonoBehaviour mb)
                        StopAllCoroutines(mb);
                    c.m_Destroyed = true;
                }
                g.m_Destroyed = true;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
                StopAllCoroutines(mb);
            if (c.m_Live)
            {
                c.m_Live = false;
                SendMessage(c, "OnDisable");
            }
            if (c.m_Awoken)
            {
                c.m_Awoken = false;
                SendMessage(c, "OnDestroy");
            }
            c.m_Destroyed = true;
            c.m_GameObject.m_Components.Remove(c);
        }

        static void FlushDestroyQueue()
        {
            while (s_DestroyQueue.Count > 0)
            {
                Object[] batch = s_DestroyQueue.ToArray();
                s_DestroyQueue.Clear();
                foreach (Object obj in batch)
                    DestroyNow(obj);
            }
            s_Components.RemoveAll(c => c.m_Destroyed);
            s_GameObjects.RemoveAll(g => g.m_Destroyed);
        }

        #endregion

        #region Frame

        internal static void Frame(float deltaTime)
        {
            if (!(deltaTime > 0f))
                throw new ArgumentOutOfRangeException(nameof(deltaTime), "A frame must last longer than zero seconds.");
            EnsureContext();
            s_Frame++;
            // Unity caps deltaTime at Time.maximumDeltaTime; nothing caps it here, so a long frame
            // moves time and WaitForSeconds timers on by all of it.
            Time.s_DeltaTime = deltaTime * Time.s_TimeScale;
            Time.s_Time += Time.s_DeltaTime;

            s_Context.Pump();
            RunStarts();
            Triggers2D.Run();
            foreach (Component c in s_Components.ToArray())
                if (c.m_Live && c.m_Started && !c.m_Destroyed)
                    SendMessage(c, "Update");
            RunCoroutines();
            foreach (Component c in s_Components.ToArray())
            {
                if (c.m_Destroyed || !c.IsSwitchedOn || !c.m_GameObject.activeInHierarchy)
                    continue;
                try
                {
                    c.EngineTick();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            foreach (Component c in s_Components.ToArray())
                if (c.m_Live && c.m_Started && !c.m_Destroyed)
                    SendMessage(c, "LateUpdate");
            RunEndOfFrameCoroutines();
            FlushDestroyQueue();
            Input.EndFrame();
        }

        static readonly Type[] s_BoolParam = { typeof(bool) };

        static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (Component c in s_Components.ToArray())
                {
                    if (!c.m_Live || c.m_Started || c.m_Destroyed)
                        continue;
                    c.m_Started = true;
                    any = true;
                    Invoke(c, "OnApplicationFocus", s_BoolParam, s_FocusArgs);
                    if (c.m_Live && !c.m_Destroyed)
                        SendMessage(c, "Start");
                }
            }
        }

        internal static void Reset()
        {
            EnsureContext();
            foreach (Transform root in s_Roots.ToArray())
                if (!root.m_GameObject.m_Destroyed)
                    DestroyGameObject(root.m_GameObject);
            foreach (Object obj in s_DestroyQueue)
                obj.m_Destroyed = true;
            s_DestroyQueue.Clear();
            s_GameObjects.Clear();
            s_Roots.Clear();
            s_Components.Clear();
            s_Coroutines.Clear();
            s_Context.Clear();
            Triggers2D.Clear();
            s_Frame = 0;
            s_QuitRequested = false;
            Time.s_Time = 0f;
            Time.s_DeltaTime = 1f / 60f;
            Time.s_TimeScale = 1f;
        }

        #endregion
    }

    /// <summary>Queues work posted from any thread to run at the start of the next frame on the loop thread.</summary>
    internal sealed class EngineSynchronizationContext : SynchronizationContext
    {
        readonly Queue<KeyValuePair<SendOrPostCallback, object>> m_Queue = new Queue<KeyValuePair<SendOrPostCallback, object>>();

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (m_Queue)
                m_Queue.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));
        }

        internal void Pump()
        {
            KeyValuePair<SendOrPostCallback, object>[] work;
            lock (m_Queue)
            {
                work = m_Queue.ToArray();
                m_Queue.Clear();
            }
            foreach (KeyValuePair<SendOrPostCallback, object> item in work)
            {
                try
                {
                    item.Key(item.Value);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal void Clear()
        {
            lock (m_Queue)
                m_Queue.Clear();
        }
    }
}
