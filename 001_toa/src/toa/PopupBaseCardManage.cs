/*
 * Shows one card in a popup with its faction theme, rarity, level and an animated stack of copies,
 * and leaves the action to a subclass. The screen manager is expected to call InitInfos with an
 * SCardInfo before Start, because Start reads mCardInfo to pick the theme, the rarity, the level
 * and whether to show a stack. Start then builds one card display per root and calls OnStart last,
 * so the subclass sees a filled display list. The sell helpers set Animator bools and start a
 * coroutine that polls the Animator each frame. That coroutine clears mIsSellAnimPlaying once the
 * target state is reached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.garrarel.snowstorm.toa.module.card.component;
using com.garrarel.snowstorm.toa.module.card.component.data;
using allalor.common.patterns;
using FrimaEngine;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace toa
{
	public abstract class PopupBaseCardManage : ToaUIScreen
	{
		/// <summary>
		/// These are compared with CardRarity.order, not with the rarity id: starter 0, common 1,
		/// rare 2, epic 3, legendary 4.
		/// </summary>
		private const int RARITY_COMMON    = 1;
		private const int RARITY_EPIC      = 3;
		private const int RARITY_LEGENDARY = 4;
		private const int RARITY_RARE      = 2;
		private const int RARITY_STARTER   = 0;
		/// <summary>
		/// This level is shown when there is no owned card instance (mCCard is null), so a
		/// template-only preview reads "Lv1".
		/// </summary>
		private const int TEMPLATE_CARD_LEVEL = 1;
		[SerializeField] private ButtonIgloo m_Button;
		[SerializeField] private TextMeshProUGUI m_ButtonAmount;
		/// <summary>
		/// CreateCardVisual instantiates one card prefab under each root, so the display list lines
		/// up with this list by index.
		/// </summary>
		[SerializeField] private List<GameObject> m_CardRootList;
		[SerializeField] private Color m_ColorSelrofen;
		[SerializeField] private Color m_ColorNethereld;
		[SerializeField] private Color m_ColorRarityCommon;
		[SerializeField] private Color m_ColorRarityEpic;
		[SerializeField] private Color m_ColorRarityLegendary;
		[SerializeField] private Color m_ColorRarityRare;
		[SerializeField] private Color m_ColorSeedonia;
		[SerializeField] private TextMeshProUGUI m_LevelText;
		[SerializeField] private ProgressIncrement m_RarityStar;
		[SerializeField] private TextMeshProUGUI m_RarityText;
		[SerializeField] private Animator m_StackAnimator;
		/// <summary>
		/// Every image here is tinted with the faction color picked in SetTheme.
		/// </summary>
		[SerializeField] private List<ImageIgloo> m_ThemeAssetList;
		[SerializeField] private ImageIgloo m_ThemeBannerSide;
		[SerializeField] private ImageIgloo m_ThemeBannerTop;
		[SerializeField] private ImageIgloo m_ThemeCardThickness;
		private SCardInfo mCardInfo;
		/// <summary>
		/// Set when a Sell* call starts a transition and cleared by its coroutine when the Animator
		/// reaches the target state; if the required starting state is missing, the flag never
		/// changes.
		/// </summary>
		private bool mIsSellAnimPlaying;
		/// <summary>
		/// Filled only by CreateCardVisual; UpdateCardVisual reinitializes every entry in place.
		/// </summary>
		protected List<CardDisplayData> mCardDisplayDataList = new List<CardDisplayData>();
		public SCardInfo CardInfo { get { return this.mCardInfo; } }
		public bool IsSellAnimPlaying { get { return this.mIsSellAnimPlaying; } }
		public virtual void Awake ()
		{
			this.ShowStack (false);
			MonoSingleton<EventManager>.Instance.Dispatch (EGlobalEvent.OnCurrencyPopupOpened, new object[0]);
		}

		/// <summary>
		/// Unboxing throws InvalidCastException unless the argument is a boxed SCardInfo.
		/// </summary>
		public override void InitInfos (object aCCard)
		{
			this.mCardInfo = (SCardInfo)aCCard;
		}

		protected override void Start ()
		{
			// The faction id is cast straight to EFaction; values other than the three handled
			// factions leave the theme sprites and colors as they are.
			this.SetTheme ((EFaction)this.mCardInfo.mCardTemplate.faction);
			CardRarity tCardRarity = MonoSingleton<DataManager>.Instance.GetCardRarity (this.mCardInfo.mCardTemplate.rarity);
			this.SetRarity (tCardRarity);
			this.UpdateCardLevel ();
			// A null mCCard means a template-only view, so it always shows a single card; an owned
			// card shows the stack only when it has two or more copies, e.g. quantity 2 gives
			// "Multi" and quantity 1 gives "Single".
			if (null != this.mCardInfo.mCCard) {
				this.ShowStack ((this.mCardInfo.mCCard.Quantity > 1));
			} else {
				this.ShowStack (false);
			}
			this.CreateCardVisual ();
			// This runs after CreateCardVisual, so a subclass can use mCardDisplayDataList from
			// OnStart.
			this.OnStart ();
		}
		protected abstract void OnStart();
		protected void EnableButton (bool aIsEnable)
		{
			this.m_Button.interactable = aIsEnable;
		}
		protected bool IsButtonEnable ()
		{
			return this.m_Button.interactable;
		}
		protected bool IsCardLevelMaxed ()
		{
			// False when the card is not owned; otherwise compares the card level with the global
			// card-level cap.
			return (null != this.mCardInfo.mCCard && this.mCardInfo.mCCard.Level >= MonoSingleton<ParameterManager>.Instance.GetFilterCardLevelMax ());
		}
		protected bool IsCardPlayerLevelMaxed ()
		{
			// Here the limit is the player's level, e.g. a level 5 card with a level 5 player
			// counts as maxed.
			return (null != this.mCardInfo.mCCard && this.mCardInfo.mCCard.Level >= MonoSingleton<DataManager>.Instance.GetPlayerLevel ().Level);
		}
		protected bool IsCardStarter ()
		{
			CardRarity tCardRarity = MonoSingleton<DataManager>.Instance.GetCardRarity (this.mCardInfo.mCardTemplate.rarity);
			return (tCardRarity.order == RARITY_STARTER);
		}
		/// <summary>
		/// mCCard may be null; every reader checks it before using Level or Quantity.
		/// </summary>
		public struct SCardInfo
		{
			public TCard mCardTemplate;
			public CCard mCCard;
			public bool mIsShowOnlyFlavorText;
		}
		/// <summary>
		/// This acts only while the stack is in "Multi" and plays a sell that leaves more than one
		/// copy; in any other state nothing happens.
		/// </summary>
		protected void SellToMulti ()
		{
			if (this.m_StackAnimator.isInitialized) {
				if (this.m_StackAnimator.GetCurrentAnimatorStateInfo (0).IsName ("Multi")) {
					this.mIsSellAnimPlaying = true;
					this.m_StackAnimator.SetBool ("Sell2Multi", true);
					this.m_StackAnimator.SetBool ("Sell2Single", false);
					this.m_StackAnimator.SetBool ("Sell2None", false);
					StartCoroutine (this.CoroutineCheckSellToMultiDone ());
				}
			}
		}
		/// <summary>
		/// This acts only from "Single", for selling the last copy.
		/// </summary>
		protected void SellToNone ()
		{
			if (this.m_StackAnimator.isInitialized) {
				if (this.m_StackAnimator.GetCurrentAnimatorStateInfo (0).IsName ("Single")) {
					this.mIsSellAnimPlaying = true;
					this.m_StackAnimator.SetBool ("Sell2Multi", false);
					this.m_StackAnimator.SetBool ("Sell2Single", false);
					this.m_StackAnimator.SetBool ("Sell2None", true);
					StartCoroutine (this.CoroutineCheckSellToNoneDone ());
				}
			}
		}
		/// <summary>
		/// This goes from "Multi" to "Single", for a sell that leaves exactly one copy.
		/// </summary>
		protected void SellToSingle ()
		{
			if (this.m_StackAnimator.isInitialized) {
				if (this.m_StackAnimator.GetCurrentAnimatorStateInfo (0).IsName ("Multi")) {
					this.mIsSellAnimPlaying = true;
					this.m_StackAnimator.SetBool ("Sell2Multi", false);
					this.m_StackAnimator.SetBool ("Sell2Single", true);
					this.m_StackAnimator.SetBool ("Sell2None", false);
					StartCoroutine (this.CoroutineCheckSellToSingleDone ());
				}
			}
		}
		protected void SetAmountText (int aTextAmount, string aPrefix = "", string aSuffix = "")
		{
			LocUtils.FormatDigitSeparation (this.m_ButtonAmount, aTextAmount, aPrefix, aSuffix);
		}
		protected void SetLevel (int aLevel)
		{
			// The localized "Lv" prefix is joined directly to the number, with no separator added
			// here.
			this.m_LevelText.text = ScriptLocalization.Get ("UI/GENERIC/Lv") + aLevel;
		}
		protected void SetRarity (CardRarity aRarity)
		{
			this.m_RarityStar.SetProgress (aRarity.order);
			this.m_RarityText.text = ScriptLocalization.Get (aRarity.locId);
			// Starter and common share the common color; an order outside 0–4 leaves the text
			// color unchanged.
			switch (aRarity.order) {
			case RARITY_STARTER:
			case RARITY_COMMON:
				this.m_RarityText.color = this.m_ColorRarityCommon;
				break;
			case RARITY_RARE:
				this.m_RarityText.color = this.m_ColorRarityRare;
				break;
			case RARITY_EPIC:
				this.m_RarityText.color = this.m_ColorRarityEpic;
				break;
			case RARITY_LEGENDARY:
				this.m_RarityText.color = this.m_ColorRarityLegendary;
				break;
			}
		}
		protected void SetTheme (EFaction aFaction)
		{
			switch (aFaction) {
			case EFaction.Selrofen:
				this.m_ThemeBannerSide.ChangeSprite ("UI_IMG_BannerSide_Selrofen");
				this.m_ThemeBannerTop.ChangeSprite ("UI_IMG_BannerTop_Selrofen");
				this.m_ThemeCardThickness.ChangeSprite ("UI_IMG_CardThickness_Selrofen");
				this.ApplyColorOnImageList (this.m_ColorSelrofen);
				break;
			// Nature uses m_ColorSeedonia and Undead (below) uses m_ColorNethereld.
			case EFaction.Nature:
				this.m_ThemeBannerSide.ChangeSprite ("UI_IMG_BannerSide_Nature");
				this.m_ThemeBannerTop.ChangeSprite ("UI_IMG_BannerTop_Nature");
				this.m_ThemeCardThickness.ChangeSprite ("UI_IMG_CardThickness_Nature");
				this.ApplyColorOnImageList (this.m_ColorSeedonia);
				break;
			case EFaction.Undead:
				this.m_ThemeBannerSide.ChangeSprite ("UI_IMG_BannerSide_Undead");
				this.m_ThemeBannerTop.ChangeSprite ("UI_IMG_BannerTop_Undead");
				this.m_ThemeCardThickness.ChangeSprite ("UI_IMG_CardThickness_Undead");
				this.ApplyColorOnImageList (this.m_ColorNethereld);
				break;
			default:
				break;
			}
		}
		protected void UpdateCardLevel ()
		{
			CardRarity tCardRarity = MonoSingleton<DataManager>.Instance.GetCardRarity (this.mCardInfo.mCardTemplate.rarity);
			if (null != this.mCardInfo.mCCard) {
				// An owned starter card shows no level at all, while a non-owned template always
				// shows level 1, starter or not.
				if (tCardRarity.order > RARITY_STARTER) {
					this.SetLevel (this.mCardInfo.mCCard.Level);
				} else {
					this.m_LevelText.text = string.Empty;
				}
			} else {
				this.SetLevel (TEMPLATE_CARD_LEVEL);
			}
		}
		protected void UpdateCardVisual ()
		{
			for (int i = 0; i < this.mCardDisplayDataList.Count; i++) {
				
				if (null != this.mCardInfo.mCCard) {
					// An owned card is drawn at its real level; otherwise the template level
					// constant is used.
					this.mCardDisplayDataList [i].InitializeDisplay (this.mCardInfo.mCardTemplate, false, this.mCardInfo.mCCard.Level, false, false);
				} else {
					this.mCardDisplayDataList [i].InitializeDisplay (this.mCardInfo.mCardTemplate, false, TEMPLATE_CARD_LEVEL, false, false);
				}
			}
		}
		private void ApplyColorOnImageList (Color aColor)
		{
			for (int i = 0; i < this.m_ThemeAssetList.Count; i++) {
				this.m_ThemeAssetList [i].color = aColor;
			}
		}
		/// <summary>
		/// This waits in two phases. It first polls until "Sell2MultiDone" is reached, then drops
		/// the bool so the Animator can go back to "Multi". Only after "Multi" is reached again
		/// does the sell count as finished.
		/// </summary>
		private IEnumerator CoroutineCheckSellToMultiDone ()
		{
			bool tIsDone = false;
			while (!tIsDone) {
				AnimatorStateInfo tAnimatorState = this.m_StackAnimator.GetCurrentAnimatorStateInfo (0);
				if (tAnimatorState.IsName ("Sell2MultiDone")) {
					tIsDone = true;
				} else {
					yield return null;
				}
			}
			this.m_StackAnimator.SetBool ("Sell2Multi", false);
			while (!this.m_StackAnimator.GetCurrentAnimatorStateInfo (0).IsName ("Multi")) {
				yield return null;
			}
			this.mIsSellAnimPlaying = false;
		}
		private IEnumerator CoroutineCheckSellToNoneDone ()
		{
			// The bool is cleared only once "None" is reached; clearing it earlier could stop the
			// transition from firing.
			while (!this.m_StackAnimator.GetCurrentAnimatorStateInfo (0).IsName ("None")) {
				yield return null;
			}
			this.m_StackAnimator.SetBool ("Sell2None", false);
			this.mIsSellAnimPlaying = false;
		}
		private IEnumerator CoroutineCheckSellToSingleDone ()
		{
			// The sell counts as finished only when the Animator is back in "Single", then the
			// bool is cleared.
			while (!this.m_StackAnimator.GetCurrentAnimatorStateInfo (0).IsName ("Single")) {
				yield return null;
			}
			this.m_StackAnimator.SetBool ("Sell2Single", false);
			this.mIsSellAnimPlaying = false;
		}
		private void CreateCardVisual ()
		{
			// The list is emptied so that it holds exactly one entry per root after the loop.
			this.mCardDisplayDataList.Clear ();
			for (int i = 0; i < this.m_CardRootList.Count; i++) {
				GameObject tResource = Resources.Load<GameObject> (PrefabMap.GetValue (EPrefab.Card));
				GameObject tGameObject = Instantiate (tResource) as GameObject;
				CardDisplayData tCardDisplayData = tGameObject.GetComponent<CardDisplayData> ();
				// The card's canvas scale is reset before parenting so the card renders at the
				// root's scale.
				tCardDisplayData.GetCanva ().transform.localScale = Vector3.one;
				// SetParent keeps world position by default, so the local position and scale are
				// reset right after to sit exactly on the root.
				tGameObject.transform.SetParent (this.m_CardRootList [i].transform);
				tGameObject.transform.localPosition = Vector3.zero;
				tGameObject.transform.localScale = Vector3.one;
				this.mCardDisplayDataList.Add (tCardDisplayData);
			}
			this.UpdateCardVisual ();
		}
		private void ShowStack (bool aIsStacked)
		{
			// If the Animator is not initialized yet, for example during Awake, the trigger is
			// skipped and the Animator keeps its default state.
			if (this.m_StackAnimator.isInitialized) {
				if (aIsStacked) {
					this.m_StackAnimator.SetTrigger ("Multi");
				} else {
					this.m_StackAnimator.SetTrigger ("Single");
				}
			}
		}
	}
}
