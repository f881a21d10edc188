/*
 * Pause popup that counts down the seconds before the kick button turns on, and hides itself when
 * the game unpauses or ends. mTimeUntilKick is static, so the countdown carries across popup
 * instances, and only ResetTimer puts it back to 10. Update removes one from it for each full
 * second while it is positive. The OnGameOver listener is added in Start and removed on game over
 * or destroy.
 */
using FrimaEngine;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace toa
{
    public class PopupInterruption : UIScreen
    {
    	[SerializeField]
    	private ButtonIgloo m_KickButton;
    
    	[SerializeField]
    	private TextMeshProUGUI m_TimerText;
    
    	[SerializeField]
    	private TextMeshProUGUI m_TitleText;
    
    	[SerializeField]
    	private TextMeshProUGUI m_DescText;
    
    	/// <summary>
    	/// Starts at 0, so until ResetTimer is called the kick button is interactable at once.
    	/// </summary>
    	private static int mTimeUntilKick;
    
    	private float mElapsed;
    
    	public void Start()
    	{
    		MonoSingleton<EventManager>.Instance.AddListener<bool>(EGlobalEvent.OnGameOver, new System.Action<bool>(this.OnGameOver));
    		this.mElapsed = 0f;
    		this.m_TitleText.text = ScriptLocalization.Get("UI/POPUP/POPUP_Interruption_title", false, 0);
    		this.m_DescText.text = ScriptLocalization.Get("UI/POPUP/POPUP_Interruption_Desc", false, 0);
    		this.m_TimerText.text = PopupInterruption.mTimeUntilKick.ToString();
    		this.m_KickButton.interactable = (PopupInterruption.mTimeUntilKick <= 0);
    	}
    
    	public static void ResetTimer()
    	{
    		PopupInterruption.mTimeUntilKick = 10;
    	}
    
    	private void OnGameOver(bool aWin)
    	{
    		// Removing with a new delegate works because delegates compare equal by target and
    		// method.
    		MonoSingleton<EventManager>.Instance.RemoveListener<bool>(EGlobalEvent.OnGameOver, new System.Action<bool>(this.OnGameOver));
    		MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_Interruption);
    	}
    
    	protected override void OnDestroy()
    	{
    		base.OnDestroy();
    		MonoSingleton<EventManager>.Instance.RemoveListener<bool>(EGlobalEvent.OnGameOver, new System.Action<bool>(this.OnGameOver));
    	}
    
    	public void Update()
    	{
    		if (PopupInterruption.mTimeUntilKick > 0)
    		{
    			this.mElapsed += Time.deltaTime;
    			// mElapsed is set to 0 rather than reduced by 1, so any leftover is dropped. A 1.3
    			// s frame counts as one second.
    			if (this.mElapsed >= 1f)
    			{
    				PopupInterruption.mTimeUntilKick--;
    				this.mElapsed = 0f;
    			}
    			this.m_KickButton.interactable = (PopupInterruption.mTimeUntilKick <= 0);
    			this.m_TimerText.text = PopupInterruption.mTimeUntilKick.ToString();
    		}
    		// Checked every frame, so the popup closes as soon as the game is no longer paused.
    		if (!GameController.mGamePaused)
    		{
    			MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_Interruption);
    		}
    	}
    }
}
