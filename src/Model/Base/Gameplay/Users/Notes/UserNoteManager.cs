/*
 * Keeps the notes of users known to the client, keyed by user id, on top of NoteManager. It adds
 * lookups by social id and by map rectangle, narrow in-place updates that pass a lambda to the
 * base Update(id, action), and the classification of a note into status, skill and
 * novice-protection categories. Direct reads of Notes lock the Notes dictionary itself. After
 * notes change, PostUpdate queues state-change events for the units that involve any of the
 * changed users.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Effects;
using Assets.Model.Base.Gameplay.Misc;
using Assets.Model.Base.Gameplay.Users.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Units;
using Assets.Model.Base.Gameplay.Map;

namespace Assets.Model.Base.Gameplay.Users.Notes
{
    /// <summary>
    /// В коллекции находятся названия секторов всех пользователей,
    /// которые есть в зоне видимости нашего юзера, типичная ситуация - есть около 200 таких пользователей.
    /// 
    /// Используется при перемещении по города и в Browse, причем данные в этих местах должны быть одинаковы.
    /// 
    /// </summary>
    public class UserNoteManager : NoteManager<long, UserNote>
    {
        /// <summary>
        /// Linear scan over all notes that returns the first one whose SocialId matches, or null
        /// for a null or empty id.
        /// </summary>
        public UserNote GetBySocialId(string socialId)
        {
            if (string.IsNullOrEmpty(socialId))
            {
                return null;
            }
            lock (Notes)
            {
                return Notes.Values.FirstOrDefault(note => socialId.Equals(note.SocialId));
            }
        }

        public void Update(long id, List<EffectItem> effectItems)
        {
            // A null or empty list is ignored here, so existing effect items stay unchanged;
            // passing an empty list to UpdateEffects directly would clear them instead.
            if (effectItems == null || effectItems.Count == 0)
            {
                return;
            }
            Update(id, note => note.UpdateEffects(effectItems));
        }

        public void Update(long id, int characterTypeId)
        {
            Update(id, note => note.CharacterTypeId = characterTypeId);
        }

        public void Update(long id, string sectorName, string sectorAvatar)
        {
            Update(id, note =>
                {
                    note.SectorName = sectorName;
                    note.SectorAvatar = sectorAvatar;
                });
        }

        /// <summary>
        /// Besides refreshing the note, queues the sector's OnUserInfoChanged event so the user's
        /// unit is redrawn.
        /// </summary>
        public void Update(UserReadContext user, UserGameData gameData)
        {
            Update(user.Id, note => note.Update(gameData));
            // Обновляем юнит, который для данного пользователя
            user.Sector.OnUserInfoChanged.Enqueue();
        }

        /// <summary>
        /// Does nothing beyond the base behaviour while the app model is inactive. Otherwise it
        /// queues OnUnitStateChanged for every unit whose owner or target is one of the changed
        /// notes.
        /// </summary>
        protected override void PostUpdate(List<UserNote> notes)
        {
            base.PostUpdate(notes);
            if (!AppModel.IsActive)
            {
                return;
            }
            using(var context = AppModel.ReadUserOrUseCurrent())
            {
                foreach (var unit in context.Units.Get())
                {
                    if (notes.Exists(n => n.Id == unit.OwnerUserId || n.Id == unit.TargetUserId))
                    {
                        context.Units.OnUnitStateChanged.Enqueue(unit);
                    }
                }
            }
        }

        public void UpdateLevel(long id, int level)
        {
            Update(id, note => note.Level = level);
        }

        public void UpdateRobberyDate(long id, DateTime time)
        {
            Update(id, note => note.LastSectorRobberyDate = time);
        }

        /// <summary>
        /// Moves the note to newMapPos and gives oldMapPos to the first other note found at
        /// newMapPos. For example, with A at (1,1) and B at (2,2), SwapMapPos(A, (1,1), (2,2))
        /// leaves A at (2,2) and B at (1,1). The displaced note receives the oldMapPos argument,
        /// not A's stored position, and an unknown id changes nothing.
        /// </summary>
        public void SwapMapPos(long id, MapPos oldMapPos, MapPos newMapPos)
        {
            lock (Notes)
            {
                UserNote note;
                if (!Notes.TryGetValue(id, out note))
                {
                    return;
                }

                note.MapPos = newMapPos;
                foreach (var otherNote in Notes.Values)
                {
                    if (otherNote.Id == id)
                    {
                        continue;
                    }
                    if (otherNote.MapPos == null)
                    {
                        continue;
                    }
                    if (otherNote.MapPos.Equals(newMapPos))
                    {
                        otherNote.MapPos = oldMapPos;
                        break;
                    }
                }
            }
        }

        public bool IsSkilledUser(UserNote note)
        {
            return note != null && IsSkilledUser(note.Level, note.RegistrationTime, AppModel.ServerTime.UtcNow);
        }

        /// <summary>
        /// Skilled means reaching the level threshold or being registered for enough calendar days.
        /// Only the date parts are compared, so a user registered late on day D counts one full day
        /// on D+1.
        /// </summary>
        private bool IsSkilledUser(int level, DateTime registrationTime, DateTime now)
        {
            return level >= StaticData.Current.SkilledUserLevel || (now.Date - registrationTime.Date).TotalDays >= StaticData.Current.SkilledUserDays;
        }

        public bool IsUserUnderNoviceProtection(UserNote userNote)
        {
            if (userNote == null)
            {
                return false;
            }

            // Protection needs the feature flag, an account age within NoviceUserDays, and a level
            // at or below NoviceUserLevel. Unlike the skilled check, the age uses the exact time
            // span instead of whole dates.
            var noviceProtection = AppModel.Settings.Features.Unit.NoviceProtectionEnabled
                && (AppModel.ServerTime.UtcNow - userNote.RegistrationTime).TotalDays <= StaticData.Current.NoviceUserDays;
            if (noviceProtection)
            {
                noviceProtection = userNote.Level <= StaticData.Current.NoviceUserLevel;
            }

            return noviceProtection;
        }

        /// <summary>
        /// Both bounds are inclusive, and notes without a position are skipped. The result is a new
        /// list holding the note objects themselves.
        /// </summary>
        public List<UserNote> GetByMapRect(MapRect rect)
        {
            var res = new List<UserNote>();
            lock (Notes)
            {
                foreach (var note in Notes.Values)
                {
                    var mapPos = note.MapPos;
                    if (mapPos == null)
                        continue;
                    if (rect.X1 <= mapPos.X && mapPos.X <= rect.X2
                        && rect.Y1 <= mapPos.Y && mapPos.Y <= rect.Y2)
                    {
                        res.Add(note);
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Holds the lock only for the lookup; classification happens outside it, and an unknown id
        /// gives UnknownUser.
        /// </summary>
        public UserNote.UserNoteStatus GetUserNoteStatus(long userNoteId)
        {
            UserNote note;
            lock (Notes)
            {
                if (!Notes.TryGetValue(userNoteId, out note))
                {
                    return UserNote.UserNoteStatus.UnknownUser;
                }
            }
            return GetUserNoteStatus(note);
        }

        /// <summary>
        /// Id 0 is treated as the demo user. Relationship flags are only computed while the app
        /// model is active, so otherwise every other user comes out as UnknownUser. The first
        /// matching case in the chain below decides, so an ally who is also marked as an enemy is
        /// reported as Ally.
        /// </summary>
        public UserNote.UserNoteStatus GetUserNoteStatus(UserNote note)
        {
            var isThisUser = note.Id == AppModel.UserId;
            var isDemoUser = note.Id == 0;

            var isNovice = false; // "новичок"
            var isHelper = false; // помощник
            var isAlly = false;   // "соратник"
            var isEnemy = false;  // "враг"     
            var isFriend = false; // "друг"

            // Эти статусы актуальны при AppModel.IsActive, так как эта функция часто вызывается из
            // платформенного кода, когда AppModel неактивен
            if (!isThisUser && !isDemoUser && AppModel.IsActive)
            {
                using (var user = AppModel.ReadUserOrUseCurrent())
                {
                    isNovice = AppModel.UserNotes.IsUserUnderNoviceProtection(note);
                    isHelper = user.KnownUsers.IsMate(note.Id);
                    isEnemy = user.KnownUsers.IsEnemy(note.Id);
                    isFriend = user.KnownUsers.IsFriend(note.Id);

                    var userAllianceId = user.Alliance.UserAllianceId;
                    // Requires both a non-null alliance id and HasAlliance; a note with no
                    // AllianceId never matches.
                    if (userAllianceId != null && user.Alliance.HasAlliance)
                    {
                        isAlly = userAllianceId == note.AllianceId;
                    }
                }
            }

            var status = UserNote.UserNoteStatus.UnknownUser;

            if (isThisUser)
            {
                status = UserNote.UserNoteStatus.ThisUser; // это мы сами
            }
            else if (isDemoUser)
            {
                status = UserNote.UserNoteStatus.DemoUser; // демо-игрок, так как процесс авторизации идет асинхронно, то пока идет этот процесс, пользователь еще не известен, но видим здания
            }
            else if (isAlly)
            {
                status = UserNote.UserNoteStatus.Ally; // "соратник"
            }
            else if (isEnemy)
            {
                status = UserNote.UserNoteStatus.Enemy; // "враг"
            }
            else if (isNovice)
            {
                status = UserNote.UserNoteStatus.NewUser; // "новичок"
            }
            else if (isHelper)
            {
                status = UserNote.UserNoteStatus.Helper; // помощник
            }
            else if (isFriend)
            {
                status = UserNote.UserNoteStatus.Friend; // "друг"
            }

            return status;
        }       
    }
}
