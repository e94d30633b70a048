/*
 * Exposes a TKey key; covariant, so ICacheEntity<string> is usable as ICacheEntity<object>.
 */
namespace Assets.Model.Base.Common.Collections
{
	public interface ICacheEntity<out TKey>
	{
		TKey Key { get; }
	}
}
