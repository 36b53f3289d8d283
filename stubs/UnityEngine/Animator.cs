// Stand-in for the Unity engine: Animator state machines built in code, with parameters, transitions and StateMachineBehaviours.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal int m_FullPath;

        public int fullPathHash
        {
            get { return m_FullPath; }
        }
    }

    public abstract class StateMachineBehaviour : Object
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }

    /// <summary>
    /// An animator controller on one layer ("Base Layer"). The controller assets are not part of the project,
    /// so a controller is declared in code: parameters, states (the first added is the entry state) and transitions.
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
        internal sealed class Parameter
        {
            public string name;
            public bool isTrigger;
        }

        internal sealed class State
        {
            public string name;
            public StateMachineBehaviour[] behaviours;
            public readonly List<Transition> transitions = new List<Transition>();
            public AnimatorStateInfo info;
        }

        internal sealed class Condition
        {
            public int parameter;
            public bool expected;
        }

        internal sealed class Transition
        {
            public State to;
            public Condition[] conditions;
        }

        internal readonly Dictionary<int, Parameter> m_Parameters = new Dictionary<int, Parameter>();
        internal readonly List<State> m_States = new List<State>();

        public void AddBool(string name)
        {
            m_Parameters[Animator.StringToHash(name)] = new Parameter { name = name, isTrigger = false };
        }

        public void AddTrigger(string name)
        {
            m_Parameters[Animator.StringToHash(name)] = new Parameter { name = name, isTrigger = true };
        }

        /// <summary>Adds a state; the first state added is the entry state.</summary>
        public void AddState(string name, params StateMachineBehaviour[] behaviours)
        {
            State state = new State { name = name, behaviours = behaviours ?? new StateMachineBehaviour[0] };
            state.info.m_FullPath = Animator.StringToHash("Base Layer." + name);
            m_States.Add(state);
        }

        /// <summary>
        /// Adds a transition. Each condition names a parameter: a trigger (consumed when the transition is taken),
        /// a bool that must be true, or "!name" for a bool that must be false. With no condition the transition
        /// is taken on the frame after its state was entered.
        /// </summary>
        public void AddTransition(string from, string to, params string[] conditions)
        {
            State source = FindState(from);
            State target = FindState(to);
            if (source == null || target == null)
                throw new ArgumentException("Unknown state in transition " + from + " -> " + to);
            List<Condition> list = new List<Condition>();
            foreach (string condition in conditions ?? new string[0])
            {
                bool negate = condition.StartsWith("!");
                string name = negate ? condition.Substring(1) : condition;
                int hash = Animator.StringToHash(name);
                Parameter parameter;
                if (!m_Parameters.TryGetValue(hash, out parameter))
                    throw new ArgumentException("Unknown parameter in transition condition: " + name);
                if (negate && parameter.isTrigger)
                    throw new ArgumentException("A trigger cannot be negated: " + name);
                list.Add(new Condition { parameter = hash, expected = !negate });
            }
            source.transitions.Add(new Transition { to = target, conditions = list.ToArray() });
        }

        State FindState(string name)
        {
            foreach (State s in m_States)
                if (s.name == name)
                    return s;
            return null;
        }
    }

    public class Animator : Behaviour
    {
        RuntimeAnimatorController m_Controller;
        readonly Dictionary<int, bool> m_Values = new Dictionary<int, bool>();
        int m_CurrentIndex = -1;
        bool m_Entered;

        RuntimeAnimatorController.State m_Current
        {
            get { return m_Controller != null && m_CurrentIndex >= 0 ? m_Controller.m_States[m_CurrentIndex] : null; }
            set { m_CurrentIndex = value != null ? m_Controller.m_States.IndexOf(value) : -1; }
        }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set
            {
                m_Controller = value;
                m_Values.Clear();
                m_CurrentIndex = -1;
                m_Entered = false;
                if (value != null)
                {
                    foreach (int hash in value.m_Parameters.Keys)
                        m_Values[hash] = false;
                    if (value.m_States.Count > 0)
                        m_CurrentIndex = 0;
                }
            }
        }

        internal void ResetToDefault()
        {
            runtimeAnimatorController = m_Controller;
        }

        /// <summary>CRC-32 of the UTF-8 name, as Unity hashes parameter and state names.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return unchecked((int)~crc);
        }

        public void SetTrigger(int id)
        {
            SetParameter(id, true, true);
        }

        public void SetBool(int id, bool value)
        {
            SetParameter(id, value, false);
        }

        void SetParameter(int id, bool value, bool trigger)
        {
            RuntimeAnimatorController.Parameter parameter;
            if (m_Controller == null || !m_Controller.m_Parameters.TryGetValue(id, out parameter))
            {
                Debug.LogWarning("Parameter '" + id + "' does not exist.");
                return;
            }
            if (parameter.isTrigger != trigger)
            {
                Debug.LogWarning("Parameter '" + parameter.name + "' is not a " + (trigger ? "trigger" : "bool") + ".");
                return;
            }
            m_Values[id] = value;
        }

        /// <summary>
        /// layerIndex is ignored because only one layer exists; Unity reads the given layer, and
        /// its state info also carries times and lengths that this struct lacks.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return m_Current != null ? m_Current.info : default(AnimatorStateInfo);
        }

        protected internal override void EngineTick()
        {
            if (m_Current == null)
                return;
            if (!m_Entered)
            {
                m_Entered = true;
                Enter(m_Current);
                return;
            }
            RuntimeAnimatorController.Transition taken = FindTransition(m_Current);
            if (taken == null)
            {
                foreach (StateMachineBehaviour behaviour in m_Current.behaviours)
                    behaviour.OnStateUpdate(this, m_Current.info, 0);
                return;
            }
            foreach (RuntimeAnimatorController.Condition condition in taken.conditions)
                if (m_Controller.m_Parameters[condition.parameter].isTrigger)
                    m_Values[condition.parameter] = false;
            RuntimeAnimatorController.State previous = m_Current;
            // The state changes within one tick, with no blending and no exit time; in Unity a
            // transition runs over its duration, and OnStateExit comes when it ends.
            m_Current = taken.to;
            foreach (StateMachineBehaviour behaviour in previous.behaviours)
                behaviour.OnStateExit(this, previous.info, 0);
            Enter(m_Current);
        }

        void Enter(RuntimeAnimatorController.State state)
        {
            foreach (StateMachineBehaviour behaviour in state.behaviours)
                behaviour.OnStateEnter(this, state.info, 0);
        }

        RuntimeAnimatorController.Transition FindTransition(RuntimeAnimatorController.State state)
        {
            foreach (RuntimeAnimatorController.Transition transition in state.transitions)
            {
                bool met = true;
                foreach (RuntimeAnimatorController.Condition condition in transition.conditions)
                {
                    bool value;
                    m_Values.TryGetValue(condition.parameter, out value);
                    if (value != condition.expected)
                    {
                        met = false;
                        break;
                    }
                }
                if (met)
                    return transition;
            }
            return null;
        }
    }

    public class Animation : Behaviour
    {
        /// <summary>Clips are not played: the animation is over at once.</summary>
        public bool Play(string animation)
        {
            // Always true, even for a clip name that doesn't exist; Unity returns false when it
            // can't play the clip.
            return true;
        }

        public bool isPlaying
        {
            // Always false, so a caller waiting for a clip to finish goes on at once; Unity gives
            // true while a clip plays.
            get { return false; }
        }
    }
}
