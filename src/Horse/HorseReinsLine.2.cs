/*
 * Draws a player's reins as one sagging line in three parts: from the left bit anchor to the left
 * hand, across to the right hand, and back to the right bit anchor. Setup runs once when riding
 * starts. It finds the bit anchors under the horse, adds this component to the player and creates
 * a child LineRenderer that carries a copy of the reins material. Every LateUpdate rebuilds all 31
 * points from the current bone positions. OnDestroy removes the child line and its material when
 * the component is destroyed on dismount.
 */
using System;
using UnityEngine;

#nullable disable
namespace PelleTo.Horse
{
  /// <summary>
  /// The high execution order puts this LateUpdate after scripts with a lower order, so the bone
  /// positions it reads already include their LateUpdate changes.
  /// </summary>
  [DefaultExecutionOrder(10000)]
  internal class HorseReinsLine : MonoBehaviour
  {
    /// <summary>
    /// Setup is the only place these references are filled. LateUpdate draws nothing while any bit
    /// anchor, hand or the line is null or destroyed.
    /// </summary>
    private Transform _bitL;
    private Transform _bitR;
    private Transform _handL;
    private Transform _handR;
    /// <summary>
    /// Only the horse's right axis is used, to set the sideways direction of the hand offsets and
    /// the rein bow. Without a horse, LateUpdate uses world right.
    /// </summary>
    private Transform _horse;
    private LineRenderer _line;
    private const int PointsPerSegment = 10;
    private const float SagBitHand = 0.3f;
    private const float SagHandHand = 0.04f;
    private const float Width = 0.02f;
    private const float HandOutward = 0.06f;
    private const float SideBow = 0.1f;
    private const float Smoothness = 0.26f;
    // Warmbraune Lederfarbe fuer die Zuegel.
    private static readonly Color ReinsTint = new Color(0.5020f, 0.1804f, 0f, 1f);

    public Transform HorseRoot => this._horse;

    public static void Setup(
      GameObject playerGo,
      Transform horseRoot,
      Transform handL,
      Transform handR)
    {
      // Does nothing when any argument is null or the player already has a reins component, so a
      // repeated call cannot add a second line.
      if (!((UnityEngine.Object) playerGo == (UnityEngine.Object) null) && !((UnityEngine.Object) horseRoot == (UnityEngine.Object) null) && !((UnityEngine.Object) handL == (UnityEngine.Object) null) && !((UnityEngine.Object) handR == (UnityEngine.Object) null) && ((UnityEngine.Object) playerGo.GetComponent<HorseReinsLine>() == (UnityEngine.Object) null))
      {
        // Prefers the dedicated reins root bones and falls back to the bit deform bones. Both
        // sides must be found, or no component is added.
        Transform transform1 = HorseReinsLine.Find(horseRoot, "Reins_Root_L") ?? HorseReinsLine.Find(horseRoot, "DEF-Bit_L");
        Transform transform2 = HorseReinsLine.Find(horseRoot, "Reins_Root_R") ?? HorseReinsLine.Find(horseRoot, "DEF-Bit_R");
        if ((UnityEngine.Object) transform1 == (UnityEngine.Object) null || (UnityEngine.Object) transform2 == (UnityEngine.Object) null)
        {
          Plugin.Log.LogWarning((object) "[PelleTo] Bit-Anker fuer Zuegel nicht gefunden -- LineRenderer-Zuegel deaktiviert.");
        }
        else
        {
          HorseReinsLine horseReinsLine = playerGo.AddComponent<HorseReinsLine>();
          horseReinsLine._bitL = transform1;
          horseReinsLine._bitR = transform2;
          horseReinsLine._handL = handL;
          horseReinsLine._handR = handR;
          horseReinsLine._horse = horseRoot;
          // The line lives on its own child object under the player, so it can be destroyed on its
          // own. World-space points let LateUpdate write bone positions directly.
          GameObject gameObject = new GameObject("PelleTo_ReinsLine");
          gameObject.transform.SetParent(playerGo.transform, false);
          LineRenderer lineRenderer = gameObject.AddComponent<LineRenderer>();
          lineRenderer.useWorldSpace = true;
          lineRenderer.alignment = LineAlignment.View;
          lineRenderer.textureMode = LineTextureMode.Stretch;
          lineRenderer.numCornerVertices = 2;
          lineRenderer.numCapVertices = 2;
          lineRenderer.widthMultiplier = 0.02f;
          lineRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
          lineRenderer.receiveShadows = true;
          lineRenderer.generateLightingData = true;
          // ReinsRope-Material aus dem AssetBundle auf einer Kopie (nie das geteilte Original).
          Material material = HorseReinsLine.CreateReinsMaterial(horseRoot);
          if ((UnityEngine.Object) material != (UnityEngine.Object) null)
            lineRenderer.material = material;
          horseReinsLine._line = lineRenderer;
        }
      }
    }

