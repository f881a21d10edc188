/*
 * Wraps the lower-level ScreenManager so callers can use enum keys: each EScene or EScreen is
 * looked up in SceneMap or ScreenMap to get the resource data, and for screens the layer, that
 * ScreenManager works with. A scene change either goes straight to ScreenManager or, when a
 * transition is wanted, first shows the loading screen and sets a flag that stays set until
 * SetTransitionCompleted is called. Screens and popups are shown in coroutines that wait for
 * ScreenManager to show the screen, then optionally clear the movie-clip cache or configure the
 * text popup. The current and previous scene and screen are tracked for callers. Popups registered
 * for an out transition are closed through a global event instead of being hidden directly.
 */
using System.Collections;
using System.Collections.Generic;
using FrimaEngine;
using toa;
using toa.module.screen;
using UnityEngine;
using UnityEngine.UI;

public class SceneManager : MonoSingleton<SceneManager>
{
    /// <summary>
    /// Used with DEFAULT_WIDTH in Init to build the 1000 by 800 size that the ShowPopupText
    /// overload without a size passes on.
    /// </summary>
    private const float DEFAULT_HEIGHT = 800.0f;
    private const float DEFAULT_WIDTH = 1000.0f;

    /// <summary>
    /// Transition handed to ChangeLevelWithTransition by ChangeSceneWithTransition, after
    /// conversion with ERDataUtil.ToRData.
    /// </summary>
    [SerializeField] private EScreen m_DefaultTransition;
    private Vector2 mDefaultSize;
    /// <summary>
    /// Set when ChangeScene starts a loading-screen transition and cleared only by
    /// SetTransitionCompleted. While it is set, further ChangeScene calls skip the loading screen
    /// and change level directly.
    /// </summary>
    private bool mIsTransitioning = false;

    /// <summary>
    /// Screens whose closing is handled through an out-transition event. Only the keys are used, so
    /// every stored value is true.
    /// </summary>
    private Dictionary<EScreen, bool> mPopupTransitionRegister = new Dictionary<EScreen, bool>();

    public void SetTransitionCompleted()
    {
        mIsTransitioning = false;
    }

    /// <summary>
    /// Adding a screen that is already present is ignored, so registering twice needs only one
    /// removal.
    /// </summary>
    public void AddTransitionInRegister(EScreen aScreen)
    {
        if (!mPopupTransitionRegister.ContainsKey(aScreen))
        {
            mPopupTransitionRegister.Add(aScreen, true);
        }
    }

    public void RemoveTransitionFromRegister(EScreen aScreen)
    {
        if (mPopupTransitionRegister.ContainsKey(aScreen))
        {
            mPopupTransitionRegister.Remove(aScreen);
        }
    }

    /// <summary>
    /// The scene is recorded before the level changes. With a transition, this method only shows
    /// the loading screen, with a config that carries the loading-icon choice; the level change
    /// itself is left to the loading screen's flow. Nothing happens when ScreenManager has no
    /// instance yet.
    /// </summary>
    public void ChangeScene(EScene aScene, bool aIsTransition = true, bool aIsShowTransitionLoadingIcon = true)
    {
        if (ScreenManager.IsInstantiated)
        {
            SetCurrentScene(aScene);
            // A call made while a transition is running falls to the else branch, so the level
            // changes at once without a second loading screen.
            if (aIsTransition && !mIsTransitioning)
            {
                mIsTransitioning = true;
                toa.ScreenTransition.SScreenConfig tConfig = new toa.ScreenTransition.SScreenConfig(true, aIsShowTransitionLoadingIcon);
                ShowScreenWithInfo(EScreen.SCREEN_Loading, tConfig);
            }
            else
            {
                ScreenManager.Instance.ChangeLevel(SceneMap.GetValue(aScene).m_Scene);
            }
        }
    }

