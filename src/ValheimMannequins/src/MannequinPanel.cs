/*
 * The held-items panel is created once as a single shared instance under Jotunn's front GUI canvas
 * and is rebound to whichever mannequin Show is given. Build lays out the fixed widgets, and Open
 * binds the target, blocks game input and calls Refresh. Refresh destroys every widget it made
 * before and rebuilds the set buttons and slot rows on the left. On the right it shows either the
 * matching inventory items or the look controls. Update closes the panel when the player leaves or
 * the target disappears, and every 0.4 seconds compares the target's Zdo DataRevision so it only
 * rebuilds after the stored data changes.
 */
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace ValheimMannequins;

/// <summary>
/// The held-items panel. Left: switch the set, pick a slot, and - replacing the slot list -
/// the look controls. Right: your items that fit the selected slot.
///
/// Built once and reused for every mannequin.
/// </summary>
internal class MannequinPanel : MonoBehaviour
{
    /// <summary>
    /// There is one shared instance for all mannequins; _target is the mannequin currently shown
    /// and is null whenever the panel is closed.
    /// </summary>
    private static MannequinPanel _instance;
    private Mannequin _target;

    /// <summary>
    /// Distance in world units between the player and the target; beyond it Update closes the
    /// panel.
    /// </summary>
    private const float MaxDistance = 6f;

    /// <summary>
    /// True only once the panel is built and its root is active; MannequinScroll.Hovered checks
    /// this so scrolling does not switch sets while the panel has the input.
    /// </summary>
    public static bool IsOpen
        => _instance != null && _instance._root != null && _instance._root.activeSelf;

    public static void Show(Mannequin target)
    {
        // Until GUIManager and its front canvas exist, Show does nothing and creates nothing, so a
        // later call still builds the panel.
        if (GUIManager.Instance == null || GUIManager.CustomGUIFront == null)
            return;
        if (_instance == null)
        {
            var go = new GameObject("PM_Panel");
            go.transform.SetParent(GUIManager.CustomGUIFront.transform, false);
            _instance = go.AddComponent<MannequinPanel>();
            _instance.Build(go.transform);
        }
        _instance.Open(target);
    }

    /// <summary>
    /// _dynamic tracks every widget Refresh adds to _leftRows so that Clear can destroy them.
    /// Right-pane item rows are children of _content and are destroyed separately.
    /// </summary>
    private GameObject _root;
    private RectTransform _leftRows, _content;
    private Text _rightHeader, _poseLabel, _title, _lookLabel;
    private bool _lookMode;
    private readonly System.Collections.Generic.List<GameObject> _dynamic
        = new System.Collections.Generic.List<GameObject>();
    private GameObject _scrollGo;
    /// <summary>
    /// _selected is an index into Mannequin.Slots; Open and a set switch reset it to 0.
    /// </summary>
    private int _selected;
    /// <summary>
    /// _lastRevision is the DataRevision seen at the last Refresh. _nextPoll is the unscaled time
    /// of the next revision check.
    /// </summary>
    private uint _lastRevision;
    private float _nextPoll;

