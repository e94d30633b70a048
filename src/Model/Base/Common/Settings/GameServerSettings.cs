/*
 * Collects what the client needs to reach the game server: credentials, segment addresses,
 * cluster, refresh settings and content URL. The constructor seeds credentials with client version
 * and locale. Update from a sign-in result fills credentials, segments, ids, refresh timing and
 * content URL, then initializes HTTP failover. Update from an authenticate result picks the
 * current cluster from AppModel.Auth and builds segments from that cluster's addresses with a
 * random index.
 */
using System;
using System.Linq;

namespace Assets.Model.Base.Common.Settings
{
    using Assets.Model.Base.Gameplay.Login;
    using Assets.Model.Base.Gameplay.Login.Commands;
    using AuthenticateCmd = Assets.Model.Base.Gameplay.Login.Commands.AuthenticateCmd;
    using Assets.Model.Base.Network.HttpServer.Failover;

    public class GameServerSettings
    {
	    public GameCluster Cluster;
		
        public GameServerCredentials Credentials;

        public ServerSegmentSettings Segments;
	    
	    public bool AutoRefreshEnabled;
		
	    public int UserRefreshTimeoutSec;

		public int GameId { get; private set; }

		public string ClusterGroup { get; private set; }

		public string ContentUrl { get; private set; }

		public string ContentAddress
		{
			set { this.ContentUrl = "http://" + value; }
		}

		public GameServerSettings(string clientVersion, string locale)
		{
			this.Credentials = new GameServerCredentials
			{
				ClientVersion = clientVersion,
				Locale = locale
			};
		}
		
        public void Update(SignInResultDto dto)
        {
            this.Credentials.Update(dto);

            this.Segments = new ServerSegmentSettings(dto.ServerAddresses, dto.SegmentId);
	        this.GameId = dto.GameId;
	        this.ClusterGroup = dto.ClusterGroup;

	        this.AutoRefreshEnabled = dto.AutoRefreshEnabled;
	        // Integer division truncates, so 1500 ms becomes 1 second.
	        this.UserRefreshTimeoutSec = (int)(dto.RefreshTimeoutMs / 1000);

	        this.ContentAddress = dto.ContentAddress;

	        // Failover is set up last, after the other fields from the same dto are in place.
	        var failoverSettings = FailoverSettings.Create(dto);
	        HttpFailoverByGameServer.Initalize(failoverSettings);
        }

		public void Update(AuthenticateCmd.Output dto)
		{
			var clusters = AppModel.Auth.GetClusters();
			var clusterId = AppModel.Auth.GetCurrentClusterId();
			// A null current id matches no cluster, so Cluster stays null and the exception below
			// is thrown.
			this.Cluster = clusters.FirstOrDefault(cluster => cluster.Id == clusterId && clusterId.HasValue);
			if (this.Cluster == null)
			{
				throw new NullReferenceException("Cant find currnet cluster data in AuthenticateCmd result");
			}

			this.Credentials.Update(dto);
			// Random.Next(n) returns 0 to n-1, so with three addresses the index is 0, 1 or 2; a
			// fresh time-seeded Random is created on each call.
			this.Segments = new ServerSegmentSettings(this.Cluster.SegmentAddresses, new Random().Next(this.Cluster.SegmentAddresses.Count));
		}
    }
}
