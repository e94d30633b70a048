/*
 * Reads inventory options from the sign-in parameter strings: a bare flag turns inventory on, and
 * three "name:value" entries set the storage time, the purchase slot count and the first powder
 * seconds. Each builder takes the first parameter that starts with its name. It leaves its field
 * at the default when the entry is missing or the text after the colon does not parse.
 */
using System;
using Assets.Model.Base.Gameplay.Login;

namespace Assets.Model.Base.Common.Settings {

public class InventorySettings {
  public bool Enabled;
  public TimeSpan StorageTime;
  public int PurchaseStorageSlotCount;
  public long FirstPowderSec;

  public InventorySettings(SignInResultDto dto) {
    // Enabled needs an exact match with a whole parameter, unlike the prefix matches the builders
    // use.
    Enabled = dto.SignInParameters.Contains("inventory_settings_enabled");
    BuildStorageTime(dto);
    BuildPurchaseStorageSlotCount(dto);
    BuildFirstPowderSec(dto);
  }

  void BuildStorageTime(SignInResultDto dto) {
    var keepTimeStr = dto.SignInParameters.Find(p => p != null && p.StartsWith("inventory_keep_dropped_item_sec"));
    if (keepTimeStr == null)
      return;

    double seconds;
    var tokens = keepTimeStr.Split(':');
    // Only the text between the first and second colon is read, e.g.
    // "inventory_keep_dropped_item_sec:3600" gives one hour.
    if (tokens.Length > 1 && Double.TryParse(tokens[1], out seconds))
      StorageTime = TimeSpan.FromSeconds(seconds);
  }

  void BuildPurchaseStorageSlotCount(SignInResultDto dto) {
    var storageSizeStr = dto.SignInParameters.Find(p => p != null && p.StartsWith("inventory_purchase_storage_slot_count"));
    if (storageSizeStr == null)
      return;

    int value;
    var tokens = storageSizeStr.Split(':');
    if (tokens.Length > 1 && Int32.TryParse(tokens[1], out value))
      PurchaseStorageSlotCount = value;
  }

  void BuildFirstPowderSec(SignInResultDto dto) {
    var storageSizeStr = dto.SignInParameters.Find(p => p != null && p.StartsWith("inventory_first_powder_sec"));
    if (storageSizeStr == null)
      return;

    int value;
    var tokens = storageSizeStr.Split(':');
    if (tokens.Length > 1 && Int32.TryParse(tokens[1], out value))
      FirstPowderSec = value;
  }
}

}
