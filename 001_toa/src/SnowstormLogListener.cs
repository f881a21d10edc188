/*
 * Forwards the shared Log output to the Unity console while this component is enabled, prefixing
 * each message and choosing the console call by severity.
 */
using allalor.common.log;
using allalor.common.log.listeners;
using UnityEngine;

public class SnowstormLogListener : UnityEngine.MonoBehaviour {
  [TooltipAttribute("The minimum level of the logs to display. It is recommended to use DEBUG for dev builds and ERROR for release builds.")]
  public allalor.common.log.LogLevel minimumLevel = LogLevel.DEBUG;
  
  void OnDisable() {
    Log.Trace("Disabling Unity logging");
    
    // This runs before removal, while this listener is still registered.
    Log.RemoveListener<ListenerImplementation>();
  }

  void OnEnable() {
    Log.AddListener<ListenerImplementation>();
    // Sets the level on the static Log, not on this listener alone.
    Log.Level = minimumLevel;
    Log.Trace(string.Format("Unity logging enabled with level '{0}'", minimumLevel));
  }

  private class ListenerImplementation : LogListener{
    public ListenerImplementation() {
    }

    public override void Write(string message, allalor.common.log.LogLevel level) {
      message = "Snowstorm - " + message;

      // FATAL shares the error call with ERROR, and every other level, DEBUG included, goes to
      // plain Debug.Log.
      switch (level) {
        case LogLevel.FATAL:
        case LogLevel.ERROR: 
          Debug.LogError(message);
          break;
        case LogLevel.WARN:
          Debug.LogWarning(message);
          break;
        default:
          Debug.Log(message);
          break;
      }
    }
  }
}
