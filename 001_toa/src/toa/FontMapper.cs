/*
 * On Start, picks the text field's font material from the current I2 localization language. The
 * six listed European languages and Russian get a copy of the material mapped from m_FontMaterial.
 * Korean, Japanese, Chinese and any unlisted language keep the existing material.
 */
using FrimaEngine;
using TMPro;
using UnityEngine;

namespace toa
{
    public class FontMapper : UnityBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI m_TextField;

        [SerializeField]
        private EFontMaterials m_FontMaterial;

        private void Start()
        {
            var lCurrentLanguage = I2.Loc.LocalizationManager.CurrentLanguage;

            switch (lCurrentLanguage)
            {
                case "English":
                case "French":
                case "Italian":
                case "German":
                case "Spanish":
                case "Russian":
                    // Instantiate gives this text its own material copy, so later changes do not
                    // touch the shared asset.
                    m_TextField.fontMaterial = Instantiate(EFIGSMaterialMap.GetValue(m_FontMaterial));
                    break;

                case "Korean":
                    break;

                case "Japanese":
                    break;

                case "Chinese":
                    break;
            }
        }
    }
}
