// Stand-in for Unity's UI (UnityEngine.Events, UnityEngine.EventSystems, UnityEngine.UI, TMPro): a plain stand-in that lets the plug-in run; not Unity.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> calls = new();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke() { foreach (var c in calls.ToArray()) c(); }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> calls = new();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void Invoke(T0 arg0) { foreach (var c in calls.ToArray()) c(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped in this stub; Unity's BaseEventData keeps it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public class EventSystem : UIBehaviour
    {
        static EventSystem s_current;

        // Made on demand (on its own GameObject "EventSystem").
        public static EventSystem current
        {
            // Unity gives null when no EventSystem exists; this stub creates one instead.
            get => s_current != null ? s_current : s_current = new GameObject("EventSystem").AddComponent<EventSystem>();
            set => s_current = value;
        }

        public int pixelDragThreshold { get; set; } = 10;

        // Every active, enabled Graphic with raycastTarget whose world rectangle holds the position; topmost first.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) => Raycast(eventData, raycastResults);

        static void Raycast(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (var root in Host.roots.ToArray())
                foreach (var g in root.GetComponentsInChildren<Graphic>())
                    if (g.enabled && g.raycastTarget && g.transform is RectTransform rt &&
                        rt.rect.Contains(rt.InverseTransformPoint(eventData.position)))
                        raycastResults.Add(new RaycastResult { gameObject = g.gameObject });
            raycastResults.Reverse();
        }

        static EventTrigger press;
        static Vector2 pressPos, lastPos;
        static bool dragging, wasHeld;

        // Called by Host.Frame: Mouse0 down picks the press target, a move past the threshold starts a drag.
        internal static void ProcessMouse()
        {
            // Only begin-drag, drag and end-drag reach a trigger. No pointer down, up, enter, exit
            // or click is sent, unlike Unity's input module.
            bool held = Input.GetKey(KeyCode.Mouse0);
            Vector2 m = Input.mousePosition;
            PointerEventData Data() => new(s_current) { position = m };
            try
            {
                if (held && !wasHeld)
                {
                    press = null;
                    dragging = false;
                    pressPos = lastPos = m;
                    var hits = new List<RaycastResult>();
                    Raycast(new PointerEventData(s_current) { position = m }, hits);
                    // Every hit is tried, topmost first, until one has an EventTrigger on itself
                    // or an ancestor. Unity's input module takes only the topmost hit and bubbles
                    // up from it.
                    foreach (var hit in hits)
                    {
                        for (var t = hit.gameObject.transform; t != null && press == null; t = t.parent) press = t.GetComponent<EventTrigger>();
                        if (press != null) break;
                    }
                }
                else if (held && press != null)
                {
                    int threshold = s_current != null ? s_current.pixelDragThreshold : 10;
                    if (!dragging && (m - pressPos).magnitude > threshold) { dragging = true; press.OnBeginDrag(Data()); }
                    if (dragging && m != lastPos) { press.OnDrag(Data()); lastPos = m; }
                }
                else if (!held && press != null)
                {
                    if (dragging) press.OnEndDrag(Data());
                    press = null;
                }
            }
            catch (Exception e) { Debug.LogException(e); }
            wasHeld = held;
        }

        internal static void ResetMouse() { press = null; dragging = wasHeld = false; }
    }

    public enum EventTriggerType
    {
        PointerClick, Drag,
        BeginDrag, EndDrag
    }

    public class EventTrigger : MonoBehaviour
    {
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new();
        }

        public List<Entry> triggers { get; set; } = new();

        void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (var e in triggers.ToArray())
                if (e.eventID == id) e.callback?.Invoke(eventData);
        }

        public virtual void OnBeginDrag(PointerEventData eventData) => Execute(EventTriggerType.BeginDrag, eventData);
        public virtual void OnDrag(PointerEventData eventData) => Execute(EventTriggerType.Drag, eventData);
        public virtual void OnEndDrag(PointerEventData eventData) => Execute(EventTriggerType.EndDrag, eventData);
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        static Material s_default;
        Material m_material;

        static Material DefaultMaterial => s_default != null ? s_default : s_default = new Material("Default UI Material");
        public virtual Material material { get => m_material != null ? m_material : DefaultMaterial; set => m_material = value; }
        public virtual Color color { get; set; } = Color.white;
        public virtual bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
    }

    public class Image : MaskableGraphic
    {
        /// <summary>
        /// Only Simple exists here; Unity's Image.Type also has Sliced, Tiled and Filled.
        /// </summary>
        public enum Type { Simple }
        public Sprite sprite { get; set; }
        public Type type { get; set; }
    }

    public class RawImage : MaskableGraphic { }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
    }

    public class Outline : UIBehaviour
    {
        public Color effectColor { get; set; } = new(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new(1f, -1f);
    }

    public class Button : UIBehaviour
    {
        public class ButtonClickedEvent : UnityEvent { }
        /// <summary>
        /// Nothing in this stub invokes onClick; in Unity a click on the button does.
        /// </summary>
        public ButtonClickedEvent onClick { get; set; } = new();
    }

    /// <summary>
    /// Empty in this stub; Unity's Toggle carries isOn, a group and onValueChanged.
    /// </summary>
    public class Toggle : UIBehaviour { }

    public class CanvasScaler : UIBehaviour
    {
        public float scaleFactor { get; set; } = 1f;
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        BottomLeft = 1025, BottomRight = 1028
    }

    public enum TextWrappingModes { NoWrap, Normal, PreserveWhitespace, PreserveWhitespaceNoWrap }

    public enum TextOverflowModes { Overflow }

    public class TMP_FontAsset : ScriptableObject { }

    public abstract class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        public virtual TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool richText { get; set; } = true;
        public float outlineWidth { get; set; }
        public TextOverflowModes overflowMode { get; set; }
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public bool enableWordWrapping
        {
            get => textWrappingMode is TextWrappingModes.Normal or TextWrappingModes.PreserveWhitespace;
            set => textWrappingMode = value ? TextWrappingModes.Normal : TextWrappingModes.NoWrap;
        }
        public bool enableAutoSizing { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
