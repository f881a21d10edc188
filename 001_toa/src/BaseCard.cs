using com.garrarel.snowstorm.toa.module.card.component.data;
using FrimaEngine;
using I2.Loc;
using TMPro;
using toa;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The face of a card: its template and level, the canvas with its texts and picture, the card
/// animator (Normal, Replaced, Disabled, Empty, Maxed, Unknown states), the glow animator and the
/// essence countdown shown while the player cannot pay for it.
/// </summary>
public abstract class BaseCard : UnityBehaviour
{
    [SerializeField]
    private GameObject m_Canva;
    [SerializeField]
    private Animator m_CardAnimator;
    [SerializeField]
    private Animator m_GlowAnimator;
    /// <summary>
    /// How far up a glowing (playable) card is lifted.
    /// </summary>
    [SerializeField]
    private float m_GlowingCardYTranslation = 0.2f;
    [SerializeField]
    private GameObject m_Countdown;
    [SerializeField]
    private TextMeshProUGUI m_TextCountdown;

    [SerializeField]
    private TextMeshProUGUI m_Name;
    [SerializeField]
    private TextMeshProUGUI m_Cost;
    [SerializeField]
    private TextMeshProUGUI m_Level;
    [SerializeField]
    private TextMeshProUGUI m_Description;
    [SerializeField]
    private Image m_Picture;

    public GameObject Canva
    {
        get { return m_Canva; }
    }

    /// <summary>
    /// Essence cost, from the template.
    /// </summary>
    public int Cost { get; private set; }

    public TCard Info { get; private set; }

    /// <summary>
    /// Whether the player may drag the card out to play it.
    /// </summary>
    public bool IsDragable { get; set; }

    public int Level { get; private set; }

    /// <summary>
    /// The spell a spell card casts; null for a creature card.
    /// </summary>
    public SpellTemplate SpellTemplate { get; private set; }

    protected Animator CardAnimator
    {
        get { return m_CardAnimator; }
    }

    protected GameObject Countdown
    {
        get { return m_Countdown; }
    }

    protected Animator GlowAnimator
    {
        get { return m_GlowAnimator; }
    }

    protected float GlowingCardYTranslation
    {
        get { return m_GlowingCardYTranslation; }
    }

    protected TextMeshProUGUI TextCountdown
    {
        get { return m_TextCountdown; }
    }

    /// <summary>
    /// Takes the card's data and draws its face: localized name and description, cost, level as
    /// on the thumbnails ("&lt;label&gt; 3"), and the picture (the "_SD" variant on low
    /// resolutions). The countdown starts hidden.
    /// </summary>
    public void InitializeDisplay(TCard aCardTemplate, bool aIsDragable, int aLevel)
    {
        Info = aCardTemplate;
        Level = aLevel;
        Cost = aCardTemplate.cost;
        IsDragable = aIsDragable;
        SpellTemplate = null;
        if ((ECardType)aCardTemplate.cardType == ECardType.Spell)
        {
            SpellTemplate = MonoSingleton<DataManager>.Instance.GetSpellTemplate(aCardTemplate.targetTemplateId);
        }

        if (m_Name)
        {
            m_Name.text = ScriptLocalization.Get(aCardTemplate.nameLocId);
        }
        if (m_Description)
        {
            m_Description.text = ScriptLocalization.Get(aCardTemplate.descLocId);
        }
        if (m_Cost)
        {
            m_Cost.text = aCardTemplate.cost.ToString();
        }
        if (m_Level)
        {
            m_Level.text = string.Format("{0} {1}", ScriptLocalization.Get("UI/CARD/LEVEL"), aLevel);
        }
        if (m_Picture)
        {
            string tPictureName = "Sprites/CardPicture/" + aCardTemplate.pictureResourceName;
            if (ResolutionManager.BestResolutionIndex >= 1)
            {
                tPictureName += "_SD";
            }
            m_Picture.sprite = Resources.Load<Sprite>(tPictureName);
        }

        if (m_Countdown)
        {
            m_Countdown.SetActive(false);
        }
        if (m_TextCountdown)
        {
            m_TextCountdown.gameObject.SetActive(false);
        }
    }
}
