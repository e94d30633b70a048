namespace Assets.Model.Base.Gameplay.Users.Hero
{
    /// <summary>
    /// The hero (character) type ids of the static character data: 1 Nord male, 2 Orc male and
    /// 3 Elf female are the data's; the other three hold no id in it.
    /// </summary>
    public enum LeaderType
    {
        Nord_Male = 1,
        Orc_Male = 2,
        Elf_Female = 3,
        Nord_Female = 4,
        Elf_Male = 5,
        Orc_Female = 6
    }
}
