namespace Assets.ViewModel.Base.Controls.MainScene.Sector
{
    /// <summary>
    /// Тип слота на Home сцене.
    /// </summary>
    public enum SectorSlotType
    {
        /// <summary>
        /// default(SectorSlotType) is Undefined and never EmptySlot.
        /// </summary>
        Undefined = 0,//Начальное значение для обработки
        EmptySlot, //Пустой слот (не занят зданием)
        Building, //Слот с постройкой
    }
}
