/*
 * A context with no members of its own; its behaviour comes entirely from SimpleContext.
 */
using Assets.ViewModel.Base.Common.Contextes;

namespace Assets.ViewModel.Base.Controls
{
    public class GameLoadingProgressContext : SimpleContext
    {
    }
}
