// Stand-in for TextMesh Pro (namespace TMPro): texts draw nothing and keep what is set on them.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_ColorGradient : ScriptableObject
    {
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField]
        private string m_text = string.Empty;

        [SerializeField]
        private float m_fontSize = 36f;

        [SerializeField]
        private Color32 m_faceColor = new Color32(255, 255, 255, 255);

        [SerializeField]
        private bool m_enableVertexGradient;

        [SerializeField]
        private TMP_ColorGradient m_fontColorGradientPreset;

        [SerializeField]
        private Material m_sharedMaterial;

        [System.NonSerialized]
        private Material fontMaterialInstance;

        public virtual string text
        {
            get => m_text;
            set => m_text = value;
        }

        public float fontSize
        {
            get => m_fontSize;
            set => m_fontSize = value;
        }

        /// <summary>The alpha of the text's color.</summary>
        public float alpha
        {
            get => color.a;
            set
            {
                var c = color;
                c.a = value;
                color = c;
            }
        }

        /// <summary>
        /// Only a stored value here; TextMesh Pro reads and writes the face color through the
        /// shared font material when there is one.
        /// </summary>
        public Color32 faceColor
        {
            get => m_faceColor;
            set => m_faceColor = value;
        }

        public bool enableVertexGradient
        {
            get => m_enableVertexGradient;
            set => m_enableVertexGradient = value;
        }

        public TMP_ColorGradient colorGradientPreset
        {
            get => m_fontColorGradientPreset;
            set => m_fontColorGradientPreset = value;
        }

        /// <summary>This text's own copy of its font material, made on first use.</summary>
        public virtual Material fontMaterial
        {
            get
            {
                if (fontMaterialInstance == null)
                {
                    fontMaterialInstance = m_sharedMaterial != null
                            ? new Material(m_sharedMaterial)
                            : new Material((Shader) null);
                }

                return fontMaterialInstance;
            }
        }

        public void SetText(string text)
        {
            this.text = text;
        }
    }

    public class TextMeshProUGUI : TMP_Text, ILayoutElement
    {
    }
}
