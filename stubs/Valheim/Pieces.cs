// Stand-in for Valheim's building pieces (Piece, WearNTear, PrivateArea).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Piece : MonoBehaviour
{
    public enum PieceCategory { Misc, Crafting, BuildingWorkbench, Furniture }

    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public PieceCategory m_category;
}

public class WearNTear : MonoBehaviour
{
    public float m_health = 100f;
    public bool m_supports = true;
    public bool m_autoCreateFragments = true;
    public GameObject m_new, m_worn, m_broken, m_wet;
    public Action m_onDestroyed;

    /// <summary>The hammer's remove: raises m_onDestroyed and destroys the piece.</summary>
    public void Remove()
    {
        m_onDestroyed?.Invoke();
        Destroy(gameObject);
    }
}

/// <summary>A ward: inside its radius only permitted players have access.</summary>
public class PrivateArea : MonoBehaviour
{
    private static readonly List<PrivateArea> All = new List<PrivateArea>();
    public float m_radius = 10f;
    public bool m_permitLocalPlayer;

    private void Awake() => All.Add(this);
    private void OnDestroy() => All.Remove(this);

    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false)
    {
        return !All.Any(a => !a.m_permitLocalPlayer && Vector3.Distance(a.transform.position, point) <= a.m_radius + radius);
    }
}
