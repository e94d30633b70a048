namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    public enum UpdateSectorType
    {
        /// <summary>
        /// Values start at 1, so 0 is no valid action.
        /// </summary>
        Rename = 1, // "Переименовать сектор"
        SetAvatar = 2, // "Изменить аватар сектора"
        SelectCharacter = 3, // "Выбрать Характер"
    }
}
