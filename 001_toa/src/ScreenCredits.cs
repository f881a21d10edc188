/*
 * Builds a scrolling credits list from a JSON resource, scrolls it upward and then hides the
 * credits popup. Start runs the LoadScreenCredits coroutine. It instantiates logo, title and name
 * prefabs under m_Container and stacks them downward by a running height. It records every
 * instance in mInstances. When layout ends it sets the scroll distance and destination and turns
 * on m_isScrolling, and FixedUpdate then moves the container each step and closes the popup when
 * the scroll completes. OnDestroy destroys the recorded instances.
 */
using System.Collections;
using System.IO;
using FrimaEngine;
using SimpleJSON;
using toa;
using UnityEngine;
using UnityEngine.UI;

public class ScreenCredits : UIScreen
{
    [SerializeField] [Header("Spacing around the logos:")] private SpacingInfo m_LogoSpacing;
    public RectTransform  m_StartingPoint;
    [SerializeField] private GameObject     m_AudioLogo;
    [SerializeField] private RectTransform  m_Container;
    [SerializeField] private GameObject     m_FMCLogo;
    [SerializeField] private GameObject     m_GameLogo;
    /// <summary>
    /// End point of the scroll, set once layout finishes to (0, m_InterpolationLength, 0) in the
    /// container's local space.
    /// </summary>
    private Vector3                         mDestination;
    [SerializeField] [Header("Spacing between the names:")] private SpacingInfo m_NameSpacing;

    [SerializeField] private GameObject m_NameCredits;

    /// <summary>
    /// Total scroll distance: content height plus screen height. It is also the divisor that turns
    /// elapsed scroll into a 0–1 fraction.
    /// </summary>
    private float                                      m_InterpolationLength;
    [SerializeField] private float                     m_LogoScale       = 1.0f;
    /// <summary>
    /// Becomes true only after the coroutine has laid out every entry, so FixedUpdate does nothing
    /// until then.
    /// </summary>
    private bool                                       m_isScrolling;
    [SerializeField] private float                     m_ScrollingSpeed  = 2.0f;
    [SerializeField] [Header("Spacing between sections:")] private SpacingInfo m_SectionSpacing;

    [SerializeField] private GameObject m_TitleCredits;

    [SerializeField] [Header("Spacing between sections:")] private SpacingInfo m_TeamSpacing;

    [SerializeField] private GameObject m_TeamTitle;

    [SerializeField] [Header("Spacing around each titles:")] private SpacingInfo m_TitleSpacing;
    [SerializeField] private GameObject         m_UnityLogo;
    /// <summary>
    /// Set when loading starts, so the frames spent in the coroutine's yields count toward scroll
    /// time.
    /// </summary>
    private          float                      mStartTime;
    /// <summary>
    /// Every object instantiated for the credits, kept so OnDestroy can destroy them.
    /// </summary>
    private          System.Collections.Generic.List<GameObject> mInstances;

    #region Screen Methods

