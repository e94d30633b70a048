/*
 * Checks the name with the server before renaming: CheckUserNameNotTakenCmd runs first, and
 * SetSectorNameCmd runs with the same name and payment choice only if the answer is neither
 * invalid nor taken. The check's Dto becomes this command's result. The notifier gets one start,
 * then OK or error, then finished.
 */
using Assets.Model.Base.Network.GameServer;


namespace Assets.Model.Base.Gameplay.SectorScene
{
    public class TrySetSectorNameCmd : WrapperCmd<CheckUserNameNotTakenCmd.Output>
    {
        readonly string _requestedName;
        readonly bool _buyItem;

        public TrySetSectorNameCmd(string newName, bool buyItem = false) : base(typeof(TrySetSectorNameCmd).Name)
        {
            _requestedName = newName;
            _buyItem = buyItem;
        }

        public override void Execute()
        {
            Notifier.OnStarting();

            var checkNameCmd = new CheckUserNameNotTakenCmd(_requestedName);
            checkNameCmd.IfOk(c =>
            {
                var checkedCmd = (CheckUserNameNotTakenCmd)c;
                Dto = checkedCmd.Response.Dto;

                // An invalid or taken name still ends as OK with no rename, so callers must read
                // Dto.InvalidName and Dto.Taken to tell it apart from success.
                if (Dto.InvalidName || Dto.Taken)
                {
                    Notifier.OnOk();
                    Notifier.OnFinished();
                }
                else
                {
                    var setNameCmd = new SetSectorNameCmd(_requestedName, _buyItem);
                    setNameCmd
                        .IfOk(cc =>
                            {
                                Notifier.OnOk();
                            })
                        .IfError(cc =>
                            {
                                Notifier.OnError();
                            })
                        .IfFinished(cc =>
                            {
                                Notifier.OnFinished();
                            })
                        .Execute();
                }
            })
            .IfError(c =>
            {
                Notifier.OnError();
                Notifier.OnFinished();
            })
            .Execute();
        }
    }
}
