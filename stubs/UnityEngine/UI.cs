// Stand-in for Unity's UI components (UnityEngine.UI, UnityEngine.Events): fields only, and a clickable Button.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = "";
        public Font font;
        public int fontSize = 14;
        public Color color;
    }

    public class Image : Component
    {
        public Sprite sprite;
        public Color color;
    }

    public class Button : Component
    {
        public class ButtonClickedEvent
        {
            private readonly List<UnityAction> _listeners = new List<UnityAction>();
            public void AddListener(UnityAction call) => _listeners.Add(call);
            /// <summary>
            /// Calls the listeners in the order added; this stub has no RemoveListener, which
            /// Unity's UnityEvent has.
            /// </summary>
            public void Invoke() => _listeners.ForEach(l => l());
        }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public class ScrollRect : Component
    {
        public RectTransform content;
    }

    public class HorizontalOrVerticalLayoutGroup : Component
    {
        public bool childControlWidth, childControlHeight, childForceExpandWidth, childForceExpandHeight;
        public float spacing;
        public RectOffset padding;
    }

    /// <summary>
    /// Only holds settings here: unlike in Unity, nothing lays out the children.
    /// </summary>
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class LayoutElement : Component
    {
        public float minWidth, minHeight, preferredWidth, preferredHeight, flexibleWidth;
    }

    public class ContentSizeFitter : Component
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode verticalFit;
    }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor;
    }
}
