// Stand-in for Unity (TMPro, TextMeshPro): lets the plug-in run here; not the engine. Text that holds its
// settings and measures itself with the deterministic TextGenerator rule; nothing draws.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260,
        Left = 513, Center = 514, Right = 516,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028
    }

    public enum TextWrappingModes { NoWrap = 0, Normal = 1, PreserveWhitespace = 2, PreserveWhitespaceNoWrap = 3 }

    public class TMP_FontAsset : ScriptableObject { }

    public abstract class TMP_Text : MaskableGraphic
    {
        private string m_Text = string.Empty;

        public virtual string text
        {
            get => m_Text;
            set { value = value ?? string.Empty; if (m_Text == value) return; m_Text = value; SetVerticesDirty(); }
        }

        public float fontSize = 36f;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        public TextWrappingModes textWrappingMode = TextWrappingModes.Normal;
        public TMP_FontAsset font;
        public Material fontSharedMaterial;

        // Unwrapped size of the given text at this font size.
        public Vector2 GetPreferredValues(string text)
        {
            // In this stub the font asset, the wrapping mode and the rect width are ignored. The
            // size comes from Unity's TextGenerator at the rounded font size, whereas TextMeshPro
            // measures with its own font asset.
            var settings = new TextGenerationSettings { fontSize = Mathf.RoundToInt(fontSize), richText = true, lineSpacing = 1f, horizontalOverflow = HorizontalWrapMode.Overflow };
            var generator = new TextGenerator();
            return new Vector2(generator.GetPreferredWidth(text, settings), generator.GetPreferredHeight(text, settings));
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
        public bool isOrthographic;
    }

    public class TMP_InputField : Selectable
    {
        public bool isFocused { get; private set; }
        public void ActivateInputField() => isFocused = IsActive() && IsInteractable();
        public void DeactivateInputField() => isFocused = false;
        public override void OnDeselect(UnityEngine.EventSystems.BaseEventData eventData) => DeactivateInputField();
    }
}
