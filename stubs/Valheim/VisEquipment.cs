// Stand-in for Valheim's VisEquipment: each LateUpdate shows what the ZDO says (worn items, hair, beard,
// colours, body model). The items are shown by name: there is no renderer.
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class VisEquipment : MonoBehaviour
{
    public class PlayerModel
    {
        public Material m_baseMaterial;
    }

    private static readonly int[] ItemKeys =
    {
        ZDOVars.s_helmetItem, ZDOVars.s_chestItem, ZDOVars.s_legItem, ZDOVars.s_shoulderItem, ZDOVars.s_utilityItem,
        ZDOVars.s_rightItem, ZDOVars.s_leftItem, ZDOVars.s_rightBackItem, ZDOVars.s_leftBackItem,
    };

    public SkinnedMeshRenderer m_bodyModel;
    public PlayerModel[] m_models = new PlayerModel[0];
    public bool m_isPlayer;
    public bool m_isArmorStand;
    public Player m_playerComponent;
    public ZNetView m_nViewOverride;

    private readonly string[] _items = new string[ItemKeys.Length];
    private string _hair, _beard;
    private Vector3 _skin, _hairColor;
    private int _wantedModel, _model = -1;

    private void LateUpdate()
    {
        var nview = m_nViewOverride ? m_nViewOverride : GetComponent<ZNetView>();
        var zdo = nview ? nview.GetZDO() : null;
        if (zdo == null) return;
        for (int i = 0; i < ItemKeys.Length; i++) _items[i] = Prefab(zdo.GetInt(ItemKeys[i]));
        _hair = Prefab(zdo.GetInt(ZDOVars.s_hairItem));
        _beard = Prefab(zdo.GetInt(ZDOVars.s_beardItem));
        // Colours are only stored for Describe; nothing is tinted.
        _skin = zdo.GetVec3(ZDOVars.s_skinColor, Vector3.one);
        _hairColor = zdo.GetVec3(ZDOVars.s_hairColor, Vector3.one);
        _wantedModel = zdo.GetInt(ZDOVars.s_modelIndex);
        UpdateBaseModel();
    }

    private static string Prefab(int hash)
    {
        var prefab = hash != 0 ? ObjectDB.instance.GetItemPrefab(hash) : null;
        return prefab ? prefab.name : null;
    }

    /// <summary>On a model change, puts the model's base texture back on the body material.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateBaseModel()
    {
        int model = Mathf.Clamp(_wantedModel, 0, m_models.Length - 1);
        if (model == _model || !m_bodyModel) return;
        _model = model;
        // Only the first material's main texture is swapped; the game's UpdateBaseModel also sets
        // the body mesh, which PlayerModel lacks here.
        m_bodyModel.materials[0].SetTexture("_MainTex", m_models[model].m_baseMaterial.GetTexture("_MainTex"));
    }

    /// <summary>What the figure shows, for the host's screen.</summary>
    public string Describe()
    {
        var items = _items.Where(i => i != null).ToArray();
        return $"items [{string.Join(", ", items)}], body {(_model == 1 ? "female" : "male")}, hair {_hair ?? "none"}, " +
               $"beard {_beard ?? "none"}, skin {_skin}, hair colour {_hairColor}, " +
               $"texture {(m_bodyModel ? m_bodyModel.materials[0].GetTexture("_MainTex")?.name : null)}";
    }
}
