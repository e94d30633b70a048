/*
 * Adapts UserEditCmd to commands that send no input by fixing the input type to Void and
 * forwarding each sealed hook to an input-free overload, which subclasses override instead.
 */
using System;
using Assets.Model.Base.Gameplay;

namespace Assets.Model.Base.Network.GameServer
{
	public abstract class UserEditCmd<TOut> : UserEditCmd<Void, TOut>
	{
		protected UserEditCmd()
		{
		}

		protected UserRequest<Void> Init(string method)
		{
			// The hooks read Request.Value, so Request must be set before Execute; here the value
			// is null and the request serializes to a bare RequestDto because TValue is Void.
			var request = new UserRequest<Void>(method, null);
			Request = request;
			return request;
		}

		protected virtual void Validate(UserReadContext user) {}
		protected virtual void PreEdit(UserEditContext user) {}
		protected virtual void Edit(UserEditContext user, TOut output) {}
		protected virtual void EditOnFullUserRefresh(UserEditContext user, TOut output) {}
		protected virtual bool Undo(UserEditContext user) { return false; }


		protected sealed override void Validate(UserReadContext user, Void input)
		{
			Validate(user);
		}

		protected sealed override void PreEdit(UserEditContext user, Void input)
		{
			PreEdit(user);
		}

		protected sealed override void Edit(UserEditContext user, Void input, TOut output)
		{
			Edit(user, output);
		}

		protected sealed override void EditOnFullUserRefresh(UserEditContext user, Void input, TOut output)
		{
			EditOnFullUserRefresh(user, output);
		}

		protected sealed override bool Undo(UserEditContext user, Void input)
		{
			return Undo(user);
		}
	}
}
