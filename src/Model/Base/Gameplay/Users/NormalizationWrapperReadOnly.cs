/*
 * Exposes the normalization time stored in the user's game data, taken once in the constructor,
 * and carries an OnNormalized event; the writable subclass sets the same field.
 */
using Assets.Model.Base.Common.Events;

namespace Assets.Model.Base.Gameplay.Users
{
	using System;
	using Data;

	public abstract class NormalizationWrapperReadOnly
	{
		protected readonly UserGameData GameData;

		public UserEvent OnNormalized = new UserEvent("OnNormalized");

		protected NormalizationWrapperReadOnly(User user)
		{
			GameData = user.GameData.MustBeUpdatable();
		}

		public DateTime Time
		{
			get { return GameData.NormalizationTime; }
		}
	}
}
