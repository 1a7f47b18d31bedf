// Stand-in for the game engine's UI: the slider and button of the pause menu, and their handlers.
// A '/' line of input works them (see Engine.Type).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        List<Action> listeners = new List<Action>();

        public void AddListener(Action listener) { listeners.Add(listener); }

        public void Invoke()
        {
            foreach (var l in listeners.ToArray())
                l();
        }
    }

    public class UnityEvent<T0>
    {
        List<Action<T0>> listeners = new List<Action<T0>>();

        public void AddListener(Action<T0> listener) { listeners.Add(listener); }

        public void Invoke(T0 arg)
        {
            foreach (var l in listeners.ToArray())
                l(arg);
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Slider : MonoBehaviour
    {
        float current;
        public float minValue;
        public float maxValue = 1;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();

        /// <summary>Kept within minValue and maxValue; a change calls the handlers.</summary>
        public float value
        {
            get { return current; }
            set
            {
                var v = Math.Clamp(value, minValue, maxValue);
                if (v == current)
                    return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Button : MonoBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }
}