    private void Build(Transform parent)
    {
        var gui = GUIManager.Instance;
        // The panel is 780 by 620 and centred, so every child position below is an offset from its
        // centre. For example, the title at y 285 sits near the top edge at 310.
        _root = gui.CreateWoodpanel(parent, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
            Vector2.zero, 780f, 620f, draggable: true);
        var p = _root.transform;

        _title = Label(p, "Mannequin", new Vector2(0f, 285f), 28, 600f, 40f).GetComponent<Text>();
        Label(p, "Tip: aim at it and press an item's hotbar key", new Vector2(-190f, 203f), 15, 360f, 24f);

        // LEFT: rows swap between the set/slot list and the look controls, so both live in
        // the one container and are rebuilt on every refresh.
        _leftRows = new GameObject("Rows", typeof(RectTransform)).GetComponent<RectTransform>();
        _leftRows.SetParent(p, false);
        // _leftRows is a zero-size rect at the panel centre, so anything Refresh adds to it uses
        // the same centre-based coordinates as the fixed widgets.
        _leftRows.anchorMin = _leftRows.anchorMax = new Vector2(0.5f, 0.5f);
        _leftRows.anchoredPosition = Vector2.zero;
        _leftRows.sizeDelta = Vector2.zero;

        _rightHeader = Label(p, "", new Vector2(190f, 203f), 15, 340f, 24f).GetComponent<Text>();

        // Right pane is a scroll view so a long item list stays inside the panel.
        var scroll = gui.CreateScrollView(p, false, true,
            8f, 4f, gui.ValheimScrollbarHandleColorBlock,
            new Color(0f, 0f, 0f, 0.35f), 340f, 380f);
        var scrollRect = scroll.GetComponent<RectTransform>();
        scrollRect.anchorMin = scrollRect.anchorMax = new Vector2(0.5f, 0.5f);
        // The 340 by 380 scroll view is centred at x 190, on the right half of the panel.
        scrollRect.anchoredPosition = new Vector2(190f, 0f);
        _scrollGo = scroll;

        var valhScroll = scroll.GetComponentInChildren<ScrollRect>(true);
        _content = valhScroll.content;
        var vlg = _content.gameObject.GetComponent<VerticalLayoutGroup>()
                  ?? _content.gameObject.AddComponent<VerticalLayoutGroup>();
        // Rows are stretched to the content width and keep their own preferred heights. The size
        // fitter below then grows the content to fit them, which is what makes the list scroll.
        vlg.childControlWidth = true;
        vlg.childControlHeight = true;
        vlg.childForceExpandWidth = true;
        vlg.childForceExpandHeight = false;
        vlg.spacing = 4f;
        vlg.padding = new RectOffset(4, 12, 4, 4);
        var csf = _content.gameObject.GetComponent<ContentSizeFitter>()
                  ?? _content.gameObject.AddComponent<ContentSizeFitter>();
        csf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        // Because of the null-conditional call, a click with no bound target does nothing.
        Button(p, "<", new Vector2(-340f, -265f), 40f, 34f,
            () => { _target?.RequestPoseStep(-1); });
        _poseLabel = Label(p, "", new Vector2(-265f, -265f), 16, 110f, 30f).GetComponent<Text>();
        Button(p, ">", new Vector2(-190f, -265f), 40f, 34f,
            () => { _target?.RequestPoseStep(+1); });
        // Flips the panel between the item view and the appearance controls.
        var lookBtn = Button(p, "Look", new Vector2(-70f, -265f), 150f, 34f, () =>
        {
            // The button only flips the flag; Refresh decides what each pane shows.
            _lookMode = !_lookMode;
            Refresh();
        });
        // The Look button's text is kept so Refresh can relabel it "Back to items" in look mode.
        _lookLabel = lookBtn.GetComponentInChildren<Text>();
        Button(p, "Rename", new Vector2(110f, -265f), 150f, 34f, Rename);
        Button(p, "Close", new Vector2(290f, -265f), 140f, 34f, Close);

        // The panel stays hidden until the first Open.
        _root.SetActive(false);
    }

    private static GameObject Label(Transform parent, string text, Vector2 pos,
        int size, float w, float h)
    {
        var gui = GUIManager.Instance;
        return gui.CreateText(text, parent, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
            pos, gui.AveriaSerifBold, size, gui.ValheimBeige, true, Color.black, w, h, false);
    }

