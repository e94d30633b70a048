/*
 * Raises an event with each item GameObject after it is initialized, and lists the objects that
 * already exist.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Assets.Views.Base.Common.Managing
{
    public interface IItemPostInitProvider
    {
        event OnInitGameObjectDelegate ItemPostInit;
        IEnumerable<GameObject> GetExistingObjects();
    }
}
