/*
 * Battle log actions numbered 0 to 2; Opening is zero and so the default value.
 */
namespace Assets.Model.Base.Gameplay.Battle
{
    public enum LogBattleAction
    {
        Opening = 0,
        Finish = 1,
        Cancel = 2,
    }
}
