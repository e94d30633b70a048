/*
 * A closed set of loading-stage markers that act like an enum. Each stage is a distinct static
 * instance compared by reference, so the values carry no number or name of their own. Code tells
 * the stages apart only by checking which instance it holds.
 */
namespace Assets.Model.Base.Common
{
    public class GlobalEventGameLoadingProgress
    {
        /// <summary>
        /// The private constructor means only the ten instances below can ever exist.
        /// </summary>
        private GlobalEventGameLoadingProgress(){ }

        public static readonly GlobalEventGameLoadingProgress CheckCredentials = new GlobalEventGameLoadingProgress();
        public static readonly GlobalEventGameLoadingProgress Authenticating = new GlobalEventGameLoadingProgress();
        public static readonly GlobalEventGameLoadingProgress Authenticated = new GlobalEventGameLoadingProgress();
        public static readonly GlobalEventGameLoadingProgress BundlesLoading = new GlobalEventGameLoadingProgress();
        public static readonly GlobalEventGameLoadingProgress SingIn = new GlobalEventGameLoadingProgress();
        public static readonly GlobalEventGameLoadingProgress Redirecting = new GlobalEventGameLoadingProgress();
        public static readonly GlobalEventGameLoadingProgress ModelStarting = new GlobalEventGameLoadingProgress();
        public static readonly GlobalEventGameLoadingProgress ModelStarted = new GlobalEventGameLoadingProgress();
        public static readonly GlobalEventGameLoadingProgress DelayedBundlesLoading = new GlobalEventGameLoadingProgress();
        public static readonly GlobalEventGameLoadingProgress MainSceneLoading = new GlobalEventGameLoadingProgress();
    }
}
