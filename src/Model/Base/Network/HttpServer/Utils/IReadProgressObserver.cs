/*
 * Callback contract that receives a byte count while data is being read.
 */
namespace Assets.Model.Base.Network.HttpServer.Utils
{
	public interface IReadProgressObserver
	{
		void OnBytesRead(int bytesRead);
	}
}
