// Stand-in for Unity's UnityEngine API (not Unity's code): asset types (text, placeholders for art and sound).
using System;
using System.Text;

namespace UnityEngine
{
    /// <summary>A text/binary file from Resources.</summary>
    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;

        public TextAsset() : this(Array.Empty<byte>())
        {
        }

        public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text ?? ""))
        {
        }

        internal TextAsset(byte[] bytes)
        {
            m_Bytes = bytes;
        }

        public string text
        {
            get
            {
                int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
            }
        }

        public byte[] bytes
        {
            get { return m_Bytes; }
        }

        public override string ToString()
        {
            return text;
        }
    }

    public class Texture : Object
    {
        public int width { get; set; } = 1;
        public int height { get; set; } = 1;
    }

    public class Texture2D : Texture
    {
        public Texture2D()
        {
        }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public static Texture2D whiteTexture => new Texture2D(4, 4) { name = "whiteTexture" };

        /// <summary>
        /// SetPixel stores nothing here, while Unity writes the colour into the texture's pixel
        /// data, which Apply then uploads.
        /// </summary>
        public void SetPixel(int x, int y, Color color)
        {
        }

        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; set; }
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public Bounds bounds { get; set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, name = texture != null ? texture.name : "" };
        }
    }

    public class Material : Object
    {
        [SerializeField] private Color m_Color = Color.white;

        public Material()
        {
        }

        public Material(Material source)
        {
            if (source != null)
            {
                m_Color = source.m_Color;
                name = source.name;
            }
        }

        public Texture mainTexture { get; set; }

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public void SetColor(string name, Color value)
        {
            if (name == "_Color")
            {
                m_Color = value;
            }
        }

        /// <summary>
        /// GetColor ignores the property name and returns the one stored colour, and the float,
        /// int, vector and texture setters keep nothing, so GetFloat gives 0 and HasProperty false;
        /// Unity reads and writes the named property of the material's shader.
        /// </summary>
        public Color GetColor(string name) => m_Color;
        public void SetFloat(string name, float value) { }
        public void SetFloat(int nameID, float value) { }
        public float GetFloat(string name) => 0f;
        public void SetInt(string name, int value) { }
        public void SetVector(string name, Vector4 value) { }
        public void SetTexture(string name, Texture value) { }
        public bool HasProperty(string name) => false;
    }

    public sealed class MaterialPropertyBlock
    {
        public void SetVector(string name, Vector4 value) { }
        public void SetVector(int nameID, Vector4 value) { }
        public void SetColor(string name, Color value) { }
        public void SetFloat(string name, float value) { }
        public void SetFloat(int nameID, float value) { }
        public void SetTexture(string name, Texture value) { }
        public void Clear() { }
        public bool isEmpty => true;
    }
}
