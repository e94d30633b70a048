/*
 * Typed bases for ordinary game server commands: a payload with no result, a result with no
 * payload, or both. Init creates the request and stores it as Request. The result forms seal OnOk
 * and pass the parsed Response.Dto to a typed OnOk.
 */
using Assets.Model.Base.Network.GameServer.Dto;
using Assets.Model.Base.Network.GameServer.Utils;
using Assets.Model.Base.Network.HttpServer.Failover;

namespace Assets.Model.Base.Network.GameServer
{
    /// <summary>
    /// Uses the plain GameResponse, so subclasses implement the parameterless OnOk directly.
    /// </summary>
    public abstract class GameCmdNoResult<TIn> : BaseGameCmd<GameRequest<TIn>, GameResponse>
	{
		protected GameRequest<TIn> Init(string method, TIn data)
		{
		    var request = new GameRequest<TIn>(method, data);
			Request = request;
			return request;
		}
	}

	public abstract class GameCmd<TOut> : BaseGameCmd<GameRequest, GameResponse<TOut>>
	{
	    protected abstract void OnOk(TOut result);

		/// <summary>
		/// Builds a request with no payload, matching the non-generic GameRequest in this class's
		/// base type.
		/// </summary>
		protected GameRequest Init(string method)
		{
		    var request = new GameRequest(method);
			Request = request;
			return request;
		}

		protected sealed override void OnOk()
		{
			OnOk(Response.Dto);
		}
	}

	public abstract class GameCmd<TIn, TOut> : BaseGameCmd<GameRequest<TIn>, GameResponse<TOut>>
	{
	    protected abstract void OnOk(TOut result);

		protected GameRequest<TIn> Init(string method, TIn data)
		{
			var request = new GameRequest<TIn>(method, data);
			Request = request;
			return request;
		}

		protected sealed override void OnOk()
		{
			OnOk(Response.Dto);
		}
	}
}
