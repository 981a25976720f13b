using System.Linq;
using System.Reflection;
using Jotunn.Managers;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ValheimMannequins;

/// <summary>
/// Builds the mannequin piece: a clone of the Player prefab stripped of its character
/// components, driven by the armor stand's animator controller, with Piece and WearNTear
/// settings copied from ArmorStand_Male.
/// </summary>
internal static class MannequinPrefab
{
    public const string PrefabName = "PM_Mannequin";

    /// <summary>
    /// Returns null if ArmorStand_Male has no animator controller or the Player clone fails, so
    /// callers must check.
    /// </summary>
    public static GameObject Build()
    {
        // The armor stand's animator controller provides the poses.
        var armorStand = PrefabManager.Instance.GetPrefab("ArmorStand_Male");
        // Passing true includes inactive children in the search.
        Animator standAnimator = armorStand != null ? armorStand.GetComponentInChildren<Animator>(true) : null;
        if (standAnimator == null || standAnimator.runtimeAnimatorController == null)
        {
            Jotunn.Logger.LogError("ValheimMannequins: ArmorStand_Male animator not found, cannot build the mannequin.");
            return null;
        }

        var go = PrefabManager.Instance.CreateClonedPrefab(PrefabName, "Player");
        if (go == null)
        {
            Jotunn.Logger.LogError("ValheimMannequins: failed to clone the Player prefab.");
            return null;
        }

        var ve = go.GetComponent<VisEquipment>();
        ve.m_playerComponent = null;
        ve.m_nViewOverride = null;
        ve.m_isPlayer = true;
        ve.m_isArmorStand = false;

        var visual = go.transform.Find("Visual");

        Remove<CharacterAnimEvent>(visual.gameObject);
        // Remove retries several passes, because a component cannot go while another one still
        // requires it.
        Remove<PlayerController>(go);
        Remove<FootStep>(go);
        Remove<Talker>(go);
        Remove<Skills>(go);
        Remove<ZSyncAnimation>(go);
        Remove<ZSyncTransform>(go);
        Remove<Player>(go);
        Remove<Rigidbody>(go);
        // The Player's own collider is removed here. The piece-layer hitbox below replaces it.
        Remove<CapsuleCollider>(go);

        // Every particle system, including inactive ones, is deleted together with its whole
        // GameObject.
        foreach (var ps in go.GetComponentsInChildren<ParticleSystem>(true).ToList())
            Object.DestroyImmediate(ps.gameObject);

        var devEffects = visual.Find("DevEffects");
        if (devEffects != null)
            Object.DestroyImmediate(devEffects.gameObject);

        var animator = visual.GetComponent<Animator>();
        animator.runtimeAnimatorController = standAnimator.runtimeAnimatorController;
        // AlwaysAnimate keeps the pose driven even when no renderer is visible.
        animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;

        // Persistent so the figure and its stored state survive a restart.
        var znv = go.GetComponent<ZNetView>();
        znv.m_persistent = true;
        znv.m_distant = false;

        // Collider on the piece layer so the figure can be hovered.
        var hitbox = new GameObject("Hitbox");
        hitbox.transform.SetParent(go.transform, false);
        hitbox.layer = LayerMask.NameToLayer("piece");
        var hbc = hitbox.AddComponent<CapsuleCollider>();
        hbc.center = new Vector3(0f, 0.9f, 0f);
        hbc.height = 1.8f;
        hbc.radius = 0.35f;

        var p = go.AddComponent<Piece>();
        // References into the armor stand's own hierarchy are dropped, since they would point into
        // another prefab.
        CopyPublicFields(armorStand.GetComponent<Piece>(), p, armorStand.transform);
        p.m_name = "Mannequin";
        p.m_description = "A player-shaped display figure.";

        var w = go.AddComponent<WearNTear>();
        CopyPublicFields(armorStand.GetComponent<WearNTear>(), w, armorStand.transform);
        // This piece gives no support to pieces built on it.
        w.m_supports = false;
        w.m_autoCreateFragments = false;
        // The figure has no separate new/worn/broken/wet models to switch between.
        w.m_new = w.m_worn = w.m_broken = w.m_wet = null;

        go.AddComponent<Mannequin>();

        go.layer = LayerMask.NameToLayer("piece");

        return go;
    }

    private static void Remove<T>(GameObject root) where T : Component
    {
        // A few passes: a component can't be removed while another one still requires it.
        for (int pass = 0; pass < 3; pass++)
        {
            var found = root.GetComponentsInChildren<T>(true);
            if (found.Length == 0)
                return;
            foreach (var c in found)
            {
                // DestroyImmediate throws when it can't remove its target yet - catch per
                // component so the rest of the pass still runs.
                try
                {
                    Object.DestroyImmediate(c);
                }
                catch (System.Exception e)
                {
                    Jotunn.Logger.LogDebug($"ValheimMannequins: could not remove {typeof(T).Name} yet: {e.Message}");
                }
            }
        }
        if (root.GetComponentsInChildren<T>(true).Length > 0)
            Jotunn.Logger.LogWarning($"ValheimMannequins: {typeof(T).Name} could not be removed from the mannequin prefab.");
    }

    /// <summary>
    /// Copies public instance fields onto a component of the same type. Delegate fields are
    /// skipped, references into the source prefab's own hierarchy are dropped, arrays of
    /// Unity objects become empty arrays and lists of components become new empty lists.
    /// </summary>
    private static void CopyPublicFields(Component src, Component dst, Transform srcRoot)
    {
        foreach (var f in src.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            if (typeof(System.Delegate).IsAssignableFrom(f.FieldType))
                continue;
            object val = f.GetValue(src);
            // The Unity null check also treats destroyed objects as null. A reference counts as
            // internal when its root is the source prefab's root.
            if (val is Component c && c != null && c.transform.root == srcRoot)
                val = null;
            else if (val is GameObject g && g != null && g.transform.root == srcRoot)
                val = null;
            else if (val is System.Collections.IList && f.FieldType.IsArray
                     && val is Object[])
                val = System.Array.CreateInstance(f.FieldType.GetElementType(), 0);
            else if (val is System.Collections.IList && !f.FieldType.IsArray
                     && f.FieldType.IsGenericType
                     && typeof(Component).IsAssignableFrom(f.FieldType.GetGenericArguments()[0]))
                val = System.Activator.CreateInstance(f.FieldType);
            // Everything else is assigned as-is. Value types are copied, and other reference types
            // stay shared with the armor stand's component.
            f.SetValue(dst, val);
        }
    }
}
