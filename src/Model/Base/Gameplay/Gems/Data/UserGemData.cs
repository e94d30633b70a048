/*
 * Holds the user's gem state as sent over JSON. It covers the inventory, the active gems, the slot
 * count, the unlocked slot ids and the next id counter. Update merges in another copy and raises
 * the change event. The two gem lists are updated item by item, with active gems matched by Id,
 * while the other fields are copied over directly. CalcHash combines every field with a
 * multiply-by-397 and xor pattern.
 */
using System.Collections.Generic;
using Assets.Model.Base.Common.Collections;
using Assets.Model.Base.Gameplay.Common.SceneObjects;

namespace Assets.Model.Base.Gameplay.Gems.Data
{
  public class UserGemData: IUpdatable<UserGemData>
  {
    [Json.JsonAttribute("g")]
    public CachedList<SceneObject, long> Gems;

    [Json.JsonAttribute("a")]
    public List<SceneObject> ActiveGems;

    /// <summary>
    /// When null, the read-only wrapper falls back to a settings value.
    /// </summary>
    [Json.JsonAttribute("s")]
    public int? ActiveGemsCount;

    [Json.JsonAttribute("l")]
    public List<int> ActivatedSlots;

    [Json.JsonAttribute("n")]
    public long NextObjectId = 1L;

    public void Update(UserEditContext user, UserGemData other)
    {
      UpdatableUtils.UpdateAll(user, ref Gems, other.Gems);
      UpdatableUtils.UpdateAll(user, ref ActiveGems, other.ActiveGems, (t, o) => t.Id == o.Id);
      NextObjectId = other.NextObjectId;
      ActiveGemsCount = other.ActiveGemsCount;
      // Assigned by reference, so after Update both objects share the same slot list instance.
      ActivatedSlots = other.ActivatedSlots;
      user.Gem.OnChanged.Enqueue();
    }

    public int CalcHash()
    {
      // The fields are folded in a fixed order, and a null ActiveGemsCount contributes 0.
      int hash = NextObjectId.GetHashCode();
      hash = hash * 397 ^ UpdatableUtils.CalcHash(Gems, g => g.CalcHash());
      hash = hash * 397 ^ UpdatableUtils.CalcHash(ActiveGems, g => g.CalcHash());
      hash = hash * 397 ^ (ActiveGemsCount == null ? 0 : ActiveGemsCount.GetHashCode());
      // This hashes the slot list contents, so two equal slot lists give the same hash.
      int slotsHash = 0;
      if (ActivatedSlots != null)
        foreach (var slot in ActivatedSlots)
          slotsHash = slotsHash * 397 ^ slot;
      hash = hash * 397 ^ slotsHash;
      return hash;
    }
  }
}
