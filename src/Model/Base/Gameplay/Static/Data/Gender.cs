/*
 * Has two genders stored as 0 and 1, and Male is the default value.
 */
namespace Assets.Model.Base.Gameplay.Static.Data
{
    public enum Gender
    {
        Male = 0, // "Мужской"
        Female = 1, // "Женский"
    }
}