    /// <summary>
    /// Works like the other overload, but first disables the component of each button that is
    /// interactable at the time. Buttons that are already non-interactable are left untouched.
    /// </summary>
    public void ChangeScene(EScene aScene, ButtonIgloo[] aButtonList, bool aIsTransition = true, bool aIsShowTransitionLoadingIcon = true)
    {
        if (ScreenManager.IsInstantiated)
        {
            for (int i = 0; i < aButtonList.Length; i++)
            {
                if (aButtonList[i].interactable)
                {
                    aButtonList[i].enabled = false;
                }
            }
            SetCurrentScene(aScene);
            if (aIsTransition && !mIsTransitioning)
            {
                mIsTransitioning = true;
                toa.ScreenTransition.SScreenConfig tConfig = new toa.ScreenTransition.SScreenConfig(true, aIsShowTransitionLoadingIcon);
                ShowScreenWithInfo(EScreen.SCREEN_Loading, tConfig);
            }
            else
            {
                ScreenManager.Instance.ChangeLevel(SceneMap.GetValue(aScene).m_Scene);
            }
        }
    }

    /// <summary>
    /// Bypasses both the loading screen and the mIsTransitioning flag.
    /// </summary>
    public void ChangeSceneInstant(EScene aScene)
    {
        if (ScreenManager.IsInstantiated)
        {
            SetCurrentScene(aScene);
            ScreenManager.Instance.ChangeLevelWithoutTransition(SceneMap.GetValue(aScene).m_Scene);
        }
    }

    /// <summary>
    /// Uses ScreenManager's own transition, configured by m_DefaultTransition, rather than the
    /// loading screen. mIsTransitioning is not touched.
    /// </summary>
    public void ChangeSceneWithTransition(EScene aScene)
    {
        if (ScreenManager.IsInstantiated)
        {
            SetCurrentScene(aScene);
            ScreenManager.Instance.ChangeLevelWithTransition(SceneMap.GetValue(aScene).m_Scene, ERDataUtil.ToRData(m_DefaultTransition));
        }
    }

    /// <summary>
    /// PreviousScene moves only when the scene actually changes, so re-entering the current scene
    /// keeps the earlier previous value. Example: going from A to A leaves PreviousScene as it was,
    /// while going from A to B makes PreviousScene A.
    /// </summary>
    private void SetCurrentScene(EScene aScene)
    {
        if (aScene != CurrentScene)
        {
            PreviousScene = CurrentScene;
        }
        CurrentScene = aScene;
    }
    
    private void SetCurrentScreen(EScreen aScreen)
    {
        if (aScreen != CurrentScreen)
        {
            PreviousScreen = CurrentScreen;
        }
        CurrentScreen = aScreen;
    }

