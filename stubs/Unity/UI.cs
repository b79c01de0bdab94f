// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems): plain
// components holding their values; a button's onClick runs its listeners when the host clicks it.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] private List<UnityAction> m_calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => (m_calls ??= new List<UnityAction>()).Add(call);
        public void RemoveAllListeners() => m_calls?.Clear();
        public void Invoke() { foreach (var c in new List<UnityAction>(m_calls ?? new List<UnityAction>())) c(); }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        [NonSerialized] private List<UnityAction<T0>> m_calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => (m_calls ??= new List<UnityAction<T0>>()).Add(call);
        public void Invoke(T0 arg) { foreach (var c in new List<UnityAction<T0>>(m_calls ?? new List<UnityAction<T0>>())) c(arg); }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 position;
        public PointerEventData(EventSystem eventSystem) { }
    }
    public struct RaycastResult { public GameObject gameObject; }
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }

    /// <summary>No UI raycasts are made here: RaycastAll finds nothing.</summary>
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current;
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) { }
    }
    public class EventTrigger : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : MonoBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public bool raycastTarget = true;
        public Material material;
        public RectTransform rectTransform => transform as RectTransform;
    }
    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite;
        public Type type;
        public bool preserveAspect;
        public float pixelsPerUnitMultiplier = 1f;
    }

    public class Text : MaskableGraphic
    {
        public string text = "";
        public TextAnchor alignment;
        public int fontSize = 14;
        public Font font;
    }

    public class Outline : MonoBehaviour
    {
        public Color effectColor;
        public Vector2 effectDistance;
        public bool useGraphicAlpha = true;
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor;
        public float fadeDuration;
    }

    public class Selectable : MonoBehaviour
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        public bool interactable = true;
        public Transition transition = Transition.ColorTint;
        public Graphic targetGraphic;
        public ColorBlock colors;
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        /// <summary>Host: a click on the button.</summary>
        public void Press() { if (interactable && isActiveAndEnabled) onClick.Invoke(); }
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public Graphic graphic;
        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] private bool m_IsOn;
        /// <summary>
        /// Setting isOn here only stores the value and raises onValueChanged when it changes;
        /// Unity's Toggle also fades graphic in or out to match, which this stub never does.
        /// </summary>
        public bool isOn { get => m_IsOn; set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); } }
    }

    public class InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        [SerializeField] private string m_Text = "";
        public int characterLimit { get; set; }
        public ContentType contentType;
        public string text
        {
            get => m_Text;
            // Only characterLimit is applied here and contentType is ignored; Unity's InputField
            // also filters assigned text through the validation its content type selects and
            // raises onValueChanged, which this stub lacks.
            set => m_Text = characterLimit > 0 && value != null && value.Length > characterLimit ? value.Substring(0, characterLimit) : value ?? "";
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }
        public RectTransform template;
        public Text captionText;
        public List<OptionData> options = new List<OptionData>();
        [SerializeField] private int m_Value;
        /// <summary>
        /// This stub only clamps and stores the index; Unity's Dropdown also refreshes captionText
        /// and invokes onValueChanged when the value changes.
        /// </summary>
        public int value { get => m_Value; set => m_Value = Mathf.Clamp(value, 0, Math.Max(0, options.Count - 1)); }
        public void ClearOptions() { options.Clear(); m_Value = 0; }
        public void AddOptions(List<string> texts) { foreach (string t in texts) options.Add(new OptionData(t)); }
        public void RefreshShownValue() { if (captionText != null) captionText.text = options.Count > 0 ? options[m_Value].text : ""; }
    }
}
