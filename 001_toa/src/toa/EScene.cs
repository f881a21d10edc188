namespace toa
{
    /// <summary>
    /// Unity scenes the SceneManager loads through SceneMap.
    /// </summary>
    public enum EScene
    {
        Menu,
        Tutorial,
        GamePVE,
        GamePVP,
        Gacha,
        Inventory,
        SellCards,
        ClashOfSelrofen,
        None
    }
}
