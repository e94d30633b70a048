/*
 * Contract that takes one DeviceAuthAction together with its chain, plus a matching pair of calls
 * that save and restore state.
 */
namespace Assets.Model.Base.Gameplay.Login

{
    public interface IAuthActionsProcessor

    {

        void Process(DeviceAuthAction action, AuthActionsChain actions);


        void SaveState();


        void RestoreState();

    }

}
