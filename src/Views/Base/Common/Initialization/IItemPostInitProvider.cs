/*
 * Raises a post-init event per GameObject and lists the objects that already exist.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.Base.Common.Initialization
{
	public interface IItemPostInitProvider
	{
		event OnInitGameObjectDelegate ItemPostInit;
		IEnumerable<GameObject> GetExistingObjects();
	}
}
