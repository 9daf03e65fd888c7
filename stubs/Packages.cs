// A plain stand-in for Unity's UI, TextMeshPro, Input System and EventSystems packages, not part of the game.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.UI
{
    public class Slider : Component
    {
        /// <summary>
        /// Changing minValue, maxValue or wholeNumbers leaves the current value as it is here,
        /// unlike Unity's Slider, which clamps and rounds it again at once.
        /// </summary>
        public float minValue, maxValue = 1f;
        public bool wholeNumbers, interactable = true;
        public SliderEvent onValueChanged = new SliderEvent();
        float current;

        public float value
        {
            get => current;
            set
            {
                float next = Mathf.Clamp(wholeNumbers ? MathF.Round(value) : value, minValue, maxValue);
                if (next != current)
                {
                    current = next;
                    onValueChanged.Invoke(next);
                }
            }
        }

        public class SliderEvent
        {
            Action<float> listeners;
            public void AddListener(Action<float> call) => listeners += call;
            public void RemoveListener(Action<float> call) => listeners -= call;
            internal void Invoke(float value) => listeners?.Invoke(value);
        }
    }
}

namespace TMPro
{
    public class TMP_Text : Component
    {
        public string text;
        public Color color = Color.white;
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
    }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}

namespace UnityEngine.InputSystem
{
    public enum Key { None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z }

    public class KeyControl
    {
        public bool wasPressedThisFrame, wasReleasedThisFrame;
    }

    // The host presses and releases keys between frames; the player loop forgets them at the end of the next.
    public class Keyboard
    {
        internal readonly HashSet<Key> pressed = new HashSet<Key>(), released = new HashSet<Key>();

        public static Keyboard current { get; } = new Keyboard();
        public KeyControl this[Key key] => new KeyControl { wasPressedThisFrame = pressed.Contains(key), wasReleasedThisFrame = released.Contains(key) };
        public void Press(Key key) => pressed.Add(key);
        public void Release(Key key) => released.Add(key);
    }
}
