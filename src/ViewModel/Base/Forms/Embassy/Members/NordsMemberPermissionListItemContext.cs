/*
 * Adds a second local permission flag, for return from slot, and fills both flags from Params. The
 * slot flag is stored before the base chain fills the member row and the attack flag.
 */
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.Embassy.Members
{
    public class NordsMemberPermissionListItemContext : MemberPermissionListItemContext
    {
        #region Constructor

        public NordsMemberPermissionListItemContext() { }

        #endregion

        #region Properties

        public readonly BoolProperty ReturnFromSlotPermissiontSet = new BoolProperty();

        #endregion

        #region Set

        public override void Set(UserReadContext user, Params data)
        {
            ReturnFromSlotPermissiontSet.Set(data.HasReturnFromSlotPermission);
            base.Set(user, data.Member, data.AllianceId, data.HasReturnAttackPermission);
        }

        #endregion

        #region OnCheckClick

        public void OnCheckReturnFromSlotClick()
        {
            ReturnFromSlotPermissiontSet.Set(!ReturnFromSlotPermissiontSet.Value);
        }

        #endregion
    }
}
