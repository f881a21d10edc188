using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Image of the Igloo UI kit: a sprite chosen by name from Resources.</summary>
public class ImageIgloo : Image
{
    [SerializeField]
    private string m_SpriteName;

    /// <summary>Name of the shown sprite; setting it loads the sprite.</summary>
    public string SpriteName
    {
        get { return m_SpriteName; }
        set { ChangeSprite(value); }
    }

    /// <summary>Shows the sprite of that name (Resources.Load; a blank placeholder when absent).</summary>
    public void ChangeSprite(string aSpriteName)
    {
        m_SpriteName = aSpriteName;
        sprite = string.IsNullOrEmpty(aSpriteName) ? null : Resources.Load<Sprite>(aSpriteName);
    }
}

/// <summary>Button of the Igloo UI kit.</summary>
public class ButtonIgloo : Button
{
}

/// <summary>Toggle of the Igloo UI kit: an on/off state that a click flips; each change, from a click or from code, runs its handlers (as a Unity toggle).</summary>
public class ToggleIgloo : Selectable, UnityEngine.EventSystems.IPointerClickHandler
{
    [SerializeField]
    private bool m_IsOn;

    [SerializeField]
    private UnityEngine.Events.UnityEvent m_OnValueChanged = new UnityEngine.Events.UnityEvent();

    public UnityEngine.Events.UnityEvent onValueChanged
    {
        get { return m_OnValueChanged; }
    }

    public void OnPointerClick(UnityEngine.EventSystems.PointerEventData aEventData)
    {
        if (IsInteractable())
        {
            isOn = !m_IsOn;
        }
    }

    public bool isOn
    {
        get { return m_IsOn; }
        set
        {
            if (m_IsOn != value)
            {
                m_IsOn = value;
                m_OnValueChanged.Invoke();
            }
        }
    }
}

/// <summary>Small engine helpers of the maker's framework.</summary>
public static class UnityUtils
{
    /// <summary>-1, 0 or 1 as a is below, within aEpsilon of, or above b.</summary>
    public static int CompareFloat(float a, float b, float aEpsilon = 0.00001f)
    {
        float difference = a - b;
        if (difference > aEpsilon)
        {
            return 1;
        }
        if (difference < -aEpsilon)
        {
            return -1;
        }
        return 0;
    }

    /// <summary>Sets the layer of the object and all its descendants.</summary>
    public static void SetLayer(GameObject aGameObject, int aLayer)
    {
        if (aGameObject == null)
        {
            return;
        }
        aGameObject.layer = aLayer;
        foreach (Transform child in aGameObject.transform)
        {
            SetLayer(child.gameObject, aLayer);
        }
    }

    /// <summary>The object's T component, added when it has none.</summary>
    public static T GetComponentSafe<T>(GameObject aGameObject) where T : Component
    {
        T component = aGameObject.GetComponent<T>();
        if (component == null)
        {
            component = aGameObject.AddComponent<T>();
        }
        return component;
    }

    public static int Clamp(int aValue, int aMin, int aMax)
    {
        if (aValue < aMin)
        {
            return aMin;
        }
        return aValue > aMax ? aMax : aValue;
    }

    /// <summary>Sets the bool, then waits (a frame) for the animator to take the transition.</summary>
    public static IEnumerator SetBoolAnimator(Animator aAnimator, string aName, bool aValue)
    {
        if (aAnimator == null)
        {
            yield break;
        }
        aAnimator.SetBool(aName, aValue);
        yield return null;
        while (aAnimator != null && aAnimator.IsInTransition(0))
        {
            yield return null;
        }
    }

    /// <summary>Clears the editor console: nothing to clear headless.</summary>
    public static void ClearConsole()
    {
    }
}
