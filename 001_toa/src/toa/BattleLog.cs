/*
 * Keeps an on-screen battle log drawn with Unity's immediate-mode GUI. Gameplay code reaches the
 * scene's component through Logger and adds rich-text lines with LogBattle or AddBuff. While the
 * log is visible, OnGUI draws those lines in a window placed by m_Alignement, with a row of
 * buttons below them to clear, hide, slow down or pause the game. F2 toggles visibility and
 * ForceShow turns it on.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace toa {
	public class BattleLog : MonoBehaviour {
		public enum Alignement
		{
			TOP_RIGHT,
			TOP_MIDDLE,
			BOTTOM_RIGHT,
			BOTTOM_MIDDLE
		};

		[SerializeField]
		private bool m_Visible;

		[SerializeField]
		private Alignement m_Alignement;

		private List<string> mLogEntries;
		private Rect mWindowBound;
		private Vector2 mScrollPos;
		private static BattleLog _instance;
		private Texture2D mBlankTexture;
		private bool mSlowMotion;
		private bool mPause;

		/// <summary>
		/// Finds a scene object named "BattleLog" on first use and caches its component. It returns
		/// null if there is no such object, so callers must check before logging.
		/// </summary>
		public static BattleLog Logger {
			get {
				if (_instance == null) {
					GameObject lLogger = GameObject.Find("BattleLog");
					if (lLogger != null) {
						_instance = lLogger.GetComponent<BattleLog>();
					}
				}
				return _instance;
			}
		}

		public void Awake() {
			mLogEntries = new List<string> ();	
			mWindowBound = new Rect (0, 0, 150, 100);
			mBlankTexture = Resources.Load("Debug/blank") as Texture2D;
		}

		void ConsoleWindow(int windowID){
			ShowMessages();
			ShowButtons();
		}

		void ShowMessages(){
			mScrollPos = GUILayout.BeginScrollView(mScrollPos);
			foreach (string lLine in mLogEntries) {
				GUI.contentColor = Color.white;
				GUILayout.Label(lLine);
			}
			GUILayout.EndScrollView();
		}

		public void AddBuff(Actor aTarget, string aBuffName, float aDuration) {
			string lStr = string.Format("<b><color=lime>{0}</color> > <color=cyan>{1}</color> > <color=red>{2}</color> > <color=yellow>{3}</color></b>",
				aBuffName, "Buff", aTarget.ActorName + "(" + aTarget.UniqueID + ")", aDuration);
			mLogEntries.Add(lStr);
			// An infinite y makes the scroll view clamp to its end, so the newest entry stays in
			// view.
			mScrollPos.y = float.PositiveInfinity;
		}

		void ShowButtons(){
			GUILayout.BeginHorizontal();

			if (GUILayout.Button("Clear")) {
				mLogEntries.Clear();
			}

			if (GUILayout.Button("Hide")) {
				m_Visible = false;
			}

			// Slow motion and pause each read only their own flag, so pressing one overwrites the
			// timeScale the other set while both flags may stay on.
			if (GUILayout.Button("Toggle Slow Motion")) {
				if (mSlowMotion) {
					Time.timeScale = 1;
				} else {
					Time.timeScale = 0.2f;
				}
				mSlowMotion = !mSlowMotion;
			}

			if (GUILayout.Button("Toggle Pause")) {
				if (mPause) {
					Time.timeScale = 1;
				} else {
					Time.timeScale = 0;
				}
				mPause = !mPause;
			}

			GUILayout.EndHorizontal();
		}

		public void RemoveBuff(Actor mTarget, string v) {
		}

		void OnGUI(){
			if (m_Visible) {
				// TOP RIGHT
				if (m_Alignement == Alignement.TOP_RIGHT) {					
					// On a 1920x1080 screen this gives width 960, height 360 and x 1920 - 960 =
					// 960, so the window sits at the top right.
					mWindowBound.width = Screen.width / 2f;
					mWindowBound.height = Screen.height / 3f;
					mWindowBound.x = Screen.width - mWindowBound.width;
					mWindowBound.y = 0;
				}
				else if (m_Alignement == Alignement.TOP_MIDDLE) { // TOP MIDDLE
					mWindowBound.width = Screen.width / 2f;
					mWindowBound.height = Screen.height / 3f;
					mWindowBound.x = Screen.width / 2f - mWindowBound.width / 2f;
					mWindowBound.y = 0;
				}
				else if (m_Alignement == Alignement.BOTTOM_RIGHT) { // BOTTOM RIGHT
					mWindowBound.width = Screen.width / 2f;
					mWindowBound.height = Screen.height / 3f;
					mWindowBound.x = Screen.width - mWindowBound.width;
					mWindowBound.y = Screen.height - mWindowBound.height;
				}
				else if(m_Alignement == Alignement.BOTTOM_MIDDLE) { // BOTTOM MIDDLE
					mWindowBound.width = Screen.width / 2f;
					// Bottom-middle is only a quarter of the screen high: at 1080 tall that is
					// 270, so y = 810.
					mWindowBound.height = Screen.height / 4f;
					mWindowBound.x = Screen.width / 2f - mWindowBound.width / 2f;
					mWindowBound.y = Screen.height - mWindowBound.height;
				}

				GUIStyle mStyle = new GUIStyle();
				mStyle.normal.background = mBlankTexture;

				// 123456 is a fixed window ID, and the blank texture serves as both the title
				// content and the background.
				GUILayout.Window(123456, mWindowBound, ConsoleWindow, mBlankTexture, mStyle);
			}
		}

		public void ForceShow() {
			m_Visible = true;
		}

		public void LogBattle(string aSourceInfo, float aAmount) {
			string[] lSplit = aSourceInfo.Split(';');
			// The source info must hold exactly three ';'-separated parts, or it is dropped. The
			// second and third parts are written in swapped order, so "A;B;C" logs A > C > B
			// followed by the amount.
			if (lSplit.Length == 3) {
				// The stamp holds only the current second and millisecond, for example "[7:45]".
				string lTime = string.Format("{0}:{1}", DateTime.Now.Second, DateTime.Now.Millisecond);
				string lStr = string.Format("[{0}] <b><color=lime>{1}</color> > <color=cyan>{2}</color> > <color=red>{3}</color> > <color=yellow>{4}</color></b>",
					lTime, lSplit[0], lSplit[2], lSplit[1], aAmount);
				mLogEntries.Add(lStr);
				mScrollPos.y = float.PositiveInfinity;
			}
		}

		public void Update() {
			if (Input.GetKeyDown(KeyCode.F2)) {
				m_Visible = !m_Visible;
			}
		}
	}
}