    private void LateUpdate()
    {
      if ((UnityEngine.Object) this._bitL == (UnityEngine.Object) null || (UnityEngine.Object) this._bitR == (UnityEngine.Object) null || (UnityEngine.Object) this._handL == (UnityEngine.Object) null || (UnityEngine.Object) this._handR == (UnityEngine.Object) null || (UnityEngine.Object) this._line == (UnityEngine.Object) null)
        return;
      Vector3 position1 = this._bitL.position;
      Vector3 position2 = this._handL.position;
      Vector3 position3 = this._handR.position;
      Vector3 position4 = this._bitR.position;
      Vector3 vector3 = (UnityEngine.Object) this._horse != (UnityEngine.Object) null ? this._horse.right : Vector3.right;
      float num1 = 0.06f;
      // Each hand point is moved 0.06 outward along the horse's right axis: the left hand toward
      // negative right, the right hand toward positive right. This keeps the reins from meeting in
      // one spot.
      Vector3 vector3_1 = position2 - vector3 * num1;
      Vector3 vector3_2 = position3 + vector3 * num1;
      // The count is 31 because the first segment writes t = 0 to 1 in tenths (11 points) and the
      // next two skip their shared start (10 each): 11 + 10 + 10 = 31.
      int num2 = 31;
      if (this._line.positionCount != num2)
        this._line.positionCount = num2;
      this._line.widthMultiplier = 0.02f;
      // Duennes Lederband in Warmbraun: das Material liegt auf einer eigenen Kopie,
      // die Farbe und Glaettung koennen also pro Frame gesetzt werden.
      Material material = this._line.material;
      if ((UnityEngine.Object) material != (UnityEngine.Object) null)
      {
        // Color and smoothness are written only where the shader has the property, and both the
        // _Glossiness and _Smoothness names are covered.
        if (material.HasProperty("_Color"))
          material.color = HorseReinsLine.ReinsTint;
        float num = Smoothness;
        if (material.HasProperty("_Glossiness"))
          material.SetFloat("_Glossiness", num);
        if (material.HasProperty("_Smoothness"))
          material.SetFloat("_Smoothness", num);
      }
      float num3 = 0.3f;
      float num4 = 0.1f;
      // The bit-to-hand segments sag 0.3 down and bow 0.1 outward on their own side. The span
      // between the hands only sags 0.04.
      Vector3 bulge1 = Vector3.down * num3 - vector3 * num4;
      Vector3 bulge2 = Vector3.down * num3 + vector3 * num4;
      Vector3 bulge3 = Vector3.down * 0.04f;
      int idx = 0;
      // Each call starts at the index the previous call returned, so the three segments form one
      // continuous strip that ends at index 30.
      int index1 = this.WriteSegment(idx, position1, vector3_1, bulge1, true);
      int index2 = this.WriteSegment(index1, vector3_1, vector3_2, bulge3, false);
      int index3 = this.WriteSegment(index2, vector3_2, position4, bulge2, false);
    }

