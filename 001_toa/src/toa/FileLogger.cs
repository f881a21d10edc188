/*
 * Appends trace lines and Unity errors and exceptions to a file under the persistent data path.
 * The first instance to wake becomes the static instance and opens the writer, and any later
 * instance returns early. Trace is the static entry point and does nothing until an instance
 * exists.
 */
using UnityEngine;
using System;
using System.IO;

namespace toa {
	public class FileLogger : MonoBehaviour {
		[SerializeField]
		private string m_Path;

		[SerializeField]
		private bool m_AddTimeStamp;

		// static instance
		private static FileLogger mInstance;
		public static FileLogger Instance{
			get{
				return mInstance;
			}
		}

		public void Awake () {
			if (mInstance != null) {
				return;
			}
			
			// make our singleton stuff
			mInstance = this;

			// The callback is registered before the writer opens; until then, Write skips output
			// because the stream is null.
			Application.logMessageReceived += new Application.LogCallback (OnLogMessageReceived);

			// Opening file for writing
			mOutputStream = new StreamWriter (Application.persistentDataPath + "/" + m_Path, true);
			
			Write ("Starting Application - RELEASE");
		}
		
		// Use this for initialization
		public void Start () {
						
		}
		
		public void OnDestory () {
			if (mOutputStream != null) {
				mOutputStream.Close ();
				mOutputStream = null;
			}
		}
		
		// --------------------------------------------------------------
		//	private
		// --------------------------------------------------------------
		private StreamWriter mOutputStream = null;
		
		private void Write(string message) {
			if (m_AddTimeStamp) {
				DateTime __time = DateTime.Now;
				// The prefix is month/day/year followed by a 24-hour time with no leading zero on
				// the hour.
				message = string.Format ("[{0:MM/dd/yyyy H:mm:ss}] {1}", __time, message);
			}
			
			if (mOutputStream != null) {
				mOutputStream.WriteLine(message);
				// Flushing after each line keeps the file current even if the application stops
				// abruptly.
				mOutputStream.Flush ();
			}
		}
		
		public static void Trace(string Message) {
			if (Instance != null) {
				Instance.Write (Message);
			}
		}

	
		void OnLogMessageReceived(string aMessage, string aStackTrace, LogType aLogType) {
			if (aLogType == LogType.Exception || aLogType == LogType.Error) {
				Trace ("ERROR - " + aMessage);
				Trace ("STACK - " + aStackTrace);
			}
		}


	}
}
