/*
 * Base for map commands that load a rectangle block by block, asking the server only for blocks
 * its cache type has not seen. Execute reports starting and runs Start on the thread pool; Start
 * first tries the cache, and otherwise fires the request-start callback, sends RealMapCmd for the
 * unknown blocks, merges the response into the shared note stores and marks the blocks known.
 * Either way the subclass's SetResult builds Dto from those stores, and alliances missing from
 * AppModel.AllianceNotes are fetched before the single OnOk or OnError and OnFinished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.Model.Base.Network.GameServer;
using Json;
using UnityEngine;

namespace Assets.Model.Base.Gameplay.Map.Commands
{
    public abstract class MapCmd : WrapperCmd<MapOutput>
    {
        public readonly MapRect Rect;
        /// <summary>
        /// Selects which known-block set in AppModel.Map this command reads and extends.
        /// </summary>
        private readonly MapCacheTypeId _cacheId;
        private readonly string _commandName;

        // ReSharper disable once MemberCanBePrivate.Global
        public class Input
        {
            [JsonAttribute("b")]
            public List<MapPos> Blocks;
        }

        /// <summary>
        /// Set by TryLoadFromCache and reused by the request and UpdateCache, so TryLoadFromCache
        /// must run first.
        /// </summary>
        private List<MapPos> _unknownBlocks;

        /// <summary>
        /// Inner server command; its OnOk is empty because the outer callback does the caching.
        /// </summary>
        private class RealMapCmd : GameCmd<Input, MapOutput>
        {
            public RealMapCmd(string commandName, List<MapPos> unknownBlocks)
            {
                Init(commandName, new Input
                {
                    Blocks = unknownBlocks,
                });
            }

            protected override void OnOk(MapOutput result)
            {
            }
        }

        protected abstract void SetResult();

        private static readonly Assets.Dependencies.Logging.ILog Log = Assets.Dependencies.Logging.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        protected MapCmd(MapRect rect, string commandName, MapCacheTypeId cacheId)
            : base(commandName)
        {
            Rect = rect;
            _commandName = commandName;
            _cacheId = cacheId;
        }

        public override void Execute()
        {
            Notifier.OnStarting();
            ThreadPool.QueueUserWorkItem(Start);
        }

        private void Start(object o)
        {
            // A cache hit completes the command here and skips the request-start callback.
            if (TryLoadFromCache()) { return; }
            OnRequestStart();
            Log.InfoFormat("[{0}] start loading from server with Rect : {1}", Tag, Rect);
            new RealMapCmd(_commandName, _unknownBlocks).SwitchNotifierToSyncMode().IfOk(cmd =>
            {
                var realCmd = (RealMapCmd)cmd;
                UpdateCache(realCmd.Response.Dto);
                SetResult();

                // True means the alliance request will send the final notification.
                if (TryGetUnknownAlliances()) {
                    return;
                }
                Notifier.OnOk();
                Notifier.OnFinished();
            }).IfError(cmd =>
            {
                FaultDto = cmd.Response.FaultDto;
                Notifier.OnError();
                Notifier.OnFinished();
            }).Execute();
        }

        private bool TryLoadFromCache()
        {
            _unknownBlocks = AppModel.Map.GetUnknownBlocks(Rect, _cacheId);
            // Every block is already known, so the result comes entirely from the local stores.
            if (_unknownBlocks.Count == 0)
            {
                SetResult();

                if (TryGetUnknownAlliances()) {
                    return true;
                }
                Notifier.OnOk();
                Notifier.OnFinished();
                return true;
            }
            return false;
        }

        private bool TryGetUnknownAlliances()
        {
            var allianceIds = new List<long>();
            // Null note lists count as empty, which the towers map relies on because it leaves
            // UserNotes null.
            foreach (var u in Dto.UserNotes ?? Enumerable.Empty<UserNote>())
            {
                if (u.AllianceId != null && !AppModel.AllianceNotes.Contains(u.AllianceId.Value)) {
                    allianceIds.Add(u.AllianceId.Value);
                }
            }
            foreach (var l in Dto.LocationNotes ?? Enumerable.Empty<LocationNote>())
            {
                if (l.OccupantAllianceId != null && !AppModel.AllianceNotes.Contains(l.OccupantAllianceId.Value)) {
                    allianceIds.Add(l.OccupantAllianceId.Value);
                }
            }

            if (allianceIds.Count > 0)
            {
                // NOTE запрос информации по альянсам, которые нужны текущей карте
                var allianceNotesCmd = new AllianceGetNotesCmd(allianceIds, syncMode: true);
                allianceNotesCmd.SwitchNotifierToSyncMode().IfOk(cmd =>
                {
                    var acmd = (AllianceGetNotesCmd)cmd;
                    // Stores the fetched alliances before notifying, so listeners find them in
                    // AppModel.AllianceNotes.
                    AppModel.AllianceNotes.Update(acmd.Response.Dto);
                    Notifier.OnOk();
                    Notifier.OnFinished();
                }).IfError(cmd =>
                {
                    FaultDto = cmd.Response.FaultDto;
                    Notifier.OnError();
                    Notifier.OnFinished();
                }).Execute();
                return true;
            }
            return false;
        }

        private void UpdateCache(MapOutput dto)
        {
            // Blocks are marked known only after a successful response; after an error they stay
            // unknown and are requested again on the next call.
            AppModel.Map.AddKnownBlocks(_unknownBlocks, _cacheId);
            AppModel.UserNotes.Update(dto.UserNotes);
            AppModel.LocationNotes.Update(dto.LocationNotes);
            AppModel.AllianceNotes.Update(dto.AllianceNotes);
        }



        private Action<MapCmd> _onRequestStart;

        // ReSharper disable once InconsistentNaming
        // ReSharper disable once MemberCanBePrivate.Global
        public MapCmd IfRequestStart(Action<MapCmd> action)
        {
            if (action == null) { throw new ArgumentNullException("action"); }
            if (_onRequestStart != null) { throw new InvalidOperationException("OnRequestStart action is already set"); }
            _onRequestStart = action;
            return this;
        }

        private void OnRequestStart()
        {
            if (_onRequestStart == null) { return; }
            try
            {
                // Queues the callback for the main thread; with no queue it is dropped, and
                // exceptions are logged without stopping the load.
                var queue = AppModel.MainThread.EventQueue;
                if (queue != null) queue.Enqueue(Tag, _onRequestStart, this);
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("{0}: notification error - {1}", Tag, ex.Message), ex);
            }
        }
    }
}
