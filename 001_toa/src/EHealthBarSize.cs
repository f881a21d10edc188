/// <summary>
/// Health bar width slot, an index into HealthBar.m_PixelPerSize. Actors use body size minus one.
/// </summary>
public enum EHealthBarSize
{
    Small,
    Medium,
    Big
}
