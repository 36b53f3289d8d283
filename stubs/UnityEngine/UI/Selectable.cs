// Stand-in for the Unity engine: selectable UI controls (Button, Toggle, Dropdown, InputField) holding their values and events.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        bool m_Interactable = true;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        bool m_IsOn;
        ToggleGroup m_Group;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                if (m_Group != null)
                    m_Group.m_Toggles.Remove(this);
                m_Group = value;
                if (value != null && !value.m_Toggles.Contains(this))
                    value.m_Toggles.Add(this);
            }
        }

        /// <summary>Raises onValueChanged when the value changes; switching on turns the group's other toggles off.</summary>
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                // Unlike Unity, the last toggle that is on in a group can be switched off, because
                // this ToggleGroup has no allowSwitchOff. The group also acts whether or not it is
                // active.
                if (m_IsOn == value)
                    return;
                m_IsOn = value;
                if (value && m_Group != null)
                {
                    foreach (Toggle other in m_Group.m_Toggles.ToArray())
                        if (other != this && other != null)
                            other.isOn = false;
                }
                onValueChanged.Invoke(value);
            }
        }
    }

    public class ToggleGroup : MonoBehaviour
    {
        internal readonly List<Toggle> m_Toggles = new List<Toggle>();
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            string m_Text;

            public OptionData(string text)
            {
                m_Text = text;
            }

            public string text
            {
                get { return m_Text; }
                set { m_Text = value; }
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        List<OptionData> m_Options = new List<OptionData>();
        int m_Value;
        DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options
        {
            get { return m_Options; }
            set { m_Options = value ?? new List<OptionData>(); }
        }

        /// <summary>Clamped to the options; raises onValueChanged when it changes.</summary>
        public int value
        {
            get { return m_Value; }
            set
            {
                if (value == m_Value || m_Options.Count == 0)
                    return;
                m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        public DropdownEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public void AddOptions(List<OptionData> options)
        {
            m_Options.AddRange(options);
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
        }

        /// <summary>
        /// The body is empty here; Unity copies the selected option's text and image into the
        /// caption.
        /// </summary>
        public void RefreshShownValue()
        {
        }
    }

    public class InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        string m_Text = "";
        OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        /// <summary>Raises onValueChanged when the text changes.</summary>
        public string text
        {
            get { return m_Text; }
            set
            {
                // Unity's InputField also applies its character limit to the new text; this stub
                // stores the text as given, with null turned into an empty string.
                string text = value ?? "";
                if (m_Text == text)
                    return;
                m_Text = text;
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }
    }
}
