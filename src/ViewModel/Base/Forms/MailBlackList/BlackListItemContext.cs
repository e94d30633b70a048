/*
 * One entry of the mail blacklist: it holds a user id and a callback, shows that user's note
 * through UserNoteContext, and sends the removal command. Items whose UserNote has the same UserId
 * compare equal and hash alike.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Messages.Commands;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Controls;

namespace Assets.ViewModel.Base.Forms.MailBlackList
{
    public class BlackListItemContext : SimpleContext
    {
        public readonly UserNoteContext UserNote = new UserNoteContext();

        private readonly long _userId;
        private readonly Action _callback;

        public BlackListItemContext(long userId, Action callback)
        {
            UserNote.Set(userId);
            _userId = userId;
            _callback = callback;
        }

        public void RemoveFromBlackList()
        {
            MessageBlackListRemoveCmd cmd = new MessageBlackListRemoveCmd(_userId);

            // After a successful removal the blacklist is read again. If it is now empty, the
            // previous form is opened; otherwise the callback runs, which the list form wires to
            // MarkAsDirty.
            cmd.IfOk(_ =>
            {
                bool blacklistIsEmpty;
                // The read context is disposed before any navigation or callback runs.
                using (UserReadContext user = AppModel.ReadUser())
                {
                    blacklistIsEmpty = user.Messages.BlackList.Count == 0;
                }

                if (blacklistIsEmpty)
                    AppViewModel.Forms.OpenPrevious();
                else if (_callback != null)
                    _callback();
            }).Execute();
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, this))
                return true;

            BlackListItemContext context = obj as BlackListItemContext;
            return context != null && context.UserNote != null && UserNote != null && context.UserNote.UserId == UserNote.UserId;
        }

        public override int GetHashCode()
        {
            // Casting the long id to int keeps only its low 32 bits, so different ids can share a
            // hash, but equal ids always hash the same.
            return UserNote != null ? (int)UserNote.UserId : 0;
        }
    }
}
