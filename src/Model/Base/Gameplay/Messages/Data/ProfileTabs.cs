/*
 * Profile tabs: User at 0 and Hero at 1.
 */
namespace Assets.Model.Base.Gameplay.Messages.Data

{
    public enum ProfileTabs

    {

        User = 0,

        Hero = 1

    }

}
