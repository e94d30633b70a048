using Assets.Model.Base.Gameplay.Static;

namespace Assets.Model.Base.Gameplay.Common.SceneObjects.GraphicsData {
    /// <summary>
    /// Prototype ids of the scripted quests, as the static data names them; -1 (no quest) when the
    /// data does not.
    /// </summary>
    public static class ScriptedCaseType {
        public static int GetStarterResource {
            get {
                var data = StaticData.Current == null ? null : StaticData.Current.QuestData;
                return data != null && data.StarterResourcePrototypeId.HasValue ? data.StarterResourcePrototypeId.Value : -1;
            }
        }
    }
}
