// Stand-in for Jotunn's managers (Jotunn.Managers): skills registered with the game's Skills stand-in,
// and plain UI objects built from the UnityEngine.UI stand-in components.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Jotunn.Managers
{
    public class SkillManager
    {
        public static SkillManager Instance { get; } = new SkillManager();

        public Skills.SkillType AddSkill(string identifier, string name, string description, float increaseStep, Sprite icon)
        {
            var type = (Skills.SkillType)System.Math.Abs(identifier.GetStableHashCode());
            Skills.s_customSkills[type] = new Skills.SkillDef { m_skill = type, m_name = name, m_description = description, m_increseStep = increaseStep, m_icon = icon };
            return type;
        }
    }

    public class GUIManager
    {
        public static GUIManager Instance { get; } = new GUIManager();
        /// <summary>The front canvas; null until the host creates one.</summary>
        public static GameObject CustomGUIFront;
        public static bool InputBlocked { get; private set; }
        public static void BlockInput(bool state) => InputBlocked = state;

        public Color ValheimOrange = new Color(1f, 0.631f, 0.235f, 1f);
        public Font AveriaSerifBold = new Font { name = "AveriaSerifLibre-Bold" };

        private static GameObject Make(string name, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, float width, float height, params System.Type[] components)
        {
            var go = Host.Child(parent.gameObject, name, new[] { typeof(RectTransform) }.Concat(components).ToArray());
            var rt = (RectTransform)go.transform;
            rt.anchorMin = anchorMin; rt.anchorMax = anchorMax;
            rt.sizeDelta = new Vector2(width, height);
            rt.anchoredPosition = position;
            return go;
        }

        /// <summary>
        /// The draggable flag is ignored here, and the panel is a plain Image; Jotunn's own panel
        /// carries the game's wood sprite and gets a drag handler when draggable is true.
        /// </summary>
        public GameObject CreateWoodpanel(Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, float width = 0f, float height = 0f, bool draggable = true) =>
            Make("Woodpanel", parent, anchorMin, anchorMax, position, width, height, typeof(Image));

        /// <summary>
        /// The outline, outlineColor and addContentSizeFitter arguments are ignored in this stub,
        /// whereas Jotunn adds an Outline and a ContentSizeFitter component when they are set.
        /// </summary>
        public GameObject CreateText(string text, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, Font font, int fontSize, Color color, bool outline, Color outlineColor, float width, float height, bool addContentSizeFitter)
        {
            var go = Make("Text", parent, anchorMin, anchorMax, position, width, height, typeof(Text));
            var t = go.GetComponent<Text>();
            t.text = text; t.font = font; t.fontSize = fontSize; t.color = color;
            return go;
        }

        /// <summary>
        /// The placeholderText and fontSize arguments are ignored, and no placeholder or text child
        /// is built, unlike Jotunn's input field, which has both.
        /// </summary>
        public GameObject CreateInputField(Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, InputField.ContentType contentType = InputField.ContentType.Standard, string placeholderText = "", int fontSize = 16, float width = 0f, float height = 0f)
        {
            var go = Make("InputField", parent, anchorMin, anchorMax, position, width, height, typeof(Image), typeof(InputField));
            go.GetComponent<InputField>().contentType = contentType;
            return go;
        }

        public GameObject CreateDropDown(Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, int fontSize = 16, float width = 0f, float height = 0f)
        {
            var go = Make("Dropdown", parent, anchorMin, anchorMax, position, width, height, typeof(Image), typeof(Dropdown));
            var dd = go.GetComponent<Dropdown>();
            dd.captionText = Host.Child(go, "Label", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
            var template = Host.Child(go, "Template", typeof(RectTransform));
            template.SetActive(false);
            var item = Host.Child(template, "Item", typeof(RectTransform), typeof(Toggle));
            var toggle = item.GetComponent<Toggle>();
            toggle.graphic = Host.Child(item, "Item Checkmark", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
            dd.template = (RectTransform)template.transform;
            return go;
        }

        public GameObject CreateButton(string text, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, float width = 0f, float height = 0f)
        {
            var go = Make("Button", parent, anchorMin, anchorMax, position, width, height, typeof(Image), typeof(Button));
            Host.Child(go, "Text", typeof(RectTransform), typeof(Text)).GetComponent<Text>().text = text;
            return go;
        }

        public GameObject CreateToggle(Transform parent, float width, float height)
        {
            var go = Make("Toggle", parent, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, width, height, typeof(Toggle));
            go.GetComponent<Toggle>().graphic = Host.Child(go, "Checkmark", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
            return go;
        }
    }
}
