/*
 * Holds the main scene's context once the scene supplies it and runs callbacks that asked for it
 * earlier. It routes sector, map and battle navigation through that context. The map overloads end
 * in the MapPosStruct one, which requests owned locations, sets the map mode and position, and
 * then opens the map. Reset forgets the context and any pending callbacks.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Controls.MainScene;
using Assets.ViewModel.Base.Controls.MainScene.Map;

namespace Assets.ViewModel.Base.Common.Navigation
{
    public class MainSceneManager
    {
        #region Public Properties

        public MainSceneContext Context
        {
            get
            {
                return _context;
            }
        }

        #endregion

        #region Properties

        public bool IsInitialized
        {
            get
            {
                return _context != null;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Returns the context when it is set. Otherwise onLoaded is added to the pending delegate,
        /// which runs once in SetMainSceneContext, and null is returned.
        /// </summary>
        public MainSceneContext TryGetContext(Action onLoaded = null)
        {
            if (_context != null)
            {
                return _context;
            }

            if (onLoaded != null)
            {
                _waitingForContext += onLoaded;
            }

            return null;
        }

        public void OpenSector()
        {
            Context.OpenSector();
        }

        /// <summary>
        /// Uses the current user's note position only when AppModel is active; otherwise a null
        /// position goes on to MapPosStruct.
        /// </summary>
        public void OpenMap()
        {
            MapPos pos = null;
            if (AppModel.IsActive)
            {
                UserNote note = AppModel.UserNotes[AppModel.UserId];
                pos = note.MapPos;
            }

            OpenMap(pos, GlobalMapContext.GlobalMapStates.Normal);
        }

        /// <summary>
        /// Opens right away at the cached note position, then fetches that note again. The map
        /// moves only when the fresh position exists and differs from the cached one, or when the
        /// cached one was null.
        /// </summary>
        public void OpenMap(UserNote note)
        {
            OpenMap(note.MapPos, GlobalMapContext.GlobalMapStates.Normal);

            var cmd = new UserGetNotesCmd(new[] { note.Id }, true);

            cmd.IfOk(
                c =>
                    {
                        UserGetNotesCmd sender = (UserGetNotesCmd)c;
                        UserGetNotesCmd.Output dto = sender.Response.Dto;
                        if (dto == null || dto.Notes == null )
                        {
                            return;
                        }
                        var freshNote = dto.Notes.Find(n => n.Id == note.Id);
                        if (freshNote == null)
                        {
                            return;
                        }
                        
                        if (freshNote.MapPos != null)
                        {
                            if (note.MapPos == null || !note.MapPos.Equals(freshNote.MapPos))
                            {
                                Context.GlobalMap.CurrentPosition.Set(new MapPosStruct(freshNote.MapPos));
                            }
                        }
                    }).Execute();
        }

        /// <summary>
        /// Only this overload checks CheckIsMapAllowed; calling the MapPosStruct overload directly
        /// skips the check.
        /// </summary>
        public void OpenMap(MapPos pos, GlobalMapContext.GlobalMapStates mapMode = GlobalMapContext.GlobalMapStates.Normal)
        {
            if (!GlobalMapSectorsHelper.CheckIsMapAllowed())
            {
                return;
            }
            OpenMap(new MapPosStruct(pos), mapMode);
        }

        public void OpenMap(MapPosStruct pos, GlobalMapContext.GlobalMapStates mapMode = GlobalMapContext.GlobalMapStates.Normal)
        {
            CallLocationCmd();
            Context.GlobalMap.GlobalMapMode.Set(mapMode);
            Context.GlobalMap.SetPosition(pos);

            Context.OpenMap();
        }

        /// <summary>
        /// Sets the static BattleContext values before switching scenes.
        /// </summary>
        public void OpenBattle(long messageId, Action onCloseAction)
        {
            BattleContext.MessageId = messageId;
            BattleContext.OnCloseAction = onCloseAction;
            AppViewModel.SwitchToScene(SceneId.BattleGround);
        }

        /// <summary>
        /// The read context is disposed before the command is built, and the command's result is
        /// not handled here.
        /// </summary>
        private void CallLocationCmd()
        {
            if (!AppModel.IsActive)
            {
                return;
            }

            List<long> locationIds;
            using (UserReadContext rContext = AppModel.ReadUser())
            {
                locationIds = rContext.Units.FindOccupatedLocationIds();
            }

            var cmd = new GetOwnLocationsCmd(locationIds);

            cmd.Execute();
        }
        #endregion


        #region Public Methods and Operators

        /// <summary>
        /// Pending callbacks run in the order they were added and are cleared afterwards. If one
        /// throws, the rest are skipped and the field keeps them.
        /// </summary>
        public void SetMainSceneContext(MainSceneContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            _context = context;
            if (_waitingForContext != null)
            {
                _waitingForContext();
                _waitingForContext = null;
            }
        }

        /// <summary>
        /// Pending callbacks are dropped without being run.
        /// </summary>
        public void Reset()
        {
            _context = null;
            _waitingForContext = null;
        }

        #endregion


        #region Fields

        private Action _waitingForContext;

        private MainSceneContext _context;

        #endregion
    }
}