    public void OnClosePopup()
    {
        MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_Credits);
    }

    private void FixedUpdate()
    {
        if (m_isScrolling)
        {
            // Elapsed seconds times speed, e.g. 520 s at speed 2 gives 1040, which with a length
            // of 2080 is a fraction of 0.5.
            float tTimeInterpolation = (Time.time - mStartTime)*m_ScrollingSpeed;
            float tInterpolation     = tTimeInterpolation / m_InterpolationLength;
            m_Container.transform.localPosition = Vector3.Lerp(m_StartingPoint.transform.localPosition, mDestination, tInterpolation);

            // Compares the unclamped distance, and Vector3.Lerp already clamps the fraction at 1,
            // so on this last step the container sits at mDestination before the popup is hidden.
            if (tTimeInterpolation >= m_InterpolationLength)
            {
                m_isScrolling = false;
                OnClosePopup();
            }
        }
    }

    /// <summary>
    /// Declared with new to hide the base OnDestroy, so it calls base.OnDestroy itself before
    /// destroying every credit instance.
    /// </summary>
    protected new void OnDestroy()
    {
        base.OnDestroy();
        for (int i = 0; i < mInstances.Count; i++)
        {
            Destroy(mInstances[i]);
        }
        mInstances.Clear();
    }

    private void Start()
    {
        StartCoroutine(LoadScreenCredits());
    }

    private IEnumerator LoadScreenCredits()
    {
        mInstances = new System.Collections.Generic.List<GameObject>();
        mStartTime = Time.time;

        float tHeight = 0.0f;
        // Yields one frame before loading and another after parsing, spreading the work over
        // frames.
        yield return null;

        // Credit data
        TextAsset CreditData = (TextAsset) Resources.Load("Credits/CreditsData");
        JSONNode root = JSON.Parse(CreditData.text);

        // Each group has an optional Logo path and a Sections array. Each section has an optional
        // Title key and a Names array of objects with a Name field.
        JSONNode jsonGroups = root["Group"];
        yield return null;

        //Logos, Category, Title, Names
        for (int iGroup = 0; iGroup < jsonGroups.Count; iGroup++)
        {
            JSONNode jsonGroup = jsonGroups[iGroup];

            if (!string.IsNullOrEmpty(jsonGroup["Logo"].Value))
            {
                // Only the file name without extension selects a prefab, so a value ending in
                // AudioLogo.png picks m_AudioLogo. An unknown name adds no logo and no logo
                // spacing.
                string logoFileName = Path.GetFileNameWithoutExtension(jsonGroup["Logo"].Value);
                GameObject logo = null;
                switch (logoFileName)
                {
                    case "GameLogo":
                        logo = m_GameLogo;
                        break;
                    case "AudioLogo":
                        logo = m_AudioLogo;
                        break;
                    case "FMCLogo":
                        logo = m_FMCLogo;
                        break;
                    case "UnityLogo":
                        logo = m_UnityLogo;
                        break;
                    default:
                        logo = null;
                        break;
                }

                if (logo != null)
                {
                    // Worked stacking: with Before 20, a 100-high image, scale 1 and After 20, the
                    // logo is placed at y = -20 and the running height ends at 140.
                    tHeight += m_LogoSpacing.m_Before;

                    GameObject LogoObj = Instantiate(logo) as GameObject;
                    LogoObj.transform.SetParent(m_Container);
                    LogoObj.transform.localScale    = new Vector3(m_LogoScale, m_LogoScale, m_LogoScale);
                    LogoObj.transform.localPosition = new Vector3(0, -tHeight, 0);
                    mInstances.Add(LogoObj);
                    // Height comes from the Image rect times m_LogoScale, so a scaled logo
                    // reserves its scaled size.
                    tHeight += LogoObj.GetComponent<Image>().rectTransform.rect.height * m_LogoScale ;

                    tHeight += m_LogoSpacing.m_After;
                }
            }

            JSONNode jsonSections = jsonGroup["Sections"];
            for (int iSection = 0; iSection < jsonSections.Count; iSection++)
            {
                // Section spacing is added even when the section has neither a title nor names.
                tHeight += m_SectionSpacing.m_Before;

                JSONNode jsonNames = jsonSections[iSection]["Names"];
                if (!string.IsNullOrEmpty(jsonSections[iSection]["Title"].Value))
                {
                    // Get text from the key
                    string title = I2.Loc.ScriptLocalization.Get(jsonSections[iSection]["Title"].Value);
                    // Instanciate title with good prefab
                    bool isTeam = jsonNames.Count <= 0; // If only title, then it's a "Team"
                    GameObject creditTitle;
                    if (!isTeam)
                    {
                        tHeight += m_TitleSpacing.m_Before;
                        creditTitle = Instantiate(m_TitleCredits) as GameObject;
                    }
                    else
                    {
                        tHeight += m_TeamSpacing.m_Before;
                        creditTitle = Instantiate(m_TeamTitle) as GameObject;
                    }

                    // Write text and position it.
                    creditTitle.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = title;
                    creditTitle.transform.SetParent(m_Container);
                    // The text is set first, so the preferred height added below measures the
                    // localized title. The entry is positioned at the running height before that
                    // height is added.
                    creditTitle.transform.localPosition = new Vector3(0, -tHeight, 0);
                    creditTitle.transform.localScale = new Vector3(1, 1, 1);
                    mInstances.Add(creditTitle);
                    tHeight += creditTitle.GetComponentInChildren<TMPro.TextMeshProUGUI>().preferredHeight;

                    if (isTeam)
                    {
                        tHeight += m_TeamSpacing.m_After;
                    }
                    else
                    {
                        tHeight += m_TitleSpacing.m_After;
                    }
                }

                // -- NAMES --
                for (int iName = 0; iName < jsonNames.Count; iName++)
                {
                    // Entries with an empty Name are skipped entirely, including their spacing.
                    if (!string.IsNullOrEmpty(jsonNames[iName]["Name"].Value))
                    {
                        tHeight += m_NameSpacing.m_Before;

                        string name = jsonNames[iName]["Name"].Value;
                        GameObject creditName = Instantiate(m_NameCredits) as GameObject;
                        creditName.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = name;
                        creditName.transform.SetParent(m_Container);
                        creditName.transform.localPosition = new Vector3(0, -tHeight, 0);
                        creditName.transform.localScale = new Vector3(1, 1, 1);
                        mInstances.Add(creditName);
                        tHeight += creditName.GetComponentInChildren<TMPro.TextMeshProUGUI>().preferredHeight;
                        tHeight += m_NameSpacing.m_After;
                    }
                }

                tHeight += m_SectionSpacing.m_After;
            }
        }

        // Resizes the container to the full stacked height while keeping its width.
        m_Container.sizeDelta = new Vector2(m_Container.rect.width, tHeight);
        // Content 1000 high on a 1080-pixel screen gives a distance of 2080, which at speed 2 ends
        // the scroll after 1040 s.
        m_InterpolationLength = tHeight + Screen.height;
        mDestination = new Vector3(0, m_InterpolationLength, 0);

        m_isScrolling = true;
    }

    #endregion

    /// <summary>
    /// Space added before (m_Before) and after (m_After) one kind of entry, in container units, set
    /// in the Inspector.
    /// </summary>
    [System.Serializable]
    private struct SpacingInfo
    {
        public float m_After;
        public float m_Before;
    }
}