    private static GameObject Button(Transform parent, string text, Vector2 pos,
        float w, float h, UnityEngine.Events.UnityAction onClick)
    {
        var go = GUIManager.Instance.CreateButton(text, parent,
            new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), pos, w, h);
        // Returning the GameObject lets callers change the font size or add the button to
        // _dynamic.
        go.GetComponent<Button>().onClick.AddListener(onClick);
        return go;
    }

    private void Open(Mannequin target)
    {
        _target = target;
        _selected = 0;
        _lookMode = false;
        // The scale is read from config on every Open, so a changed value applies the next time
        // the panel opens.
        _root.transform.localScale = Vector3.one * Plugin.PanelScale.Value;
        _root.SetActive(true);
        // This is paired with the BlockInput(false) in Close or OnDisable. Both only release the
        // block while the root is active, so it is released once per opening.
        GUIManager.BlockInput(true);
        Refresh();
    }

    private void Rename()
    {
        var m = _target;
        if (m == null)
            return;
        // The target is held in m first because Close sets _target to null.
        Close();
        m.RequestRename();
    }

    private void Close()
    {
        if (_root != null && _root.activeSelf)
        {
            _root.SetActive(false);
            GUIManager.BlockInput(false);
        }
        _target = null;
    }

    /// <summary>
    /// Releases the input block if the panel is disabled while still open.
    /// </summary>
    private void OnDisable()
    {
        if (_root != null && _root.activeSelf)
            GUIManager.BlockInput(false);
    }

    private void Update()
    {
        if (_root == null || !_root.activeSelf)
            return;
        var player = Player.m_localPlayer;
        // Any of these conditions closes the panel: no target, no player, a dead player, Escape,
        // or more than MaxDistance away.
        if (_target == null || player == null || player.IsDead()
            || Input.GetKeyDown(KeyCode.Escape)
            || Vector3.Distance(player.transform.position, _target.transform.position) > MaxDistance)
        {
            Close();
            return;
        }
        // The check uses unscaled time, so polling continues even when the game's time scale is
        // changed.
        if (Time.unscaledTime < _nextPoll)
            return;
        _nextPoll = Time.unscaledTime + 0.4f;
        var z = _target.Zdo;
        if (z == null)
        {
            Close();
            return;
        }
        // Changes made outside the panel, such as a hotbar swap or another client's edit, show up
        // here as a new revision and trigger a rebuild.
        if (z.DataRevision != _lastRevision)
            Refresh();
    }

    private void Clear()
    {
        foreach (var go in _dynamic)
            if (go)
                Destroy(go);
        _dynamic.Clear();
    }

    private void Refresh()
    {
        if (_target == null || _target.Zdo == null)
            return;
        // The revision is recorded before rebuilding so the next poll does not rebuild again for
        // the same change.
        _lastRevision = _target.Zdo.DataRevision;
        Clear();
        var gui = GUIManager.Instance;

        int setCount = _target.SetCount;
        int active = _target.ActiveSet;
        for (int i = 0; i < setCount; i++)
        {
            int set = i;
            // Button width is capped at 140 and spaced width + 6 apart, centred on x 0. With 3
            // sets, 700/3 - 6 = 227 is capped to 140, giving x = -146, 0 and 146. With 6 sets, the
            // width is about 110.7 and x runs from about -291.7 to 291.7.
            float bw = Mathf.Min(140f, 700f / setCount - 6f);
            float sx = (i - (setCount - 1) / 2f) * (bw + 6f);
            string setName = _target.GetSetName(set);
            // An empty name shows as "Set n" counted from one. A name longer than 11 characters is
            // cut to 10 plus an ellipsis.
            string label = setName.Length == 0 ? $"Set {set + 1}"
                : setName.Length > 11 ? setName.Substring(0, 10) + "…" : setName;
            var go = Button(_leftRows, set == active ? "> " + label + " <" : label,
                new Vector2(sx, 247f), bw, 32f, () =>
                {
                    _target.SelectSet(set);
                    // A different set may hold different items, so the slot selection returns to
                    // the first slot.
                    _selected = 0;
                    Refresh();
                });
            go.GetComponentInChildren<Text>().fontSize = 15;
            _dynamic.Add(go);
        }

        for (int i = 0; i < Mannequin.Slots.Length; i++)
        {
            int slot = i;
            // A slot can be stored yet load no item; it is then shown as unavailable instead of
            // empty.
            ItemDrop.ItemData it = _target.LoadItem(i);
            bool stored = !_target.IsEmpty(i);
            string name = it != null ? Localization.instance.Localize(it.m_shared.m_name)
                : stored ? "(unavailable item)" : "- empty -";
            string rowText = (slot == _selected ? "> " : "") + Mannequin.Slots[i].Label + ":  " + name;
            // Rows are 42 apart downward from y 165, so slot 0 is at 165 and slot 3 at 39.
            float sy = 165f - i * 42f;
            var row = Button(_leftRows, rowText, new Vector2(-215f, sy), 270f, 36f,
                () => { _selected = slot; Refresh(); });
            row.GetComponentInChildren<Text>().fontSize = 15;
            _dynamic.Add(row);
            if (stored)
            {
                var take = Button(_leftRows, "Take", new Vector2(-30f, sy), 70f, 36f, () =>
                {
                    _target.TryTake(slot, Player.m_localPlayer);
                    Refresh();
                });
                take.GetComponentInChildren<Text>().fontSize = 15;
                _dynamic.Add(take);
            }
        }

        // In look mode the scroll view is hidden and BuildLook draws its controls in _leftRows at
        // the right-hand x positions.
        _scrollGo.SetActive(!_lookMode);
        if (_lookMode)
            BuildLook();
        else
        {
            _rightHeader.text = "Your items for:  " + Mannequin.Slots[_selected].Label;
            foreach (Transform child in _content)
                Destroy(child.gameObject);
            var p = Player.m_localPlayer;
            // Items are listed only for an empty slot. An occupied slot gets a note instead, and
            // with no local player nothing is listed.
            bool filterable = p != null && _target.IsEmpty(_selected);
            if (filterable)
                foreach (var item in p.GetInventory().GetAllItems())
                {
                    // Items are listed only if the target's CanAttach accepts them for the
                    // selected slot.
                    if (!_target.CanAttach(_selected, item))
                        continue;
                    var captured = item;
                    var row = new GameObject("Row", typeof(RectTransform),
                        typeof(HorizontalLayoutGroup), typeof(LayoutElement));
                    row.transform.SetParent(_content, false);
                    var hlg = row.GetComponent<HorizontalLayoutGroup>();
                    hlg.childControlWidth = hlg.childControlHeight = true;
                    hlg.childForceExpandWidth = false;
                    hlg.childForceExpandHeight = false;
                    hlg.spacing = 6f;
                    row.GetComponent<LayoutElement>().minHeight = 36f;

                    // The item's icon next to its name.
                    var icon = new GameObject("Icon", typeof(RectTransform), typeof(Image),
                        typeof(LayoutElement));
                    icon.transform.SetParent(row.transform, false);
                    icon.GetComponent<Image>().sprite = item.GetIcon();
                    var le = icon.GetComponent<LayoutElement>();
                    le.minWidth = le.preferredWidth = 34f;
                    le.minHeight = le.preferredHeight = 34f;

                    string text = Localization.instance.Localize(item.m_shared.m_name)
                                  + (item.m_quality > 1 ? $" (Q{item.m_quality})" : "")
                                  + (p.IsItemEquiped(item) ? " [worn]" : "");
                    // The button is created with zero size; the flexible width and heights below
                    // let the row's layout size it.
                    var go = gui.CreateButton(text, row.transform, new Vector2(0.5f, 0.5f),
                        new Vector2(0.5f, 0.5f), Vector2.zero, 0f, 0f);
                    var le2 = go.AddComponent<LayoutElement>();
                    le2.flexibleWidth = 1f;
                    le2.minHeight = 34f;
                    le2.preferredHeight = 34f;
                    go.GetComponentInChildren<Text>().fontSize = 14;
                    go.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        // _selected is read at click time; the list is rebuilt on every selection
                        // change, so it matches the slot the list was built for.
                        _target.TryEquip(_selected, Player.m_localPlayer, captured);
                        Refresh();
                    });
                }
            else if (!_target.IsEmpty(_selected))
                AddNote("This slot is occupied. Take the item first.");
        }

        _title.text = _target.Label.Length > 0
            ? "Mannequin - " + _target.Label : "Mannequin";
        // The pose index is stored from zero and shown from one, so pose 0 of PoseCount reads
        // "Pose 1/PoseCount".
        _poseLabel.text = $"Pose {_target.Pose + 1}/{Mannequin.PoseCount}";
        _lookLabel.text = _lookMode ? "Back to items" : "Look";
    }

    private void BuildLook()
    {
        _rightHeader.text = "Appearance";
        var m = _target;
        // The rows are 65 apart from y 150 down to -175. The body step ignores its direction, so
        // both arrows toggle the body.
        LookRow("Body", m.IsFemale ? "Female" : "Male", null, 150f, d => m.ToggleBody());
        LookRow("Hair style", m.HairName, null, 85f, d => m.StepHair(d));
        LookRow("Hair colour", Mannequin.HairTones[m.HairToneIndex].Name,
            Mannequin.HairTones[m.HairToneIndex].Color, 20f, d => m.StepHairTone(d));
        LookRow("Beard", m.BeardName, null, -45f, d => m.StepBeard(d));
        LookRow("Skin tone", Mannequin.SkinTones[m.SkinIndex].Name,
            Mannequin.SkinTones[m.SkinIndex].Color, -110f, d => m.StepSkin(d));
        LookRow("Eye colour", Mannequin.EyeTones[m.EyeIndex].Name,
            Mannequin.EyeTones[m.EyeIndex].Color, -175f, d => m.StepEyes(d));
    }

    private void LookRow(string title, string value, Color? swatch, float y,
        System.Action<int> step)
    {
        // The title sits 24 above the row's y; the arrows and value sit 8 below it. The arrows at
        // x 45 and 335 flank the value at 190, which moves to 168 when a colour swatch takes x
        // 278.
        _dynamic.Add(Label(_leftRows, title, new Vector2(190f, y + 24f), 15, 300f, 24f));
        var prev = Button(_leftRows, "<", new Vector2(45f, y - 8f), 44f, 34f, () => { step(-1); Refresh(); });
        var next = Button(_leftRows, ">", new Vector2(335f, y - 8f), 44f, 34f, () => { step(+1); Refresh(); });
        _dynamic.Add(prev);
        _dynamic.Add(next);
        _dynamic.Add(Label(_leftRows, value, new Vector2(swatch.HasValue ? 168f : 190f, y - 8f),
            17, 150f, 30f));
        if (swatch.HasValue)
        {
            var sw = new GameObject("Swatch", typeof(RectTransform), typeof(Image));
            var rt = sw.GetComponent<RectTransform>();
            rt.SetParent(_leftRows, false);
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = new Vector2(278f, y - 8f);
            rt.sizeDelta = new Vector2(26f, 26f);
            sw.GetComponent<Image>().color = swatch.Value;
            _dynamic.Add(sw);
        }
    }

    private void AddNote(string msg)
    {
        var gui = GUIManager.Instance;
        var go = gui.CreateText(msg, _content, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
            Vector2.zero, gui.AveriaSerifBold, 15, gui.ValheimBeige, false, Color.black, 300f, 30f, false);
        // Without a minimum height, the vertical layout would give the note no row space.
        go.AddComponent<LayoutElement>().minHeight = 30f;
    }
}
