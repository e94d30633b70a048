namespace Assets.Model.Base.Gameplay.Logging

{
    /// <summary>
    /// Braredex is 0, the default value.
    /// </summary>
    public enum NetworkId

    {

        Braredex = 0,

        Facebook = 1

    }

}
