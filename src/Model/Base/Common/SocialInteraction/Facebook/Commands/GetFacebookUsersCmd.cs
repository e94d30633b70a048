/*
 * Maps Facebook ids to game users across clusters, then loads notes for the users found in the
 * current cluster. Execute runs the inner auth command. ExecuteOkCallback records one NoteInfo per
 * Facebook id and, for each, picks the first user in the current cluster. It then hands those
 * social ids to LoadNotes. OnOk pushes every collected NoteInfo into the Facebook notes store,
 * including the ones with no user in the current cluster.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Dependencies.Build;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Base.Network.AuthServer;
using Assets.Model.Base.Network.GameServer.Dto;
using Json;

namespace Assets.Model.Base.Common.SocialInteraction.Facebook.Commands
{
	public class GetFacebookUsersCmd : BaseGetUsersCmd
	{
		public class NoteInfo
		{
			public readonly long FacebookId;
			public readonly List<ClusterUserId> Users;

			public NoteInfo(long facebookId, List<ClusterUserId> users)
			{
				FacebookId = facebookId;
				Users = users;
			}
		}

		private class Input
		{
			[JsonAttribute(("a"))]
			public int AppId;
			[JsonAttribute(("f"))]
			public long[] FacebookIds;
		}

		private class Output
		{
			[JsonAttribute(("f"))]
			public Dictionary<long, List<ClusterUserId>> FacebookIdToSocialId;
		}

		public class ClusterUserId
		{
			[JsonAttribute(("i"))]
			public long SocialId;
			[JsonAttribute(("c"))]
			public int Cluster;
		}

		private readonly List<long> _fbUsers;
		/// <summary>
		/// Filled by ExecuteOkCallback and read by OnOk. The list is never cleared.
		/// </summary>
		private readonly List<NoteInfo> _infos;

		public GetFacebookUsersCmd(List<long> fbUsers)
			: base("GetClustersSocialIdsForFacebookIds")
		{
			_fbUsers = fbUsers;
			_infos = new List<NoteInfo>();
		}

		public override void Execute()
		{
			Notifier.OnStarting();

			var cmd = new RealGetFacebookUsersCmd(_fbUsers);

			cmd.SwitchNotifierToSyncMode()
				   .IfOk(ExecuteOkCallback)
				  .IfError(c => { OnError(c.Response.FaultDto); })
				  .Execute();
		}

		protected override void OnOk()
		{
			AppModel.Social.Facebook.Notes.Update(_infos);

			Notifier.OnOk();
			Notifier.OnFinished();
		}

		protected override void OnError(FaultDto dto)
		{
			FaultDto = dto;

			Notifier.OnError();
			Notifier.OnFinished();
		}

		private void ExecuteOkCallback(IAuthCmd cmd)
		{
			var realCmd = (RealGetFacebookUsersCmd)cmd;

			var responseDto = realCmd.Response.Dto;

			// An empty response still finishes with OnOk, which updates the store with no infos.
			if (responseDto == null || responseDto.FacebookIdToSocialId == null)
			{
				OnOk();
				return;
			}

			foreach (var item in responseDto.FacebookIdToSocialId)
			{
				var fbId = item.Key;
				var users = item.Value;
				_infos.Add(new NoteInfo(fbId, users));
			}

			var currentClusterId = AppModel.Auth.GetCurrentClusterId();

			// Example: {10: [{i:5,c:1},{i:7,c:2}]} with current cluster 2 yields one social id
			// built from 7. An id with no user in cluster 2 adds nothing here.
			var socialIds = _infos
				.Where(i => i.Users != null)
				.Select(i => i.Users.Find(c => c.Cluster == currentClusterId))
				.Where(c => c != null)
				.Select(c => AuthManager.CreateSocialId(c.SocialId))
				.ToArray();

			// If LoadNotes started a request, it calls OnOk or OnError itself later.
			if (LoadNotes(socialIds))
			{
				return;
			}

			OnOk();
		}

		private class RealGetFacebookUsersCmd : AuthCmd<Input, Output>
		{
			public RealGetFacebookUsersCmd(List<long> fbUsers)
			{
				Init("GetClustersSocialIdsForFacebookIds", new Input { AppId = BuildSettings.ApplicationId, FacebookIds = fbUsers.ToArray() });
			}

			/// <summary>
			/// Left empty. The outer command handles the result in ExecuteOkCallback.
			/// </summary>
			protected override void OnOk()
			{

			}
		}
	}
}
