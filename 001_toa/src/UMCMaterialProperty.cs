/*
 * Passes a tint and an intensity colour to the RuntimeMovieClip on the same object as the shader
 * values _Color and _Intensity, through one reused MaterialPropertyBlock. The setters only store
 * pending values. Update compares them with the last applied copies and rebuilds the block only
 * when one differs and the clip reports isCreated. Awake must run before Update, because it
 * creates the block and finds the clip.
 */
using UnityEngine;

public class UMCMaterialProperty : FrimaEngine.UnityBehaviour
{
    private Color m_CurrentColor;
    [SerializeField]
    private Color m_Color = Color.white;
    [SerializeField]
    private Color m_Intensity;
    private Color m_CurrentIntensity = Color.black;
    private MaterialPropertyBlock mPropertyBlock;
    private FrimaEngine.RuntimeMovieClip mRTMovieClip;
    public void Awake()
    {
        mPropertyBlock = new MaterialPropertyBlock();
        mRTMovieClip = GetComponent<FrimaEngine.RuntimeMovieClip>();
    }
    public void SetColorIntensity(Color aColor)
    {
        // The comparison is against the pending intensity, so a revert is kept.
        if(m_Intensity != aColor)
        {
            m_Intensity = aColor;
        }
    }
    public void SetIntensity(float aIntensity)
    {
        // Color(r, g, b) sets alpha to 1, so 0.5 gives (0.5, 0.5, 0.5, 1).
        Color vColor = new Color(aIntensity, aIntensity, aIntensity);
        SetColorIntensity(vColor);
    }
    public void SetTint (Color aColor)
    {
        m_Color = aColor;
    }
    public void Update()
    {
        if(mRTMovieClip != null && mRTMovieClip.isCreated)
        {
            if(m_CurrentColor != m_Color || m_CurrentIntensity != m_Intensity)
            {
                mPropertyBlock.Clear();
                mPropertyBlock.SetVector("_Color", m_Color);
                mPropertyBlock.SetVector("_Intensity", m_Intensity);
                mRTMovieClip.propertyBlock = mPropertyBlock;
                m_CurrentColor = m_Color;
                m_CurrentIntensity = m_Intensity;
            }
        }
    }
}
