/*
 * Builds product visibility settings from the JSON after the "products_visible:" sign-in
 * parameter, whose fields use short JSON keys. Without that parameter it returns defaults with an
 * empty device type list.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Login;

namespace Assets.Model.Base.Common.Settings {

public class ProductsVisibleSettings {
  [Json.Json("t")] public List<int> DeviceTypes;
  [Json.Json("p")] public TimeSpan Period;
  [Json.Json("v")] public double Value;
  [Json.Json("c")] public int Count;

  private ProductsVisibleSettings() {
    DeviceTypes = new List<int>();
  }

  public static ProductsVisibleSettings Create(SignInResultDto dto) {
    var pvsStr = dto.SignInParameters.Find(p => p != null && p.StartsWith("products_visible:"));
    if (pvsStr == null)
      return new ProductsVisibleSettings();

    // Splits on the first colon only, so colons inside the JSON survive.
    var i = pvsStr.IndexOf(':');
    var str = pvsStr.Substring(i + 1);
    return Json.JsonMain.FromJsonStr<ProductsVisibleSettings>(str);
  }
}

}
