/*
 * Writable permission layer. SetPermissions ignores a null argument and creates the permission
 * block if it is missing. It then stores the given rank-to-flags map itself, replacing any earlier
 * map, and HasPermission reads it from there. InitImpl must have bound GameData first.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;

namespace Assets.Model.Base.Gameplay.Alliances
{
	public class AlliancePermissionWrapper	:	AlliancePermissionWrapperReadOnly
	{
		public AlliancePermissionWrapper()
		{
		}


		public void																SetPermissions		( Dictionary<int,int> permissions )
		{
			if( permissions == null )
			{
				return;
			}

			if( GameData.PermissionData == null)
			{
				GameData.PermissionData = new AlliancePermissionData();
			}

			GameData.PermissionData.PermissionByRank = permissions;
		}
	}
}
