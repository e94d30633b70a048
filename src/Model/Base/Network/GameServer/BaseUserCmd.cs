using System;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Common.Logging.Records;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Normalization;

namespace Assets.Model.Base.Network.GameServer
{
    public class BaseUserCmd<TIn, TOut> : BaseGameCmd<UserRequest<TIn>, UserResponse<TOut>>
    {
        public BaseUserCmd()
        {
        }

        protected virtual void OnOkFull()
        {
        }

        protected virtual void OnOkPartial()
        {
        }

        /// <summary>
        /// Exactly one of the two hooks runs, chosen by the response. Afterwards side notifications
        /// are flushed and the user is normalized, in that order, whichever hook ran.
        /// </summary>
        protected sealed override void OnOk()
        {
            if (Response.FullUserRefresh)
            {
                OnOkFull();
            }
            else
            {
                OnOkPartial();
            }

            using (UserEditContext user = AppModel.EditUser())
            {
                user.Notifications.FlushSideNotifications();
                Normalizer.Normalize(user);
            }
        }
    }
}