    /// <summary>
    /// Writes points at t = k/10 on the straight line from a to b, each moved by bulge times the
    /// weight 1 - (2|0.5 - t|)^2. The weight is 0 at both ends and 1 in the middle; at t = 0.25 it
    /// is 1 - 0.5^2 = 0.75. Returns the next free index.
    /// </summary>
    private int WriteSegment(int idx, Vector3 a, Vector3 b, Vector3 bulge, bool includeStart)
    {
      int num1 = includeStart ? 0 : 1;
      for (int index = num1; index <= 10; ++index)
      {
        float num2 = (float) index / 10f;
        Vector3 position = Vector3.Lerp(a, b, num2);
        float num3 = 1f - Mathf.Pow(Mathf.Abs(0.5f - num2) * 2f, 2f);
        Vector3 vector3 = position + bulge * num3;
        this._line.SetPosition(idx++, vector3);
      }
      return idx;
    }

    /// <summary>
    /// AttachStop triggers this by destroying the component. The line's own material and the child
    /// object are removed together.
    /// </summary>
    private void OnDestroy()
    {
      if ((UnityEngine.Object) this._line != (UnityEngine.Object) null)
      {
        if ((UnityEngine.Object) this._line.material != (UnityEngine.Object) null)
          UnityEngine.Object.Destroy((UnityEngine.Object) this._line.material);
        UnityEngine.Object.Destroy((UnityEngine.Object) this._line.gameObject);
      }
    }

    /// <summary>
    /// Searches the whole hierarchy, including inactive objects and the root itself, and returns
    /// the first exact name match or null.
    /// </summary>
    private static Transform Find(Transform root, string name)
    {
      if ((UnityEngine.Object) root == (UnityEngine.Object) null)
        return (Transform) null;
      foreach (Transform componentsInChild in root.GetComponentsInChildren<Transform>(true))
      {
        if (componentsInChild.name == name)
          return componentsInChild;
      }
      return (Transform) null;
    }

    /// <summary>
    /// Material der Zuegel aus dem ReinsRope-AssetBundle, als Kopie -- nie das geteilte Original mutieren.
    /// Fallback auf das Belt-Material des Tiers, falls das Bundle-Material fehlt.
    /// </summary>
    private static Material CreateReinsMaterial(Transform horseRoot)
    {
      // Both branches build a new Material from the source, so the per-frame color writes in
      // LateUpdate never change a shared material. The result is null only when neither source
      // exists.
      if ((UnityEngine.Object) HorseCoatVariants.ReinsRopeMaterial != (UnityEngine.Object) null)
        return new Material(HorseCoatVariants.ReinsRopeMaterial);
      Plugin.Log.LogWarning((object) "[PelleTo] ReinsRope-Material fehlt -- falle auf Belt-Material zurueck.");
      Material beltMaterial = HorseReinsLine.FindBeltMaterial(horseRoot);
      return (UnityEngine.Object) beltMaterial != (UnityEngine.Object) null ? new Material(beltMaterial) : (Material) null;
    }

    /// <summary>
    /// Fallback: Material vom Belt-, Bridle- oder Sattelrenderer des Tiers.
    /// </summary>
    private static Material FindBeltMaterial(Transform root)
    {
      Renderer renderer = (Renderer) null;
      // A renderer whose name contains Belt is returned at once. Otherwise the first Bridle or
      // Saddle renderer found is kept. Matching ignores case.
      foreach (Renderer componentsInChild in root.GetComponentsInChildren<Renderer>(true))
      {
        if (componentsInChild.name.IndexOf("Belt", StringComparison.OrdinalIgnoreCase) >= 0)
          return componentsInChild.sharedMaterial;
        if ((UnityEngine.Object) renderer == (UnityEngine.Object) null && (componentsInChild.name.IndexOf("Bridle", StringComparison.OrdinalIgnoreCase) >= 0 || componentsInChild.name.IndexOf("Saddle", StringComparison.OrdinalIgnoreCase) >= 0))
          renderer = componentsInChild;
      }
      return (UnityEngine.Object) renderer != (UnityEngine.Object) null ? renderer.sharedMaterial : (Material) null;
    }
  }
}
