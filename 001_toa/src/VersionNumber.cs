/*
 * Exposes the inspector-set application version through Version and, on start, clears the console
 * and moves a 500×20 rectangle 10 pixels in from the screen's bottom-left.
 */
using UnityEngine;

public class VersionNumber : MonoBehaviour
{
    [SerializeField]
    string m_ApplicationVersion;
    [SerializeField]
    int m_AndroidVersionCode;
    [SerializeField]
    string m_IOSVersion;


    Rect position = new Rect(0, 0, 500, 20);

    public string Version
    {
        get { return m_ApplicationVersion; }
    }

    void Start()
    {
        UnityUtils.ClearConsole();

        position.x = 10;
        position.y = Screen.height - position.height - 10;
    }

    void OnValidate()
    {

    }
}
