/*
 * Accepts pending free gifts by request id, crediting their resources locally before the server
 * replies. The constructor adds the Facebook access token when credentials exist, and Validate
 * rejects the command when the daily cap is reached, the token is missing or no ids are given.
 * PreEdit shortens each id to its part before the first underscore and matches it against the
 * user's pending gifts. Each match is moved into _acceptedGifts as it is credited and counted.
 * Edit applies the server's account, closes the requests the server lists and schedules tomorrow's
 * notification at the cap; Undo reverses PreEdit from _acceptedGifts.
 */
namespace Assets.Model.Base.Gameplay.Stats.Commands
{
    using System.Collections.Generic;
    using System.Linq;
    using Json;
    using Misc.FreeGifts;
    using Model.Base.Common.Errors;
    using Model.Base.Gameplay.Common;
    using Model.Base.Gameplay.Users.Data;
    using Model.Base.Network.GameServer;

    public class AcceptFreeGiftsCmd : UserEditCmd<AcceptFreeGiftsCmd.Input, AcceptFreeGiftsCmd.Output>
    {
        public class Input
        {
            [JsonAttribute("i")]
            public List<string> RequestIds;

            [JsonAttribute("t")]
            public string UserAccessToken;
        }

        public class Output
        {
            [JsonAttribute("r")]
            public string[] RemovedRequestIds;

            [JsonAttribute("a")]
            public UserAccount Account;

            [JsonAttribute("m")]
            public bool RemoveOnClient;
        }

        /// <summary>
        /// The daily cap is used in four places: the check in Validate, the trimming of ids, the
        /// per-gift budget in PreEdit and the scheduling check after the reply.
        /// </summary>
        private const int MAX_FREE_ACCEPTED_GIFTS = 10;

        /// <summary>
        /// Filled by PreEdit with each gift that was credited and removed; Undo walks this list to
        /// put the user back.
        /// </summary>
        private List<FreeGift> _acceptedGifts;

        public AcceptFreeGiftsCmd(List<string> requestIds)
        {
            var input = new Input
                            {
                                RequestIds = requestIds
                            };

            var facebookCredentials = AppModel.Social.Facebook.CreateCredentials();
            if (facebookCredentials != null)
            {
                input.UserAccessToken = facebookCredentials.AccessToken;
            }

            Init("AcceptFreeGifts", input);
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            if (user.Stats.FreeGifts.AcceptedToday >= MAX_FREE_ACCEPTED_GIFTS)
            {
                throw new ClientLogicException("Max limit of accepted gifts reached!");
            }

            // The constructor sets the token only when Facebook credentials could be created, so a
            // missing token stops the command here.
            if (string.IsNullOrEmpty(input.UserAccessToken))
            {
                throw new ClientLogicException("Client hasn't passed user access token.");
            }

            if (!input.RequestIds.Any())
            {
                throw new ClientLogicException("No requestId specified.");
            }
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            //Cut possible hack with big number of requestIds.
            if (input.RequestIds.Count > MAX_FREE_ACCEPTED_GIFTS)
            {
                // Keeps the first ten ids, so a longer list cannot credit more than the cap in one
                // command.
                input.RequestIds = input.RequestIds.GetRange(0, MAX_FREE_ACCEPTED_GIFTS);
            }

            _acceptedGifts = new List<FreeGift>();

            //Keep only the part before the first '_' of each full requestId.
            var facebookRequestIds = GetFacebookRequests(input.RequestIds);

            foreach (var request in facebookRequestIds)
            {
                // Recomputed on each pass because AcceptedToday grows per accepted gift; with
                // AcceptedToday at 8, at most two more gifts are taken before the loop breaks.
                var availableGifts = MAX_FREE_ACCEPTED_GIFTS - user.Stats.FreeGifts.AcceptedToday;
                if (availableGifts <= 0)
                {
                    break;
                }

                // Gifts are matched by prefix, since stored SocialRequestId values are compared
                // against the id part before the underscore.
                var freeGiftIndex = user.Stats.FreeGifts.Gifts.FindIndex(x => x.SocialRequestId.StartsWith(request));
                if (freeGiftIndex == -1)
                {
                    continue;
                }

                var freeGift = user.Stats.FreeGifts.Gifts[freeGiftIndex];
                // A bonus gift whose creation date no longer passes IsBonusGiftRequest loses its
                // bonus flag, and its resources are recalculated before crediting.
                if (freeGift.Bonus && !user.Stats.IsBonusGiftRequest(freeGift.DateCreated))
                {
                    freeGift.Bonus = false;
                    freeGift.Resources = user.Stats.RecalculateExpiredGift(freeGift);
                }

                if (AppModel.Settings.Features.Unit.DailyIncomingLimitEnabled)
                {
                    if (user.Units.IsDailyLimitExceeded(freeGift.Resources))
                    {
                        // When the daily incoming limit would be exceeded, the excess is taken off
                        // the gift and the result is clamped from below by an empty Resources
                        // value; if nothing is left, the command fails.
                        var resourcesToReturn = user.Units.GetResoucesAmountToReturn(freeGift.Resources);
                        freeGift.Resources.Substract(resourcesToReturn);
                        freeGift.Resources.ThresholdMin(new Resources());
                        if (System.Math.Abs(freeGift.Resources.GetAny()) <= double.Epsilon)
                        {
                            throw new ClientLogicException("Max limit of accepted gifts reached!");
                        }
                    }

                    // The counter grows by the possibly reduced amount, the same amount that is
                    // credited below.
                    user.Units.IncIncomingResourcesCounter(freeGift.Resources);
                }

                user.Resources.Add(freeGift.Resources);
                user.Stats.FreeGifts.AcceptedToday++;
                user.Stats.FreeGifts.Gifts.RemoveAt(freeGiftIndex);
                _acceptedGifts.Add(freeGift);
            }

            // Enqueued once after the loop, even when no request matched a gift.
            user.Stats.OnFreeGiftsChanged.Enqueue();
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            // The account returned by the server replaces the locally adjusted resources.
            user.Resources.UpdateAccount(output.Account);

            RemoveFacebookRequests(output);

            // Once the daily limit is reached, schedule the gifts notification for the next day
            if (user.Stats.FreeGifts.AcceptedToday >= MAX_FREE_ACCEPTED_GIFTS)
            {
                ScheduleGiftsLocal();
            }
        }

