/*
 * Holds the serialized references to a health bar prefab's images and level text, and exposes each
 * one through a read/write property that HealthBar uses to size, colour, place and toggle them.
 */
using UnityEngine;

public class HealthBarController : MonoBehaviour
{
    [SerializeField] private ImageIgloo m_Background;
    [SerializeField] private ImageIgloo m_BackgroundEffect;
    /// <summary>
    /// Blue and red pairs. HealthBar keeps one foreground and one token active, chosen by its side.
    /// </summary>
    [SerializeField] private ImageIgloo m_ForegroundBlue;
    [SerializeField] private ImageIgloo m_ForegroundRed;
    [SerializeField] private ImageIgloo m_HpTokenBlue;
    [SerializeField] private ImageIgloo m_HpTokenRed;
    [SerializeField] private TMPro.TextMeshProUGUI m_TextLevel;

    public ImageIgloo Background
    {
        get { return m_Background; }
        set { m_Background = value; }
    }

    public ImageIgloo BackgroundEffect
    {
        get { return m_BackgroundEffect; }
        set { m_BackgroundEffect = value; }
    }

    public ImageIgloo ForegroundBlue
    {
        get { return m_ForegroundBlue; }
        set { m_ForegroundBlue = value; }
    }

    public ImageIgloo ForegroundRed
    {
        get { return m_ForegroundRed; }
        set { m_ForegroundRed = value; }
    }

    public ImageIgloo HpTokenBlue
    {
        get { return m_HpTokenBlue; }
        set { m_HpTokenBlue = value; }
    }

    public ImageIgloo HpTokenRed
    {
        get { return m_HpTokenRed; }
        set { m_HpTokenRed = value; }
    }

    public TMPro.TextMeshProUGUI TextLevel
    {
        get { return m_TextLevel; }
        set { m_TextLevel = value; }
    }
}