    /// <summary>
    /// A registered popup is unregistered and an OnPlayTransitionOut event carrying the screen is
    /// dispatched, leaving the hide to whatever handles that event. Any other screen is hidden on
    /// its mapped layer only if ScreenManager returns an instance that is active and enabled.
    /// </summary>
    public void HideScreen(EScreen aScreen)
    {
        if (ScreenManager.IsInstantiated)
        {
            if (mPopupTransitionRegister.ContainsKey(aScreen))
            {
                RemoveTransitionFromRegister(aScreen);
                MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnPlayTransitionOut, aScreen);
            }
            else
            {
                ScreenData dScreenData = ScreenMap.GetValue(aScreen);
                RData tRScreen = dScreenData.m_Screen;

                UIScreen tScreen = ScreenManager.Instance.GetScreen(tRScreen);

                if (tScreen != null && tScreen.isActiveAndEnabled)
                {
                    ScreenManager.Layer tLayer = ScreenMap.GetValue(aScreen).m_Layer;
                    ScreenManager.Instance.HideScreen(tRScreen, tLayer);
                }
            }
        }
    }

    /// <summary>
    /// Returns true as soon as one listed screen is both loaded and active. An empty list, or a
    /// list where none qualifies, gives false.
    /// </summary>
    public bool IsScreenLoaded(params EScreen[] aScreenList)
    {
        for (int i = 0; i < aScreenList.Length; i++)
        {
            RData tRScreen = ScreenMap.GetValue(aScreenList[i]).m_Screen;

            var tScreen = ScreenManager.Instance.GetScreen(tRScreen);

            if (tScreen != null)
            {
                bool tIsActive = tScreen.isActiveAndEnabled;
                if (tRScreen.IsLoaded && tIsActive)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Only asks whether ScreenManager holds the screen, without the loaded or active checks that
    /// IsScreenLoaded makes.
    /// </summary>
    public bool IsScreenOpened(EScreen aScreen)
    {
        return ScreenManager.Instance.ContainsScreen(ScreenMap.GetValue(aScreen).m_Screen);
    }

    public void ShowPopupText(Vector2 aPreferredSize, EPopupStyle aStyle, string aCaption, string aMessage, System.Action<EDialogResult> aCallbackFunction, string aYesButtonText = "", string aNoButtonText = "", bool aCloseOnOutsideClick = true, bool aIsAboveTransition = false)
    {
        StartCoroutine(InternalShowTextPopup(aPreferredSize, aStyle, aCaption, aMessage, aCallbackFunction, aYesButtonText, aNoButtonText, aCloseOnOutsideClick, aIsAboveTransition));
    }

    public void ShowPopupText(EPopupStyle aStyle, string aCaption, string aMessage, System.Action<EDialogResult> aCallbackFunction, string aYesButtonText = "", string aNoButtonText = "", bool aCloseOnOutsideClick = true, bool aIsAboveTransition = false)
    {
        ShowPopupText(mDefaultSize, aStyle, aCaption, aMessage, aCallbackFunction, aYesButtonText, aNoButtonText, aCloseOnOutsideClick, aIsAboveTransition);
    }

    /// <summary>
    /// Popups pass false for aClearUMC, so showing one never clears the movie-clip cache.
    /// </summary>
    public void ShowPopup(EScreen aScreen)
    {
        ShowScreen(aScreen, false);
    }

    public void ShowPopup(EScreen aScreen, object aInitInfo)
    {
        ShowScreenWithInfo(aScreen, aInitInfo, false);
    }

    /// <summary>
    /// SetCurrentScreen runs here and again at the start of the coroutine. The second call finds
    /// the same screen, so PreviousScreen keeps the value set by the first.
    /// </summary>
    public void ShowScreen(EScreen aScreen, bool aClearUMC = true)
    {
        if (ScreenManager.IsInstantiated)
        {
            SetCurrentScreen(aScreen);
            StartCoroutine(InternalShowScreen(aScreen, aClearUMC));
        }
    }

    public void ShowScreenWithInfo(EScreen aScreen, object aInitInfo, bool aClearUMC = true)
    {
        if (ScreenManager.IsInstantiated)
        {
            SetCurrentScreen(aScreen);
            StartCoroutine(InternalShowScreenWithInfo(aScreen, aInitInfo, aClearUMC));
        }
    }

    public void ShowScreenWithInfo(EScreen aScreen, object aInitInfo, bool aClearUMC, System.Action aCallback)
    {
        if (ScreenManager.IsInstantiated)
        {
            SetCurrentScreen(aScreen);
            StartCoroutine(InternalShowScreenWithInfo(aScreen, aInitInfo, aClearUMC, aCallback));
        }
    }

    private IEnumerator InternalShowScreen(EScreen aScreen, bool aClearUMC = true)
    {
        SetCurrentScreen(aScreen);
        ScreenData tScreenData = ScreenMap.GetValue(aScreen);
        RData tScreen = tScreenData.m_Screen;
        ScreenManager.Layer tLayer = ScreenMap.GetValue(aScreen).m_Layer;
        
        // The unused movie-clip cache is cleared only after ScreenManager has finished showing the
        // screen.
        yield return ScreenManager.Instance.ShowAndGetScreen(tScreen, tLayer).coroutine;
        
        if (aClearUMC)
        {
            SmartSingleton<MovieClipSystem>.instance.ClearUnusedCache(false);
        }
    }

    private IEnumerator InternalShowScreenWithInfo(EScreen aScreen, object aInitInfo, bool aClearUMC = true)
    {
        SetCurrentScreen(aScreen);
        ScreenData tScreenData = ScreenMap.GetValue(aScreen);
        RData tScreen = tScreenData.m_Screen;
        ScreenManager.Layer tLayer = ScreenMap.GetValue(aScreen).m_Layer;
        
        yield return ScreenManager.Instance.ShowAndGetScreen(tScreen, aInitInfo, tLayer).coroutine;
        
        if (aClearUMC)
        {
            SmartSingleton<MovieClipSystem>.instance.ClearUnusedCache(false);
        }
    }

    private IEnumerator InternalShowScreenWithInfo(EScreen aScreen, object aInitInfo, bool aClearUMC, System.Action aAction)
    {
        SetCurrentScreen(aScreen);
        ScreenData tScreenData = ScreenMap.GetValue(aScreen);
        RData tScreen = tScreenData.m_Screen;
        ScreenManager.Layer tLayer = ScreenMap.GetValue(aScreen).m_Layer;

        yield return ScreenManager.Instance.ShowAndGetScreen(tScreen, aInitInfo, tLayer).coroutine;

        if (aClearUMC)
        {
            SmartSingleton<MovieClipSystem>.instance.ClearUnusedCache(false);
        }

        // The callback runs two seconds after the screen is shown, not right away, and is skipped
        // when null.
        yield return new WaitForSeconds(2);

        if (aAction != null)
        {
            aAction();
        }
    }

    public void ChangeScreen(EScreen aScreen)
    {
        if (ScreenManager.IsInstantiated)
        {
            SetCurrentScreen(aScreen);
            RData tRScreen = ScreenMap.GetValue(aScreen).m_Screen;
            ScreenManager.Instance.ChangeScreen(tRScreen);
        }
    }

    /// <summary>
    /// Keeps this object alive across level loads. It also seeds the previous scene and screen so
    /// they hold Menu and SCREEN_MainMenu before any change is recorded.
    /// </summary>
    protected override void Init()
    {
        mDefaultSize = new Vector2(DEFAULT_WIDTH, DEFAULT_HEIGHT);
        DontDestroyOnLoad(gameObject);
        PreviousScene = EScene.Menu;
        PreviousScreen = EScreen.SCREEN_MainMenu;
    }

    private RData GetRData(EScreen aScreen)
    {
        RData tRData = ScreenMap.GetValue(aScreen).m_Screen;
        if (tRData != null)
        {
            return tRData;
        }
        return null;
    }

    /// <summary>
    /// Picks the loading-level prompt when aIsAboveTransition is set and the normal prompt
    /// otherwise, then waits for ScreenManager to return it. It then casts the result to
    /// PopupTextPrompt and applies size, button text, style, caption, message, callback and the
    /// outside-click setting, in that order.
    /// </summary>
    private IEnumerator InternalShowTextPopup(Vector2 aPreferredSize, EPopupStyle aStyle, string aCaption, string aMessage, System.Action<EDialogResult> aCallbackFunction, string aYesButtonText = "", string aNoButtonText = "", bool aCloseOnOutsideClick = true, bool aIsAboveTransition = false)
    {
        RData tRDataScreen;
        ScreenManager.Layer tLayer;
        if (aIsAboveTransition)
        {
            tRDataScreen = ScreenMap.GetValue(EScreen.POPUP_TextPromptLoading).m_Screen;
            tLayer = ScreenMap.GetValue(EScreen.POPUP_TextPromptLoading).m_Layer;
        }
        else
        {
            tRDataScreen = ScreenMap.GetValue(EScreen.POPUP_TextPrompt).m_Screen;
            tLayer = ScreenMap.GetValue(EScreen.POPUP_TextPrompt).m_Layer;
        }

        // Here the returned object itself is yielded, and afterwards its Value holds the shown
        // screen.
        var tCoroutineScreen = ScreenManager.Instance.ShowAndGetScreen(tRDataScreen, tLayer);
        yield return tCoroutineScreen;

        toa.PopupTextPrompt tPopupScreen = tCoroutineScreen.Value as toa.PopupTextPrompt;

        tPopupScreen.SetPreferredSize(aPreferredSize);
        tPopupScreen.SetButtonText(aYesButtonText, aNoButtonText);
        tPopupScreen.SetStyle(aStyle);
        tPopupScreen.SetCaption(aCaption);
        tPopupScreen.SetMessage(aMessage);
        tPopupScreen.SetResultCallback(aCallbackFunction);
        tPopupScreen.SetCloseOnOutsideClick(aCloseOnOutsideClick);
    }

    /// <summary>
    /// Unlike IsScreenLoaded, this does not check the resource's IsLoaded flag.
    /// </summary>
    public bool IsActiveAndEnable(EScreen aScreen)
    {
        var tScreenScene = ScreenMap.GetValue(aScreen).m_Screen;
        var tScreen = ScreenManager.Instance.GetScreen(tScreenScene);

        return tScreen != null && tScreen.isActiveAndEnabled;
    }

    /// <summary>
    /// Written only through SetCurrentScene and SetCurrentScreen.
    /// </summary>
    public EScene PreviousScene { get; private set; }
    public EScene CurrentScene { get; private set; }
    public EScreen PreviousScreen { get; private set; }
    public EScreen CurrentScreen { get; private set; }
}
