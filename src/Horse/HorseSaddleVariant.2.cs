using UnityEngine;

#nullable disable
namespace PelleTo.Horse
{
  /// <summary>
  /// Entscheidet per ZDO-Variable, welche Sattelteile sichtbar sind.
  /// Jeder Wert ist eine explizite Kombination (Fell, Pad) -- so sind alle vier
  /// Zustaende abgedeckt, auch "keins von beiden".
  /// </summary>
  internal static class HorseSaddleVariant
  {
    /// <summary>
    /// The ZDO key comes from a fixed string; renaming it would make stored variants read back as
    /// 0.
    /// </summary>
    private static readonly int s_variantHash = StringExtensionMethods.GetStableHashCode("pelleto_saddlevariant");

    /// <summary>Hierarchienamen der beiden Renderer im Bundle.</summary>
    private const string FurCarpetRendererName = "Fur_Carpet_LOD0";
    private const string PadRendererName = "Pad_LOD0";

    /// <summary>
    /// Die vier Kombinationen, in Reihenfolge.
    /// </summary>
    private static readonly (bool Fur, bool Pad)[] Variants = new[]
    {
      (true, true),   // beides
      (true, false),  // nur Fell
      (false, true),  // nur Pad
      (false, false)  // keins von beiden
    };

    /// <summary>
    /// A null ZDO and an unset key both give 0, the first entry with fur and pad shown.
    /// </summary>
    public static int GetVariant(ZDO zdo)
    {
      if (zdo == null)
        return 0;
      return zdo.GetInt(s_variantHash, 0);
    }

    public static int NextVariant(ZDO zdo)
    {
      int current = GetVariant(zdo);
      // Wraps from 3 back to 0, so repeated calls go through all four entries.
      return (current + 1) % Variants.Length;
    }

    public static void SetVariant(ZDO zdo, int variant)
    {
      if (zdo == null)
        return;
      zdo.Set(s_variantHash, variant);
    }

    public static void Apply(Character character)
    {
      ZNetView nview = ((Component) character).GetComponent<ZNetView>();
      int variant = GetVariant(nview?.GetZDO());
      ApplyVariant(((Component) character).transform, variant);
    }

    public static void ApplyVariant(Transform characterRoot, int variant)
    {
      Transform visual = characterRoot.Find("Visual");
      if (visual == null)
        return;
      // Maps any stored int, negative ones included, into 0..3: -1 gives ((-1 % 4) + 4) % 4 = 3.
      int index = (variant % Variants.Length + Variants.Length) % Variants.Length;
      (bool fur, bool pad) = Variants[index];
      SetActiveByName(visual, FurCarpetRendererName, fur);
      SetActiveByName(visual, PadRendererName, pad);
    }

    private static void SetActiveByName(Transform root, string name, bool active)
    {
      // Only the first transform with that exact name is toggled. Inactive ones are searched too,
      // so a hidden part can be shown again.
      foreach (Transform componentsInChild in root.GetComponentsInChildren<Transform>(true))
      {
        if (componentsInChild.name == name)
        {
          componentsInChild.gameObject.SetActive(active);
          break;
        }
      }
    }
  }
}
