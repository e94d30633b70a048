/*
 * Device auth action kinds with sparse explicit values from 1 to 200. No member is 0, so the
 * default value names no action.
 */
namespace Assets.Model.Base.Gameplay.Login

{
    public enum DeviceAuthActionType

    {


        ReplaceClusterBlock = 1,


        ReplaceClusterConnectionData = 2,


        ReplaceStateTransparendData = 3,


        SetCurrentCluster = 10,


        AskQuestion = 20,


        SendToServer = 100,


        SaveState = 200

    }

}
