/*
 * Exposes OnLoadingCompleted, which calls SetCompleted on the serialized ScreenTransition
 * reference; Awake has an empty body.
 */
using FrimaEngine;
using UnityEngine;

namespace toa
{
public class AnimatorEventLoading : UnityBehaviour
{
    #region Variables
    [SerializeField]
    private ScreenTransition m_ScreenTransition;
    #endregion
    #region Methods
    public void Awake()
    { 
      
    }
    public void OnLoadingCompleted()
    {
        m_ScreenTransition.SetCompleted();
    }
    #endregion
}
}
