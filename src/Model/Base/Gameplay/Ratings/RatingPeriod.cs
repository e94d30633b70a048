namespace Assets.Model.Base.Gameplay.Ratings
{
    /// <summary>
    /// AllTime is 0, so an unset period means all time.
    /// </summary>
    public enum RatingPeriod
    {
        AllTime = 0, // "Всё время"
        ThisWeek = 1, // "Текущая неделя"
        LastWeek = 2, // "Прошлая неделя"
    }
}
