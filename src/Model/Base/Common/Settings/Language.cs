/*
 * Language ids with None = 0 as the default; numbers are explicit, so values 1 to 12 stay fixed if
 * members move.
 */
namespace Assets.Model.Base.Common.Settings
{
    public enum Language
    {
        None = 0,

        English = 1,

        Russian = 2,

        German = 3,

        French = 4,

        Spanish = 5,

        Italian = 6,

        Portuguese = 7,

        Chinese = 8,

        Korean = 9,

        Japanese = 10,

        Chinese2 = 11,

        Japanese2 = 12
    }
}
