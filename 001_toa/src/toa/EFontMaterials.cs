namespace toa
{
    /// <summary>
    /// Font materials for the EFIGS languages, loaded through EFIGSMaterialMap. No value is
    /// named in code.
    /// </summary>
    public enum EFontMaterials
    {
    }
}
