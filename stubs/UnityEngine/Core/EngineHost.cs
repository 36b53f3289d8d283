// Stand-in for the Unity engine: the host's handle on the frame loop (not part of Unity's API).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine
{
    public static class EngineHost
    {
        /// <summary>
        /// One frame: posted work, Start, 2D triggers, Update, coroutines, engine ticks, LateUpdate,
        /// end-of-frame coroutines, then deferred Destroys. deltaTime must be greater than zero.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            EngineLoop.Frame(deltaTime);
        }

        /// <summary>Runs frames in real time, about 60 a second, until quit is requested or keepRunning returns false.</summary>
        public static void Run(Func<bool> keepRunning)
        {
            const double frameLength = 1.0 / 60.0;
            EngineLoop.EnsureContext();
            Stopwatch clock = Stopwatch.StartNew();
            double last = -frameLength;
            while (!EngineLoop.s_QuitRequested && (keepRunning == null || keepRunning()))
            {
                double now = clock.Elapsed.TotalSeconds;
                double dt = Math.Min(Math.Max(now - last, 0.0001), 1.0 / 3.0);
                last = now;
                EngineLoop.Frame((float)dt);
                double rest = frameLength - (clock.Elapsed.TotalSeconds - now);
                if (rest > 0)
                    Thread.Sleep(TimeSpan.FromSeconds(rest));
            }
        }

        /// <summary>The live root objects, in creation order.</summary>
        public static IEnumerable<GameObject> RootObjects
        {
            get
            {
                foreach (Transform root in EngineLoop.s_Roots.ToArray())
                    if (!root.m_GameObject.m_Destroyed)
                        yield return root.m_GameObject;
            }
        }

        public static void RequestQuit()
        {
            EngineLoop.s_QuitRequested = true;
        }

        public static bool QuitRequested
        {
            get { return EngineLoop.s_QuitRequested; }
        }

        /// <summary>Destroys every object at once and clears coroutines, posted work, time and the quit flag.</summary>
        public static void Reset()
        {
            EngineLoop.Reset();
        }
    }
}
