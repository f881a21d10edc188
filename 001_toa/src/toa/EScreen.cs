/*
 * Keys for every screen and popup. The values are implicit, so inserting a member renumbers every
 * member after it. The SCREEN_ prefix marks full screens and the POPUP_ prefix marks popups, which
 * ScreenMap pairs with their prefab and layer.
 */
namespace toa
{
    /// <summary>
    /// Screens and popups shown through the SceneManager; ScreenMap gives each one its prefab and layer.
    /// </summary>
    public enum EScreen
    {
        /// <summary>
        /// NONE means no screen. It is the zero value, so a field that is never set holds it.
        /// </summary>
        NONE,
        SCREEN_TitleLoading,
        SCREEN_Loading,
        SCREEN_MainMenu,
        SCREEN_Pve,
        SCREEN_Pvp,
        SCREEN_Battleground,
        SCREEN_BattleHud,
        SCREEN_Cards,
        SCREEN_Dev,
        SCREEN_Gacha,
        POPUP_TextPrompt,
        POPUP_TextPromptLoading,
        POPUP_FactionSelection,
        POPUP_DeckSelection,
        POPUP_Matchmaking,
        POPUP_StartingHand,
        POPUP_Pause,
        POPUP_TutorialBattle,
        POPUP_PveVictory,
        POPUP_PveDefeat,
        POPUP_PvpVictory,
        POPUP_PvpDefeat,
        POPUP_CardPveReward,
        POPUP_LevelUp,
        POPUP_GachaReward,
        POPUP_CurrencyStore,
        POPUP_NotEnoughHC,
        POPUP_NotEnoughSC,
        POPUP_Energy,
        POPUP_Settings,
        POPUP_Credits,
        POPUP_Cheat,
        POPUP_Filters,
        POPUP_CardSell,
        POPUP_CardTrain,
        POPUP_CardPreview,
        POPUP_TrainerSelection,
        POPUP_Update,
        POPUP_Rate,
        POPUP_Interruption,
        POPUP_BattleResult
    }
}
