/*
 * The scenes the app can switch to, numbered 0 to 4.
 */
namespace Assets.ViewModel.Base {
    public enum SceneId {
        Loading = 0,
        IntroLoading,
        Main,
        BattleGround,
        MainSync
    }
}