        /// <summary>
        /// Builds midnight of the next calendar day. Day 14 becomes day 15, and the last day of
        /// month 12 becomes day 1 of month 1 in the following year.
        /// </summary>
        private void ScheduleGiftsLocal()
        {
            var dateTimeNow = AppModel.ServerTime.UtcNow;

            var month = dateTimeNow.Month;
            var year = dateTimeNow.Year;

            var day = dateTimeNow.Day;
            var daysInMonth = System.DateTime.DaysInMonth(dateTimeNow.Year, dateTimeNow.Month);
            if (dateTimeNow.Day == daysInMonth)
            {
                day = 1;
                if (month == 12)
                {
                    month = 1;
                    year++;
                }
                else
                {
                    month++;
                }
            }
            else
            {
                day++;
            }

            var scheduleDateTime = new System.DateTime(year, month, day, 0, 0, 0);
            AppModel.LocalNotifications.ScheduleGifts(scheduleDateTime);
        }

        /// <summary>
        /// Same as Edit without applying the account.
        /// </summary>
        protected override void EditOnFullUserRefresh(UserEditContext user, Input input, Output output)
        {
            RemoveFacebookRequests(output);

            // Once the daily limit is reached, schedule the gifts notification for the next day
            if (user.Stats.FreeGifts.AcceptedToday >= MAX_FREE_ACCEPTED_GIFTS)
            {
                ScheduleGiftsLocal();
            }
        }

        protected override bool Undo(UserEditContext user, Input input)
        {
            // Each accepted gift gives back its counter, resources and incoming amount, and it is
            // appended to the end of Gifts, so its former position is not kept.
            foreach (var acceptedGift in _acceptedGifts)
            {
                user.Stats.FreeGifts.AcceptedToday--;
                user.Resources.Substract(acceptedGift.Resources);
                user.Units.DecIncomingResourcesCounter(acceptedGift.Resources);
                user.Stats.FreeGifts.Gifts.Add(acceptedGift);
            }

            user.Stats.OnFreeGiftsChanged.Enqueue();
            return false;
        }

        private void RemoveFacebookRequests(Output output)
        {
            // Requests are closed only when the server returned an output that asks for removal on
            // the client.
            if (output == null || !output.RemoveOnClient)
            {
                return;
            }

            AppModel.Social.Facebook.CloseRequests(output.RemovedRequestIds);
        }

        /// <summary>
        /// Turns "abc_123" into "abc"; ids without an underscore are dropped, and null input gives
        /// an empty list.
        /// </summary>
        private static IEnumerable<string> GetFacebookRequests(IEnumerable<string> fullRequestIds)
        {
            var facebookRequestIds = new List<string>();
            if (fullRequestIds == null)
            {
                return facebookRequestIds;
            }

            foreach (var fullRequestId in fullRequestIds)
            {
                if (fullRequestId.IndexOf("_", System.StringComparison.Ordinal) <= -1)
                {
                    continue;
                }

                var requestId = fullRequestId.Split('_')[0];
                facebookRequestIds.Add(requestId);
            }

            return facebookRequestIds;
        }
    }
}
