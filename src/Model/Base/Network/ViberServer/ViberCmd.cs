/*
 * Narrows BaseViberCmd to a TIn request payload and a TOut reply. Subclasses call Init to attach
 * the request, and receive the parsed Dto in OnOk(TOut).
 */
namespace Assets.Model.Base.Network.ViberServer
{
	public abstract class ViberCmd<TIn, TOut> : BaseViberCmd<ViberRequest<TIn>, ViberResponse<TOut>> where TOut : ViberDto
	{
		protected ViberCmd()
		{
		}

		protected ViberRequest<TIn> Init(string method, TIn data)
		{
			var request = new ViberRequest<TIn>(method, data);
			Request = request;
			return request;
		}

		protected abstract void OnOk(TOut result);
		protected sealed override void OnOk()
		{
			OnOk(Response.Dto);
		}
	}
}
