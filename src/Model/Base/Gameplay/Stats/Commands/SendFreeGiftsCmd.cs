/*
 * Records the social ids the user sent free gifts to today. PreEdit adds the new receivers to
 * SentToSocialIdsToday at once and keeps them in _added. Edit then reconciles that list with the
 * ids the server returns, and Undo removes _added again. The recipients-changed event is enqueued
 * only when the list actually changed.
 */
namespace Assets.Model.Base.Gameplay.Stats.Commands
{
    using System;
    using System.Collections.Generic;
    using Json;
    using Model.Base.Network.GameServer;

    public class SendFreeGiftsCmd : UserEditCmd<SendFreeGiftsCmd.Input, List<string>>
    {
        public class Input
        {
            [JsonAttribute("u")]
            public List<string> Receivers;

            [JsonAttribute("b")]
            public bool SendBack;

            [JsonAttribute("r")]
            public string BaseRequestId;
        }

        /// <summary>
        /// Receivers that PreEdit itself added, excluding ids already present; Edit and Undo touch
        /// only these plus the server's ids.
        /// </summary>
        private List<string> _added;

        public SendFreeGiftsCmd(List<string> recivers, bool sendBack, string baseRequestId)
        {
            const string COMMAND_NAME = "SendFreeGifts";

            var responseData = new Input
            {
                Receivers = recivers,
                SendBack = sendBack,
                BaseRequestId = baseRequestId,
            };

            Init(COMMAND_NAME, responseData);
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            _added = new List<string>();
            foreach (var receiver in input.Receivers)
            {
                // An id already in the list, including a repeat within the same input, is skipped,
                // so _added holds no duplicates.
                if (user.Stats.FreeGifts.SentToSocialIdsToday.Contains(receiver))
                {
                    continue;
                }

                user.Stats.FreeGifts.SentToSocialIdsToday.Add(receiver);
                _added.Add(receiver);
            }

            if (_added.Count > 0)
            {
                user.Stats.OnFreeGiftRecipientsChanged.Enqueue();
            }
        }

        protected override void Edit(UserEditContext user, Input input, List<string> output)
        {
            var hasChanged = false;
            var hasAdded = false;

            // Example: with _added {A, B} and server output {B, C}, A is removed here, C is added
            // below and B stays.
            foreach (var id in _added)
            {
                if (!output.Contains(id))
                {
                    hasChanged = true;
                    user.Stats.FreeGifts.SentToSocialIdsToday.Remove(id);
                }
            }

            foreach (var id in output)
            {
                if (!_added.Contains(id))
                {
                    hasAdded = true;
                    user.Stats.FreeGifts.SentToSocialIdsToday.Add(id);
                }
            }

            if (hasChanged || hasAdded)
            {
                user.Stats.OnFreeGiftRecipientsChanged.Enqueue();
            }
        }

        protected override bool Undo(UserEditContext user, Input input)
        {
            // Removes only what PreEdit added, leaving earlier recipients untouched.
            foreach (var id in _added)
            {
                user.Stats.FreeGifts.SentToSocialIdsToday.Remove(id);
            }

            if (_added.Count > 0)
            {
                user.Stats.OnFreeGiftRecipientsChanged.Enqueue();
            }

            return false;
        }
    }
}
