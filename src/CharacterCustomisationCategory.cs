namespace Briteto
{
    /// <summary>
    /// The slots an item can be equipped in. The order is the order of
    /// CollectablesSaveData.EquippedItems (index = (int)category), and each name is also the
    /// folder under Resources/CharacterCustomisation/ that holds the slot's items.
    /// Count is the number of slots, not a slot.
    /// </summary>
    public enum CharacterCustomisationCategory
    {
        Hat,
        Shoes,
        Scarf,
        Skin,
        Pet,
        Count
    }
}
