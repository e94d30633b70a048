/*
 * Has three races stored as 0 to 2, and Elf is the default value.
 */
namespace Assets.Model.Base.Gameplay.Static.Data
{
    public enum Race
    {
        Elf = 0, // "Эльфы"
        Orc = 1, // "Орки"
        Human = 2, // "Люди"
    }
}
