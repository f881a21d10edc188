/*
 * Shows a floating combat label (damage, healing, a miss or zero damage) on a UI Text, then moves
 * its object up one local unit and destroys it. Each Show method first sets the object name, the
 * text colour and the label text. It then stores a duration in mDelay, using 1 second when the
 * given duration is zero or negative, and starts the LerpFloating coroutine. The coroutine reads
 * mDelay every frame, so the duration must be stored before it starts.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using allalor.common.patterns;
using FrimaEngine;

public class FloatingText : UnityBehaviour
{
	/// <summary>
	/// Duration in seconds used by every Show method when the caller passes zero or a negative
	/// delay.
	/// </summary>
	private readonly float DEFAULT_DELAY = 1;

	[SerializeField]
	private Text m_Text;

	private float mDelay;
	private Vector3 mInitialPos;

	public FloatingText()
	{
	
	}

	public void Awake()
	{
		if (m_Text == null)
		{
			Debug.LogError("[UIHealthTextController] Cannot found Text UI reference on prefab!");
		}
	}

	/// <summary>
	/// Moves the label from its start position to one unit higher over mDelay seconds. For example,
	/// with mDelay 2 the offset is 0.5 after one second. The last frame clamps the fraction to 1,
	/// so the label ends exactly one unit up before the object is destroyed.
	/// </summary>
	public IEnumerator LerpFloating()
	{		
		float tElapsedTime = 0;
		float tLocalPosY = 0;
		// The offset is relative to where the label was when the coroutine started, so x and z
		// never change.
		mInitialPos = transform.localPosition;

		while (tElapsedTime <= mDelay)
		{
			tElapsedTime += Time.deltaTime;

			float tTime = Mathf.Clamp((tElapsedTime / mDelay), 0, 1);
			tLocalPosY = Mathf.Lerp(0, 1, tTime);
			transform.localPosition = new Vector3(mInitialPos.x,  mInitialPos.y + tLocalPosY, mInitialPos.z);

			yield return null;
		}

		// Destroys the whole GameObject, so each instance shows only one value.
		DestroyImmediate(this.gameObject);
	}

	public void ShowDamage(float aDamage, float aDelay, string aDamageSource = "")
	{
		if (m_Text)
		{
			name = "DamageIndicator";
			m_Text.color = Color.red;
			// The cast truncates toward zero, so a damage of 12.9 is shown as "12".
			m_Text.text = ((int)aDamage).ToString();

			if(!string.IsNullOrEmpty(aDamageSource))
			{
				// The source is appended in parentheses, for example "12(source)".
				m_Text.text += "(" + aDamageSource + ")";
			}
				
			mDelay = aDelay;

			if (mDelay <= 0)
			{
				Debug.LogWarning("[UIHealthTextController] Delay to show damage is incorrect, we take the default!");
				mDelay = DEFAULT_DELAY;
			}
			else
			{
				mDelay = aDelay;
			}
		}

		StartCoroutine(LerpFloating());
	}

	public void ShowHealing(float aHealing, float aDelay)
	{
		if (m_Text)
		{
			name = "HealingIndicator";
			m_Text.color = Color.green;
			m_Text.text = ((int)aHealing).ToString();			
			mDelay = aDelay;

			if (mDelay <= 0)
			{
				Debug.LogWarning("[UIHealthTextController] Delay to show damage is incorrect, we take the default!");
				mDelay = DEFAULT_DELAY;
			}
			else
			{
				mDelay = aDelay;
			}

			StartCoroutine(LerpFloating());
		}
	}

	public void ShowMissed(float aDelay)
	{
		if (m_Text)
		{
			name = "DodgeIndicator";
			m_Text.color = Color.white;
			m_Text.text = "Miss";
			mDelay = aDelay;

			if (mDelay <= 0)
			{
				Debug.LogWarning("[UIHealthTextController] Delay to show damage is incorrect, we take the default!");
				mDelay = DEFAULT_DELAY;
			}
			else
			{
				mDelay = aDelay;
			}

			StartCoroutine(LerpFloating());
		}
	}

	public void ShowNoDamage(float aDelay)
	{
		if (m_Text)
		{
			name = "NoDamageIndicator";
			m_Text.color = Color.white;
			m_Text.text = "0";
			mDelay = aDelay;

			if (mDelay <= 0)
			{
				Debug.LogWarning("[UIHealthTextController] Delay to show damage is incorrect, we take the default!");
				mDelay = DEFAULT_DELAY;
			}
			else
			{
				mDelay = aDelay;
			}

			StartCoroutine(LerpFloating());
		}
	}
}
