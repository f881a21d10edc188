using System.Collections.Generic;
using UnityEngine;

namespace toa
{
	/// <summary>
	/// Font material of each EFontMaterials for the EFIGS languages (English, French, Italian,
	/// German, Spanish, and Russian, which FontMapper treats alike).
	/// Resources paths: every material is "Fonts/Materials/&lt;EFontMaterials name&gt;".
	/// </summary>
	public static class EFIGSMaterialMap
	{
		private const string PATH = "Fonts/Materials/";

		private static readonly Dictionary<EFontMaterials, Material> sValues = new Dictionary<EFontMaterials, Material>();

		public static Material GetValue(EFontMaterials aFontMaterial)
		{
			Material lMaterial;
			if (!sValues.TryGetValue(aFontMaterial, out lMaterial) || lMaterial == null)
			{
				lMaterial = Resources.Load<Material>(PATH + aFontMaterial.ToString());
				sValues[aFontMaterial] = lMaterial;
			}
			return lMaterial;
		}
	}
}
