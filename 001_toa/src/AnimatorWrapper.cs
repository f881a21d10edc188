/*
 * Caches the required sibling Animator in Awake, then forwards bool parameter writes to it only
 * once the Animator is initialized.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class AnimatorWrapper : FrimaEngine.UnityBehaviour
{
    private Animator mAnimator = null;
    public Animator Anim { get{ return mAnimator; } }

    public AnimatorWrapper() : base() {}
    
    public void Awake()
    {
        mAnimator = GetComponent<Animator>();
    }

    public void SetBool(string aAttribute, bool aIsValue)
    {
        // Writes made before initialization are dropped, not queued.
        if (mAnimator.isInitialized)
        {
            mAnimator.SetBool(aAttribute, aIsValue);
        }
    }
}
