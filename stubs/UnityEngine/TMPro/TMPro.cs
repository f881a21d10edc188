// Stand-in for TextMesh Pro's TMPro API as shipped with Unity (not its code): text components as data holders.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string m_text = "";
        [SerializeField] private float m_fontSize = 36f;
        [SerializeField] private bool m_enableAutoSizing;
        private Material m_FontMaterial;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? ""; }
        }

        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        public bool enableAutoSizing { get => m_enableAutoSizing; set => m_enableAutoSizing = value; }
        public bool richText { get; set; } = true;
        public int maxVisibleCharacters { get; set; } = 99999;
        public Color32 faceColor { get; set; } = new Color32(255, 255, 255, 255);

        public virtual Material fontMaterial
        {
            get { return m_FontMaterial ?? (m_FontMaterial = new Material { name = "TMP Font Material" }); }
            set { m_FontMaterial = value; }
        }

        public virtual Material fontSharedMaterial
        {
            // Here the same object as fontMaterial; in TextMesh Pro, fontMaterial is a per-object
            // copy of this shared material.
            get { return fontMaterial; }
            set { fontMaterial = value; }
        }

        /// <summary>A rough measure: one line of fontSize * 1.2 per text line.</summary>
        public float preferredHeight => m_fontSize * 1.2f * m_text.Split('\n').Length;

        public float preferredWidth => m_text.Length * m_fontSize * 0.5f;

        public void SetText(string value)
        {
            text = value;
        }

        /// <summary>
        /// Does nothing here; TextMesh Pro rebuilds the text mesh.
        /// </summary>
        public void ForceMeshUpdate() { }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
