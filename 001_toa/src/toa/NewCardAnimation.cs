/*
 * Plays a rarity-specific reveal on two movie-clip layers, bottom and top. StartAnimation turns
 * the rarity into a name prefix. Once the top layer's MovieClipLoader reports loaded, both layers
 * are created; each plays "<prefix>_in" and then, through its completion handler, "<prefix>_idle"
 * when that clip exists. EndAnimation plays "<prefix>_out", or hides both layers at once when the
 * bottom layer has no such clip. The single stored callback is driven by the bottom layer: it
 * fires after the in clip and again after the out clip, which is why EndAnimation replaces it
 * before the out phase.
 */
namespace toa {
    using System;
    using FrimaEngine;
    using UnityEngine;
    
    public class NewCardAnimation : UnityBehaviour
    {
        /// <summary>
        /// Prefix for every clip name, set by StartAnimation. For example, LEGENDARY gives
        /// legendary_in, legendary_idle and legendary_out.
        /// </summary>
        private string m_rarity = string.Empty;

        [SerializeField] private UMCAnimation m_BottomAnimation;
        [SerializeField] private UMCAnimation m_TopAnimation;

        private Action m_CallbackAction;

        public void Awake()
        {
        }

        /// <summary>
        /// A null aCallback clears the callback kept from StartAnimation. The top layer's out clip
        /// plays only if that layer is still active, because its own handler hides it after the in
        /// clip when it has no idle clip.
        /// </summary>
        public void EndAnimation(Action aCallback = null)
        {
            m_CallbackAction = aCallback;
            if (m_BottomAnimation.ContainAnimation(m_rarity + "_out"))
            {
                m_BottomAnimation.Play(m_rarity + "_out", true);
                if (m_TopAnimation.isActiveAndEnabled && m_TopAnimation.ContainAnimation(m_rarity + "_out"))
                {
                    m_TopAnimation.Play(m_rarity + "_out", true);
                }
            }
            else
            {
                // Without a bottom out clip there is no completion event to wait for, so both
                // layers are stopped and hidden and the callback runs right away.
                m_TopAnimation.Stop();
                m_BottomAnimation.Stop();
                m_TopAnimation.gameObject.SetActive(false);
                m_BottomAnimation.gameObject.SetActive(false);
                if (m_CallbackAction != null)
                {
                    m_CallbackAction();
                }
            }
        }

        public void StartAnimation(ERarity aRarity, Action aCallback)
        {
            m_BottomAnimation.gameObject.SetActive(true);
            m_CallbackAction = aCallback;
            switch (aRarity)
            {
                case ERarity.COMMON:
                    m_rarity = "common";
                    break;
                case ERarity.RARE:
                    m_rarity = "rare";
                    break;
                case ERarity.EPIC:
                    m_rarity = "epic";
                    break;
                case ERarity.LEGENDARY:
                    m_rarity = "legendary";
                    break;
                // Any other rarity value falls back to the common clips.
                default:
                    m_rarity = "common";
                    break;
            }
            m_TopAnimation.gameObject.SetActive(true);
            MovieClipLoader tLoader = m_TopAnimation.gameObject.GetComponent<MovieClipLoader>();

            if (tLoader != null)
            {
                // Creation waits for the loader on the top layer, and both layers are created when
                // it fires. If that object has no MovieClipLoader, neither layer is created or
                // played.
                tLoader.OnLoaded += delegate
                {
                    m_TopAnimation.Create(m_TopAnimation.GetComponent<RuntimeMovieClip>(), OnCreatedTopAnimation);
                    m_BottomAnimation.Create(m_BottomAnimation.GetComponent<RuntimeMovieClip>(), OnCreatedBottomAnimation);
                };
            }
        }

        /// <summary>
        /// Only completions of in and out clips act here; an idle clip or any other name falls
        /// through the switch with no effect.
        /// </summary>
        private void OnBottomCompleted(MovieClipSkeleton aSender)
        {
            string tAnimName = m_BottomAnimation.GetAnimNameById(aSender.animDataId);

            switch (tAnimName)
            {
                case "common_in":
                case "rare_in":
                case "epic_in":
                case "legendary_in":
                    if (m_BottomAnimation.ContainAnimation(m_rarity + "_idle"))
                    {
                        m_BottomAnimation.Play(m_rarity + "_idle", true);
                    }
                    if (m_CallbackAction != null)
                    {
                        m_CallbackAction();
                    }
                    break;
                case "common_out":
                case "rare_out":
                case "epic_out":
                case "legendary_out":
                    m_BottomAnimation.Stop();
                    m_BottomAnimation.gameObject.SetActive(false);
                    if (m_CallbackAction != null)
                    {
                        m_CallbackAction();
                    }
                    break;
            }
        }

        private void OnCreatedBottomAnimation(MovieClipSkeleton aMovieClip)
        {
            m_BottomAnimation.AddCompletedEventHandler(OnBottomCompleted);
            m_BottomAnimation.Play(m_rarity + "_in", true);
        }
        
        private void OnCreatedTopAnimation(MovieClipSkeleton aMovieClip)
        {
            m_TopAnimation.AddCompletedEventHandler(OnTopCompleted);
            m_TopAnimation.Play(m_rarity + "_in", true);
        }

        /// <summary>
        /// Unlike the bottom layer, the top layer never calls the callback. With no idle clip, it
        /// hides itself after the in clip.
        /// </summary>
        private void OnTopCompleted(MovieClipSkeleton aSender)
        {
            string tAnimName = m_TopAnimation.GetAnimNameById(aSender.animDataId);

            switch (tAnimName)
            {
                case "common_in":
                case "rare_in":
                case "epic_in":
                case "legendary_in":
                    if (m_TopAnimation.ContainAnimation(m_rarity + "_idle"))
                    {
                        m_TopAnimation.Play(m_rarity + "_idle", true);
                    }
                    else
                    {
                        m_TopAnimation.Stop();
                        m_TopAnimation.gameObject.SetActive(false);
                    }
                    break;
                case "common_out":
                case "rare_out":
                case "epic_out":
                case "legendary_out":
                    m_TopAnimation.Stop();
                    m_TopAnimation.gameObject.SetActive(false);
                    break;
            }
        }        
    }
}
