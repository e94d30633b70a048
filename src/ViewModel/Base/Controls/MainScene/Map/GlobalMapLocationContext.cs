/*
 * Map marker for a location note. Each refresh moves the marker to the note's position. When the
 * note is new, it looks up the mine type in static data to build the display view and the type
 * index values.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Locations.Mines;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;

namespace Assets.ViewModel.Base.Controls.MainScene.Map
{
    public class GlobalMapLocationContext : GlobalMapItemContext<LocationNote>
    {
        public class LocationView
        {
            public MineKindId Kind;
            public string LocationName;
            public int Level;
            public string MapPos;
        }

        public readonly Property<LocationView> View = new Property<LocationView>();
        public readonly IntProperty MineTypeIndex = new IntProperty();
        public readonly StringProperty LevelMineTypeIndex = new StringProperty();

        protected override void OnRefresh(UserReadContext user)
        {
            Position.Set(Note.MapPos);

            if (NoteChanged)
            {
                MineType type = StaticData.Current.MineData.GetMineType(Note.MineInfo.TypeId);
                // With an unknown mine type, View and the indexes keep the values from any
                // previous note.
                if (type == null)
                    return;

                View.Set(new LocationView
                {
                    Kind = type.Kind,
                    LocationName = Note.Name,
                    Level = type.Level,
                    MapPos = LocationsHelper.GetMapPosString(Note.MapPos),
                });

                // Biochips kinds are offset by level, so a level-3 Biochips mine maps to the kind
                // value two above Biochips; other kinds keep their own value at every level.
                int typeIndex = (int)(type.Kind == MineKindId.Biochips
                    ? (MineKindId)((int)type.Kind + type.Level - 1)
                    : type.Kind);
                MineTypeIndex.Set(typeIndex);
                LevelMineTypeIndex.Set(LocationsHelper.GetMineLevelTypeIndex((int)type.Kind, type.Level));
            }
        }

        public override void OpenMenu()
        {
            // Passes the note to the location menu popup.
            AppViewModel.Popups.Open(PopupType.GlobalMapLocationMenuPopup, Note);
        }
    }
}
