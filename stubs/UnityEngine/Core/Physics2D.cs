// Stand-in for the Unity engine: 2D box colliders and the trigger messages sent when their bounds overlap.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Overlapping boxes on different objects get OnTriggerEnter2D, OnTriggerStay2D and
    /// OnTriggerExit2D here with no trigger flag or Rigidbody2D checked, unlike Unity, which sends
    /// trigger messages only when a pair has a trigger collider and a Rigidbody2D.
    /// </summary>
    public class Collider2D : Behaviour
    {
        internal virtual bool GetWorldBox(out Vector2 min, out Vector2 max)
        {
            min = max = Vector2.zero;
            return false;
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1f, 1f);

        /// <summary>
        /// The box follows position and lossy scale only, unlike Unity's BoxCollider2D, which also
        /// turns with the rotation and has an offset.
        /// </summary>
        internal override bool GetWorldBox(out Vector2 min, out Vector2 max)
        {
            Vector3 s = transform.lossyScale;
            Vector3 p = transform.position;
            Vector2 c = new Vector2(p.x, p.y);
            Vector2 half = new Vector2(Math.Abs(size.x * s.x) * 0.5f, Math.Abs(size.y * s.y) * 0.5f);
            min = c - half;
            max = c + half;
            return true;
        }
    }

    internal static class Triggers2D
    {
        sealed class PairComparer : IEqualityComparer<KeyValuePair<Collider2D, Collider2D>>
        {
            public bool Equals(KeyValuePair<Collider2D, Collider2D> a, KeyValuePair<Collider2D, Collider2D> b)
            {
                return ReferenceEquals(a.Key, b.Key) && ReferenceEquals(a.Value, b.Value);
            }

            public int GetHashCode(KeyValuePair<Collider2D, Collider2D> p)
            {
                return RuntimeHelpers.GetHashCode(p.Key) * 31 + RuntimeHelpers.GetHashCode(p.Value);
            }
        }

        static HashSet<KeyValuePair<Collider2D, Collider2D>> s_Touching = new HashSet<KeyValuePair<Collider2D, Collider2D>>(new PairComparer());
        static readonly Type[] s_Param = { typeof(Collider2D) };

        internal static void Run()
        {
            List<Collider2D> live = new List<Collider2D>();
            foreach (Component c in EngineLoop.s_Components)
                if (c is Collider2D col && col.m_Live && !col.m_Destroyed)
                    live.Add(col);

            HashSet<KeyValuePair<Collider2D, Collider2D>> now = new HashSet<KeyValuePair<Collider2D, Collider2D>>(new PairComparer());
            for (int i = 0; i < live.Count; i++)
            {
                if (!live[i].GetWorldBox(out Vector2 aMin, out Vector2 aMax))
                    continue;
                for (int j = i + 1; j < live.Count; j++)
                {
                    if (ReferenceEquals(live[i].m_GameObject, live[j].m_GameObject))
                        continue;
                    if (!live[j].GetWorldBox(out Vector2 bMin, out Vector2 bMax))
                        continue;
                    if (aMin.x <= bMax.x && bMin.x <= aMax.x && aMin.y <= bMax.y && bMin.y <= aMax.y)
                        now.Add(new KeyValuePair<Collider2D, Collider2D>(live[i], live[j]));
                }
            }

            HashSet<KeyValuePair<Collider2D, Collider2D>> before = s_Touching;
            s_Touching = now;
            foreach (KeyValuePair<Collider2D, Collider2D> pair in before)
                if (!now.Contains(pair))
                    Send(pair, "OnTriggerExit2D");
            foreach (KeyValuePair<Collider2D, Collider2D> pair in now)
                Send(pair, before.Contains(pair) ? "OnTriggerStay2D" : "OnTriggerEnter2D");
        }

        static void Send(KeyValuePair<Collider2D, Collider2D> pair, string message)
        {
            SendTo(pair.Key, pair.Value, message);
            SendTo(pair.Value, pair.Key, message);
        }

        static void SendTo(Collider2D receiver, Collider2D other, string message)
        {
            if (receiver.m_Destroyed || !receiver.m_GameObject.activeInHierarchy)
                return;
            object[] args = { other };
            foreach (Component c in receiver.m_GameObject.m_Components.ToArray())
                if (c.m_Live && !c.m_Destroyed)
                    EngineLoop.Invoke(c, message, s_Param, args);
        }

        /// <summary>The colliders of objects being destroyed leave their touches while the objects still have their components.</summary>
        internal static void Exit(List<GameObject> leaving)
        {
            foreach (KeyValuePair<Collider2D, Collider2D> pair in new List<KeyValuePair<Collider2D, Collider2D>>(s_Touching))
                if ((leaving.Contains(pair.Key.m_GameObject) || leaving.Contains(pair.Value.m_GameObject)) && s_Touching.Remove(pair))
                    Send(pair, "OnTriggerExit2D");
        }

        internal static void Clear()
        {
            s_Touching.Clear();
        }
    }
}
