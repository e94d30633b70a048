namespace Assets.Model.Base.Gameplay.Common.SceneObjects.Info {
    /// <summary>
    /// Marks an object as a technology; the research state itself is in its construction info.
    /// </summary>
    public class TechnologyObjInfo : IUpdatable<TechnologyObjInfo> {
        public void Update(UserEditContext user, TechnologyObjInfo other) {
        }

        public int CalcHash() {
            return 0;
        }
    }
}
