/*
 * Two delegate shapes for commands taking one or two untyped object arguments.
 */
namespace Assets.ViewModel.Base.Common.Contextes.Core
{
	public delegate void CommandArg(object arg0);
	public delegate void CommandArgs(object arg0, object arg1);
}
