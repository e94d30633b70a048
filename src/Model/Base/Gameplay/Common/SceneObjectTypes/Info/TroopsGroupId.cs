namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info

{
    /// <summary>
    /// Missile is 20, leaving a gap after Hero at 10.
    /// </summary>
    public enum TroopsGroupId

    {

        Infantry = 0,

        Infantry2 = 1,

        Artillery = 2,

        Artillery2 = 3,

        Armoured = 4,

        Armoured2 = 5,

        Aerospace = 6,

        Aerospace2 = 7,

        Robots = 8,

        Bugs = 9,

        Hero = 10,

        Missile = 20

    }

}
