using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Jotunn.Managers;
using UnityEngine;

namespace ValheimMannequins
{
    /// <summary>
    /// A static mannequin piece. Attire is rendered through VisEquipment's own
    /// equipped-item system: we feed VisEquipment with the item visual keys it
    /// expects and keep those in sync with our own stored items.
    /// </summary>
    public class Mannequin : MonoBehaviour, Hoverable, Interactable, TextReceiver
    {
        /// <summary>
        /// Upper bound in characters: CleanName cuts every set name to this length, and the rename
        /// dialog is asked to allow the same amount.
        /// </summary>
        public const int MaxNameLength = 40;

        // Per-set name keys, so every set can have its own label.
        private static readonly int[] NameKeys = (from i in Enumerable.Range(0, MaxSets)
                                                  select (RpcSetName + "_" + i).GetStableHashCode()).ToArray();

        /// <summary>
        /// Name of the set-rename RPC; the per-set name keys also come from this text, hashing it
        /// with "_" and the set index appended.
        /// </summary>
        private const string RpcSetName = "PM_SetName";
        private const string RpcLabel = "PM_Label"; // owner -> everyone: shown label

        /// <summary>The floating nameplate above the piece. It is only created once a
        /// label appears, so an unnamed mannequin carries no plate.</summary>
        private Nameplate _plate;

        /// <summary>The label the nameplate currently shows.</summary>
        private string _shown = "";

        // Poses are picked through the child Animator's "Pose" parameter. The chosen
        // pose is stored in the ZDO and sent to every client by RPC.
        public const int PoseCount = 15;

        /// <summary>
        /// Number of gear sets kept per piece; every per-set key table is sized by it, while
        /// SetCount limits how many sets players can reach.
        /// </summary>
        public const int MaxSets = 8;
        /// <summary>
        /// Indices below this are swapped as worn gear; indices from BackFirst on go through the
        /// carry records instead.
        /// </summary>
        private const int SwapSlots = 7; // the slots a player wears: armour and both hands

        /// <summary>
        /// Short aliases used only to build the slot type lists in the static constructor.
        /// </summary>
        private const ItemDrop.ItemData.ItemType OneH = ItemDrop.ItemData.ItemType.OneHandedWeapon;
        private const ItemDrop.ItemData.ItemType TwoH = ItemDrop.ItemData.ItemType.TwoHandedWeapon;
        private const ItemDrop.ItemData.ItemType Bow = ItemDrop.ItemData.ItemType.Bow;
        private const ItemDrop.ItemData.ItemType Tool = ItemDrop.ItemData.ItemType.Tool;
        private const ItemDrop.ItemData.ItemType Torch = ItemDrop.ItemData.ItemType.Torch;
        private const ItemDrop.ItemData.ItemType Shield = ItemDrop.ItemData.ItemType.Shield;

        /// <summary>
        /// Slot table in a fixed order: 0 to 4 armour, 5 and 6 hands, 7 and 8 back.
        /// CurrentGearSlots, SwapSlots and BackFirst all rely on this order.
        /// </summary>
        public static readonly SlotDef[] Slots;
        /// <summary>
        /// Spacing of the item-data index per set, set * 16 + slot. With nine slots, set 7 slot 8
        /// gives 120, so no two slots share an index and all stay below the carry indices that
        /// start at 200.
        /// </summary>
        private const int SlotStride = 16;

        /// <summary>
        /// ZDO key hashes, all filled in by the static constructor.
        /// </summary>
        private static readonly int PoseKey;
        private static readonly int ActiveSetKey;
        /// <summary>
        /// Indexed [set, slot]. ItemKeys hold the stored prefab hash; BlobKeys are built from the
        /// same set * SlotStride + slot index that WriteSlot passes to SaveToZDO, and ClearSlot
        /// empties them.
        /// </summary>
        private static readonly int[,] ItemKeys;
        private static readonly int[,] BlobKeys;

        private const string RpcSetPose = "PM_SetPose";

        /// <summary>
        /// Humanoid hand fields found by reflection. Any of them is null if the lookup fails, and
        /// CurrentGearSlots reads them with null-conditional calls.
        /// </summary>
        private static readonly FieldInfo RightItemField;
        private static readonly FieldInfo LeftItemField;
        private static readonly FieldInfo HiddenRightItemField;
        private static readonly FieldInfo HiddenLeftItemField;

        // Body model and eye index last written into the body texture.
        private int _appliedModel = -1;
        private int _appliedEye = -1;
        // Current pose; -1 until one has been applied.
        private int _pose = -1;
        /// <summary>
        /// Cached once in Awake from this object and its children.
        /// </summary>
        private ZNetView _nview;
        private Animator _anim;
        private VisEquipment _vis;
        /// <summary>
        /// Set chosen when the rename dialog opened, so GetText and SetText keep targeting that set
        /// even if the active set changes while the dialog is open.
        /// </summary>
        private int _renameSet;

        /// <summary>
        /// Colour presets picked by index. The chosen index goes into a mod key, and the colour
        /// goes into the game's skin or hair colour key.
        /// </summary>
        public static readonly Tone[] SkinTones;
        public static readonly Tone[] HairTones;
        private static readonly int SkinIdxKey;
        private static readonly int HairIdxKey;
        /// <summary>
        /// Eye presets; index 0 leaves the model's own base texture in place.
        /// </summary>
        public static readonly Tone[] EyeTones;
        private static readonly int EyeKey;

        /// <summary>
        /// Style prefab names filled on first use and shared by every mannequin.
        /// </summary>
        private static List<string> _hairs;
        private static List<string> _beards;

        public bool IsFemale
        {
            // Model index 1 reads as female; a missing ZDO counts as not female.
            get { return Zdo != null && Zdo.GetInt(ZDOVars.s_modelIndex, 0) == 1; }
        }

        /// <summary>Independent of the body, mirroring the real game's EyeIndex.</summary>
        public int EyeIndex
        {
            // Clamped so a stored value outside the preset list still reads as a valid index.
            get { return Zdo != null ? Mathf.Clamp(Zdo.GetInt(EyeKey, 0), 0, EyeTones.Length - 1) : 0; }
        }

        private const int BackFirst = 7; // slots 7 and 8 are the back (carry) pieces
        /// <summary>
        /// Two back slots, Slots 7 and 8; this is also the column count of CarryKeys.
        /// </summary>
        private const int BackCount = 2;

        // Per set, the back items last handed to the player in a swap, so the next
        // swap can find them in the inventory and take them back.
        private static readonly int[,] CarryKeys = BuildCarryKeys();

        /// <summary>
        /// Builds the slot table, key hashes and reflection handles once per type. CarryKeys and
        /// NameKeys come from field initialisers, which run before this body.
        /// </summary>
        static Mannequin()
        {
            Slots = new[]
            {
                Def("Helmet", T(ItemDrop.ItemData.ItemType.Helmet), ZDOVars.s_helmetItem),
                Def("Chest", T(ItemDrop.ItemData.ItemType.Chest), ZDOVars.s_chestItem),
                Def("Legs", T(ItemDrop.ItemData.ItemType.Legs), ZDOVars.s_legItem),
                Def("Cape", T(ItemDrop.ItemData.ItemType.Shoulder), ZDOVars.s_shoulderItem, ZDOVars.s_shoulderItemVariant),
                Def("Utility", T(ItemDrop.ItemData.ItemType.Utility), ZDOVars.s_utilityItem),
                Def("Right hand", T(OneH, TwoH, Bow, Tool, Torch), ZDOVars.s_rightItem),
                Def("Left hand", T(Shield, OneH, Bow, Torch), ZDOVars.s_leftItem, ZDOVars.s_leftItemVariant),
                Def("Back right", T(OneH, TwoH, Tool, Torch), ZDOVars.s_rightBackItem),
                Def("Back left", T(Shield, Bow), ZDOVars.s_leftBackItem, ZDOVars.s_leftBackItemVariant),
            };

            // Stable string hashes serve as ZDO keys, so every client derives the same numbers.
            PoseKey = "PM_Pose".GetStableHashCode();
            ActiveSetKey = "PM_ActiveSet".GetStableHashCode();
            SkinIdxKey = "PM_SkinTone".GetStableHashCode();
            HairIdxKey = "PM_HairTone".GetStableHashCode();
            EyeKey = "PM_Eyes".GetStableHashCode();

            ItemKeys = new int[MaxSets, Slots.Length];
            BlobKeys = new int[MaxSets, Slots.Length];
            for (int set = 0; set < MaxSets; set++)
            {
                for (int slot = 0; slot < Slots.Length; slot++)
                {
                    // Example: set 2 slot 5 hashes "PM_item2_5" for the item key and "37_itemData"
                    // for the blob key, since 2 * 16 + 5 = 37.
                    ItemKeys[set, slot] = ("PM_item" + set + "_" + slot).GetStableHashCode();
                    BlobKeys[set, slot] = ((set * SlotStride + slot) + "_itemData").GetStableHashCode();
                }
            }

            // Non-public flags are included because the hand fields are looked up by name whatever
            // their visibility.
            const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            RightItemField = typeof(Humanoid).GetField("m_rightItem", Fields);
            LeftItemField = typeof(Humanoid).GetField("m_leftItem", Fields);
            HiddenRightItemField = typeof(Humanoid).GetField("m_hiddenRightItem", Fields);
            HiddenLeftItemField = typeof(Humanoid).GetField("m_hiddenLeftItem", Fields);

            // Each mannequin stores an index into these lists, so reordering them changes what
            // saved pieces show; indices past the end are clamped to the last entry.
            SkinTones = new[]
            {
                new Tone("Fair", new Color(1f, 1f, 1f)), new Tone("Rosy", new Color(1f, 0.85f, 0.8f)),
                new Tone("Tanned", new Color(0.8f, 0.65f, 0.5f)), new Tone("Brown", new Color(0.55f, 0.4f, 0.3f)),
                new Tone("Dark", new Color(0.35f, 0.25f, 0.2f)),
            };
            HairTones = new[]
            {
                new Tone("Blond", new Color(0.95f, 0.8f, 0.5f)), new Tone("Brown", new Color(0.45f, 0.3f, 0.15f)),
                new Tone("Black", new Color(0.1f, 0.1f, 0.1f)), new Tone("Red", new Color(0.7f, 0.25f, 0.1f)),
                new Tone("Grey", new Color(0.65f, 0.65f, 0.65f)),
            };
            EyeTones = new[]
            {
                new Tone("Default", new Color(0.25f, 0.4f, 0.8f)), new Tone("Brown", new Color(0.45f, 0.28f, 0.12f)),
                new Tone("Green", new Color(0.25f, 0.6f, 0.3f)), new Tone("Grey", new Color(0.6f, 0.62f, 0.65f)),
                new Tone("Amber", new Color(0.9f, 0.6f, 0.15f)), new Tone("Red", new Color(0.8f, 0.1f, 0.1f)),
            };
        }

        /// <summary>
        /// Shorthand that lets each slot definition list its types inline.
        /// </summary>
        private static ItemDrop.ItemData.ItemType[] T(params ItemDrop.ItemData.ItemType[] types)
        {
            return types;
        }

        /// <summary>
        /// Variant and quality keys default to 0, which means the slot has none and the writers
        /// skip them.
        /// </summary>
        private static SlotDef Def(string label, ItemDrop.ItemData.ItemType[] types, int visual, int variant = 0, int quality = 0)
        {
            return new SlotDef { Label = label, Types = types, VisualKey = visual, VariantKey = variant, QualityKey = quality };
        }

        public int Pose
        {
            get { return _pose; }
        }

        public ZDO Zdo
        {
            // Null when the view is missing or has no ZDO; members that can run without one check
            // this.
            get { return _nview != null ? _nview.GetZDO() : null; }
        }

        private void Awake()
        {
            // _anim and _vis may end up null, and ApplyPose, OnBodyUpdated and OnDestroy check for
            // that.
            _nview = GetComponent<ZNetView>();
            // The seat's Animator lives on a child of the actor.
            _anim = GetComponentInChildren<Animator>(true);
            _vis = GetComponent<VisEquipment>();

            // Without a ZDO, no RPC is registered and no map entry is added; only the configured
            // default pose is shown.
            if (Zdo != null)
            {
                if (_vis != null) ByVis[_vis] = this; // lets the Harmony patch find us
                // Registered on every client so that broadcasts reach each copy of the piece.
                _nview.Register<int>(RpcSetPose, RPC_SetPose);
                _nview.Register<int, string>(RpcSetName, RPC_SetName);
                _nview.Register<string>(RpcLabel, RPC_Label);
                // Shows the stored name at once, so a loaded piece has its plate without waiting
                // for a broadcast.
                ShowLabel(Label);

                // Return the stored gear when the piece is destroyed.
                var worn = GetComponent<WearNTear>();
                if (worn != null) worn.m_onDestroyed += OnDestroyed;

                // A stored pose wins; the configured default applies only when no pose has been
                // stored.
                ApplyPose(Zdo.GetInt(PoseKey, Plugin.DefaultPose.Value));
            }
            else
            {
                ApplyPose(Plugin.DefaultPose.Value);
            }
        }

        /// <summary>Hands any equipped gear back when the mannequin is removed, so the
        /// items are dropped rather than hidden inside a destroyed object. Only the
        /// piece's owner does this, so the items are recovered exactly once however
        /// many clients see the destruction.</summary>
        private void OnDestroyed()
        {
            if (!_nview.IsOwner()) return;

            // Loops over all MaxSets rather than SetCount, so sets hidden by a lower setting are
            // still returned.
            for (int set = 0; set < MaxSets; set++)
            {
                for (int i = 0; i < Slots.Length; i++)
                {
                    // Empty slots are skipped before any load is tried.
                    if (Zdo.GetInt(ItemKeys[set, i], 0) == 0) continue;
                    var item = LoadItem(set, i);
                    if (item == null)
                    {
                        // Only gear whose prefab has gone is lost.
                        Jotunn.Logger.LogWarning($"ValheimMannequins: could not return item in set {set + 1} slot '{Slots[i].Label}' (prefab no longer exists).");
                        continue;
                    }

                    // Drop point 0.8 above the piece's origin, scattered up to 0.3 in any
                    // direction so the items do not land on one spot.
                    var at = transform.position + Vector3.up * 0.8f + UnityEngine.Random.insideUnitSphere * 0.3f;
                    ItemDrop.DropItem(item, 0, at, Quaternion.identity);
                    // Clearing after each drop leaves a hash of 0, so a second run skips the slot.
                    ClearSlot(set, i);
                }
            }
        }

        private void ApplyPose(int pose)
        {
            // Out-of-range requests are clamped; for example, 20 becomes 14.
            pose = Mathf.Clamp(pose, 0, PoseCount - 1);
            // Asking for the current pose does nothing, and without an Animator _pose stays -1.
            if (pose == _pose || _anim == null) return;
            _pose = pose;

            // Sample the clip for a moment, then switch the animator off so the pose holds.
            _anim.enabled = true;
            _anim.speed = 1f;
            _anim.SetInteger("Pose", pose);

            // Thirty steps of 0.05 s advance the clip by 1.5 seconds at speed 1 before the
            // animator is switched off.
            for (int i = 0; i < 30; i++) _anim.Update(0.05f);
            _anim.enabled = false;
        }

        /// <summary>Maps each body's VisEquipment to its mannequin, so the Harmony
        /// patch can find the mannequin whose body was rebuilt.</summary>
        internal static readonly Dictionary<VisEquipment, Mannequin> ByVis = new Dictionary<VisEquipment, Mannequin>();

        /// <summary>
        /// Runs on every client: each one applies the pose locally, and only the owner stores the
        /// clamped value held in _pose.
        /// </summary>
        private void RPC_SetPose(long sender, int pose)
        {
            ApplyPose(pose);
            if (_nview.IsOwner()) _nview.GetZDO().Set(PoseKey, _pose);
        }

        public void RequestPoseStep(int delta)
        {
            if (!HasAccess(flash: true)) return;
            // Wraps in both directions: from pose 0 with delta -1, (-1 % 15 + 15) % 15 = 14; from
            // 14 with +1 the result is 0; from the initial -1 with +1 it is 0.
            int next = ((_pose + delta) % PoseCount + PoseCount) % PoseCount;
            // Sent to everybody, including this client, so the local pose changes through the same
            // handler.
            _nview.InvokeRPC(ZNetView.Everybody, RpcSetPose, next);
        }

        // ===== names =====

        private static string CleanName(string text)
        {
            // Null becomes empty, and angle brackets are dropped so the name cannot form rich-text
            // tags. The text is then trimmed and cut to 40 characters; for example, "  <b>Odin</b>
            // " becomes "bOdin/b".
            text = (text ?? "").Replace("<", "").Replace(">", "").Trim();
            return text.Length <= MaxNameLength ? text : text.Substring(0, MaxNameLength);
        }

        /// <summary>A named set's own name (empty when it has none).</summary>
        public string GetSetName(int set)
        {
            // set must be 0 to MaxSets - 1 because NameKeys is indexed directly.
            return Zdo == null ? "" : Zdo.GetString(NameKeys[set], "");
        }

        /// <summary>The active set's own name, which is what the floating label shows.
        /// Empty when the active set has none - no inherited name is shown.</summary>
        public string Label
        {
            get { return GetSetName(ActiveSet); }
        }

        private void ShowLabel(string name)
        {
            // Cleaned here as well, since RPC_Label passes received text straight in.
            name = CleanName(name);
            // _shown backs GetHoverName, so it is updated even when no plate exists.
            _shown = name;

            if (_plate == null)
            {
                if (name.Length == 0) return; // unnamed piece: no plate above its head
                _plate = Nameplate.Create(transform);
            }

            // Once created, the plate is kept; clearing the name just sets blank text.
            _plate.SetText(name);
        }

        /// <summary>Everyone needs to know, not just the body owner: the label floats
        /// above the piece for every nearby player.</summary>
        private void BroadcastLabel()
        {
            // Receivers only display the text and store nothing; this is called after the active
            // set or its name changes.
            _nview.InvokeRPC(ZNetView.Everybody, RpcLabel, Label);
        }

        private void RPC_Label(long sender, string name)
        {
            ShowLabel(name);
        }

        private void RPC_SetName(long sender, int set, string name)
        {
            // Every client receives this RPC, but only the owner writes, and an out-of-range set
            // from any sender is ignored.
            if (!_nview.IsOwner() || set < 0 || set >= MaxSets) return;
            // Cleaned again on the owner, whatever the sender already did.
            name = CleanName(name);
            _nview.GetZDO().Set(NameKeys[set], name);

            // Renaming a different set than the one showing changes nothing a
            // floating label would display.
            if (set == ActiveSet) BroadcastLabel();
        }

        public void RequestRename()
        {
            // Needs access and a text-input UI; the set captured here is the one that GetText
            // prefills and SetText renames.
            if (!HasAccess(flash: true) || TextInput.instance == null) return;
            _renameSet = ActiveSet;
            TextInput.instance.RequestText(this, $"Name of set {_renameSet + 1} (empty = none)", MaxNameLength);
        }

        public string GetText()
        {
            return GetSetName(_renameSet);
        }

        public void SetText(string text)
        {
            if (!HasAccess(flash: true)) return;
            // The owner does the write through RPC_SetName, so a client without ownership can
            // rename without claiming it.
            _nview.InvokeRPC(ZNetView.Everybody, RpcSetName, _renameSet, CleanName(text));
        }

        // ===== eyes =====

        public void StepEyes(int delta)
        {
            // Unlike names and poses, eye and style changes write the ZDO directly, so ownership
            // is claimed first.
            if (!HasAccess(flash: true) || !TakeOwnership()) return;
            // delta % length is added before wrapping: index 0 with delta -1 gives (0 - 1 + 6) % 6
            // = 5, and delta -7 gives the same result.
            Zdo.Set(EyeKey, (EyeIndex + delta % EyeTones.Length + EyeTones.Length) % EyeTones.Length);
        }

        // ===== lifecycle =====

        private void OnDestroy()
        {
            // Drops this piece's entry so the map no longer points at a destroyed mannequin.
            if (_vis != null) ByVis.Remove(_vis);
        }

        // Called by the Harmony patch whenever VisEquipment has rebuilt a body model.
        // The eye texture is only written again when the body or the eyes changed.
        internal void OnBodyUpdated()
        {
            var zdo = Zdo;
            // There must be a built body model to write the texture into.
            if (zdo == null || _vis == null || _vis.m_bodyModel == null) return;

            // Clamped to the model array so a bad stored index cannot go out of bounds.
            int modelIndex = Mathf.Clamp(zdo.GetInt(ZDOVars.s_modelIndex, 0), 0, _vis.m_models.Length - 1);
            int eye = EyeIndex;
            // Skips unchanged body and eye pairs; the -1 start values make the first call always
            // write.
            if (modelIndex == _appliedModel && eye == _appliedEye) return;
            _appliedModel = modelIndex;
            _appliedEye = eye;
            // The model's base texture is the fallback. Eye 0 uses it unchanged, and other eyes
            // use what EyeTextures.Get returns for that eye, model and base, written into the
            // body's first material.
            var baked = _vis.m_models[modelIndex].m_baseMaterial.GetTexture("_MainTex");
            _vis.m_bodyModel.materials[0].SetTexture("_MainTex", eye == 0 ? baked : EyeTextures.Get(eye, modelIndex, baked));
        }

        // ===== hair and beards =====

        private static List<string> StyleNames(string prefix)
        {
            var names = new List<string>();
            // Returns an empty list before ObjectDB exists; the Hairs and Beards getters then
            // retry on the next read.
            if (ObjectDB.instance == null) return names;
            foreach (var prefab in ObjectDB.instance.GetAllItems(ItemDrop.ItemData.ItemType.Customization, prefix))
            {
                // Names ending in None are skipped, because index 0 already stands for bare.
                if (prefab.gameObject.name.EndsWith("None")) continue;
                names.Add(prefab.gameObject.name);
            }
            // Shortest first, like PlayerCustomizaton: HairViking1 sorts before Hair1.
            names.Sort((a, b) => a.Length == b.Length ? string.CompareOrdinal(a, b) : a.Length.CompareTo(b.Length));
            // Sorted by length and then ordinally, so "Hair2" comes before "Hair10"; this order is
            // the stepping order.
            return names;
        }
        /// <summary>
        /// The result is kept only once it is non-empty, so an early empty list does not stick.
        /// </summary>
        private static List<string> Hairs => _hairs is { Count: > 0 } ? _hairs : _hairs = StyleNames("Hair");
        private static List<string> Beards => _beards is { Count: > 0 } ? _beards : _beards = StyleNames("Beard");

        private static string Pretty(string prefabName, string prefix)
        {
            // Strips the prefix for display: "Beard5" shows as "Style 5", and other names show as
            // they are.
            return prefabName.StartsWith(prefix) ? "Style " + prefabName.Substring(prefix.Length) : prefabName;
        }

        /// <summary>Index of the stored style within the list, 0 = bare. Resolved by
        /// name hash, so an unknown piece simply shows as None.</summary>
        private int StyleIndex(int zdoKey, List<string> list)
        {
            // The stored value is the stable hash of the style's prefab name, or 0 for bare.
            int hash = Zdo != null ? Zdo.GetInt(zdoKey, 0) : 0;
            if (hash == 0) return 0;
            // Gives the list position plus one, so a hash with no match falls back to 0 (None).
            int at = list.FindIndex(n => n.GetStableHashCode() == hash);
            return at >= 0 ? at + 1 : 0;
        }

        /// <summary>
        /// A non-zero index i names list entry i - 1.
        /// </summary>
        public string HairName => StyleIndex(ZDOVars.s_hairItem, Hairs) == 0 ? "None" : Pretty(Hairs[StyleIndex(ZDOVars.s_hairItem, Hairs) - 1], "Hair");
        public string BeardName => StyleIndex(ZDOVars.s_beardItem, Beards) == 0 ? "None" : Pretty(Beards[StyleIndex(ZDOVars.s_beardItem, Beards) - 1], "Beard");
        /// <summary>
        /// Stored tone indices are clamped, so a value past the end shows the last tone.
        /// </summary>
        public int SkinIndex => Zdo != null ? Mathf.Clamp(Zdo.GetInt(SkinIdxKey, 0), 0, SkinTones.Length - 1) : 0;
        public int HairToneIndex => Zdo != null ? Mathf.Clamp(Zdo.GetInt(HairIdxKey, 0), 0, HairTones.Length - 1) : 0;

        private void StepStyle(int zdoKey, List<string> list, int delta)
        {
            if (!HasAccess(flash: true) || !TakeOwnership()) return;
            // The options include bare at 0. With 3 styles there are 4 options, and stepping +1
            // from 3 gives 0, which stores hash 0.
            int options = list.Count + 1;
            int at = ((StyleIndex(zdoKey, list) + delta) % options + options) % options;
            Zdo.Set(zdoKey, at == 0 ? 0 : list[at - 1].GetStableHashCode());
        }
        public void StepHair(int delta) { StepStyle(ZDOVars.s_hairItem, Hairs, delta); }
        public void StepBeard(int delta) { StepStyle(ZDOVars.s_beardItem, Beards, delta); }

        private void StepTone(int idxKey, int colorKey, Tone[] tones, int current, int delta)
        {
            if (!HasAccess(flash: true) || !TakeOwnership()) return;
            // Same wrapping as the other steppers; for example, 5 tones at index 4 with +1 gives
            // 0.
            int at = ((current + delta) % tones.Length + tones.Length) % tones.Length;
            Color c = tones[at].Color;
            // The index is the mod's own record; the colour goes into the game's colour key as an
            // RGB vector.
            Zdo.Set(idxKey, at);
            Zdo.Set(colorKey, new Vector3(c.r, c.g, c.b));
        }
        public void StepSkin(int delta) { StepTone(SkinIdxKey, ZDOVars.s_skinColor, SkinTones, SkinIndex, delta); }
        public void StepHairTone(int delta) { StepTone(HairIdxKey, ZDOVars.s_hairColor, HairTones, HairToneIndex, delta); }

        public void ToggleBody()
        {
            if (!HasAccess(flash: true) || !TakeOwnership()) return;
            // Flips between model 0 and model 1.
            Zdo.Set(ZDOVars.s_modelIndex, IsFemale ? 0 : 1);
        }

        public bool HasAccess(bool flash)
        {
            // Access follows the private-area check at the piece's position, with flash passed
            // through to it.
            return _nview != null && _nview.IsValid() && PrivateArea.CheckAccess(transform.position, 0f, flash, false);
        }

        private bool TakeOwnership()
        {
            // Returns whether this client owns the view after a claim attempt; callers stop when
            // it is false.
            if (!_nview.IsValid()) return false;
            if (!_nview.IsOwner()) _nview.ClaimOwnership();
            return _nview.IsOwner();
        }

        // ===== gear sets =====

        public int SetCount
        {
            // The configured count clamped to 1 to MaxSets; for example, 0 gives 1 and 12 gives 8.
            get { return Mathf.Clamp(Plugin.SetCount.Value, 1, MaxSets); }
        }

        public int ActiveSet
        {
            get
            {
                var zdo = Zdo;
                // Clamped against SetCount, so after the setting is lowered, a higher stored set
                // reads as the last reachable one while the stored value stays unchanged.
                return zdo != null ? Mathf.Clamp(zdo.GetInt(ActiveSetKey, 0), 0, SetCount - 1) : 0;
            }
        }

        public bool IsEmpty(int slot)
        {
            return IsEmpty(ActiveSet, slot);
        }

        public bool IsEmpty(int set, int slot)
        {
            // A missing ZDO reads as empty.
            return Zdo == null || Zdo.GetInt(ItemKeys[set, slot], 0) == 0;
        }

        public ItemDrop.ItemData LoadItem(int slot)
        {
            return LoadItem(ActiveSet, slot);
        }

        /// <summary>Rebuilds a stored item from its prefab hash and the item data saved
        /// alongside it. Null when the slot is empty or the prefab no longer exists.</summary>
        public ItemDrop.ItemData LoadItem(int set, int slot)
        {
            var zdo = Zdo;
            if (zdo == null) return null;
            int hash = zdo.GetInt(ItemKeys[set, slot], 0);
            if (hash == 0) return null;

            // No ObjectDB, an unknown hash, or a prefab without ItemDrop all lead to null.
            var prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(hash) : null;
            var drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            if (drop == null) return null;

            // Starts from the prefab's default item data, then overlays the data saved under this
            // set's index.
            var item = drop.m_itemData.Clone();
            item.m_dropPrefab = prefab;
            ItemDrop.LoadFromZDO(item, zdo, set * SlotStride + slot);
            // Stack is forced to 1 and the equipped flag cleared after loading.
            item.m_stack = 1;
            item.m_equipped = false;
            return item;
        }

        public void SelectSet(int set)
        {
            // The range check is against SetCount, not MaxSets; if any check fails, the active set
            // stays unchanged.
            if (set < 0 || set >= SetCount || !HasAccess(flash: true) || !TakeOwnership()) return;
            Zdo.Set(ActiveSetKey, set);
            // Visual keys and the label both depend on the active set, so both are refreshed.
            RewriteVisuals();
            BroadcastLabel();
        }

        public void StepSet(int delta)
        {
            int count = SetCount;
            // Wraps like the other steppers: with 3 sets, from set 0 with -1 gives 2.
            SelectSet(((ActiveSet + delta) % count + count) % count);
        }

        /// <summary>Copies the active set's items into the VisEquipment keys, which is
        /// what rebuilds the worn model.</summary>
        private void RewriteVisuals()
        {
            // Assumes a ZDO; it is called only from SelectSet and SwapWithPlayer, both after
            // ownership was taken.
            var zdo = Zdo;
            int set = ActiveSet;
            for (int i = 0; i < Slots.Length; i++)
            {
                var def = Slots[i];
                // A stored slot whose prefab fails to load is shown empty but keeps its stored
                // hash.
                var item = zdo.GetInt(ItemKeys[set, i], 0) != 0 ? LoadItem(set, i) : null;
                // The visual key holds the prefab-name hash, the same value that WriteSlot puts in
                // ItemKeys.
                zdo.Set(def.VisualKey, item != null ? item.m_dropPrefab.name.GetStableHashCode() : 0);
                // Variant and quality keys are written only for slots that define them.
                if (def.VariantKey != 0) zdo.Set(def.VariantKey, item != null ? item.m_variant : 0);
                if (def.QualityKey != 0) zdo.Set(def.QualityKey, item != null ? item.m_quality : 0);
            }
        }

        private void WriteSlot(int set, int slot, ItemDrop.ItemData item)
        {
            var zdo = Zdo;
            var def = Slots[slot];
            // Saves a stack-1, unequipped version of the item.
            var copy = CleanCopy(item);
            int hash = copy.m_dropPrefab.name.GetStableHashCode();
            zdo.Set(ItemKeys[set, slot], hash);
            // The item data goes under set * SlotStride + slot, the index LoadItem reads back.
            ItemDrop.SaveToZDO(copy, zdo, set * SlotStride + slot);

            // Only the worn set is shown on the body.
            if (set != ActiveSet) return;
            // For the active set, the visual keys change at once, without a full RewriteVisuals
            // pass.
            zdo.Set(def.VisualKey, hash);
            if (def.VariantKey != 0) zdo.Set(def.VariantKey, copy.m_variant);
            if (def.QualityKey != 0) zdo.Set(def.QualityKey, copy.m_quality);
        }

        private void ClearSlot(int set, int slot)
        {
            var zdo = Zdo;
            var def = Slots[slot];
            zdo.Set(ItemKeys[set, slot], 0);
            // The blob is emptied along with the hash; BlobKeys match the index that WriteSlot
            // saved under.
            zdo.Set(BlobKeys[set, slot], new byte[0]);

            // Slots of other sets change no visual keys.
            if (set != ActiveSet) return;
            zdo.Set(def.VisualKey, 0);
            if (def.VariantKey != 0) zdo.Set(def.VariantKey, 0);
            if (def.QualityKey != 0) zdo.Set(def.QualityKey, 0);
        }

        /// <summary>Whether the item's type belongs in the slot and the item can be
        /// shown there: chest and leg pieces are skinned, everything else needs an
        /// attach point on its prefab.</summary>
        public bool CanAttach(int slot, ItemDrop.ItemData item)
        {
            // Items without shared data or a drop prefab are rejected, because the checks below
            // need both.
            if (item == null || item.m_shared == null || item.m_dropPrefab == null) return false;

            // An attach override, when set, takes the place of the item type.
            var type = item.m_shared.m_attachOverride != ItemDrop.ItemData.ItemType.None
                ? item.m_shared.m_attachOverride
                : item.m_shared.m_itemType;
            // The type must be in the slot's list; for example, a shield fits only Left hand and
            // Back left.
            if (Array.IndexOf(Slots[slot].Types, type) < 0) return false;
            // Chest and leg pieces skip the attach-point search.
            if (type == ItemDrop.ItemData.ItemType.Chest || type == ItemDrop.ItemData.ItemType.Legs) return true;

            // Only direct children of the prefab root are searched for an attach point.
            var root = item.m_dropPrefab.transform;
            for (int i = 0; i < root.childCount; i++)
            {
                string child = root.GetChild(i).gameObject.name;
                if (child == "attach" || child == "attach_skin") return true;
            }
            return false;
        }

        public bool TryEquip(int slot, Player player, ItemDrop.ItemData item)
        {
            // Checks run in order: access, fit, ownership, empty slot, and that the item is still
            // in the inventory.
            if (player == null || item == null || !HasAccess(flash: true)) return false;
            if (!CanAttach(slot, item))
            {
                player.Message(MessageHud.MessageType.Center, "That item does not fit this slot.");
                return false;
            }
            if (!TakeOwnership()) return false;

            int set = ActiveSet;
            if (!IsEmpty(set, slot))
            {
                player.Message(MessageHud.MessageType.Center, "That slot is already occupied.");
                return false;
            }

            var inventory = player.GetInventory();
            if (!inventory.ContainsItem(item)) return false;
            // Recorded before the write so an equipped item can be unequipped before it leaves the
            // inventory.
            bool wasEquipped = player.IsItemEquiped(item);

            try
            {
                // The item is stored first and then removed from the player; if removal fails or
                // throws, the slot is cleared, so the item is never both kept and stored.
                WriteSlot(set, slot, item);
                if (wasEquipped) player.UnequipItem(item, true);
                if (!inventory.RemoveOneItem(item))
                {
                    ClearSlot(set, slot);
                    return false;
                }
            }
            catch (Exception e)
            {
                Jotunn.Logger.LogError("ValheimMannequins: equip failed, rolling back: " + e);
                ClearSlot(set, slot);
                return false;
            }
            return true;
        }

        public bool TryTake(int slot, Player player)
        {
            if (player == null || !HasAccess(flash: true)) return false;
            if (!TakeOwnership()) return false;

            int set = ActiveSet;
            // An empty slot returns false without any message.
            if (IsEmpty(set, slot)) return false;

            var item = LoadItem(set, slot);
            if (item == null)
            {
                player.Message(MessageHud.MessageType.Center, "This item can no longer be loaded (missing mod?).");
                return false;
            }

            var inventory = player.GetInventory();
            // Space is checked first, and the slot is cleared only after AddItem succeeds, so a
            // failed add leaves the item stored.
            if (!inventory.CanAddItem(item, -1))
            {
                player.Message(MessageHud.MessageType.Center, "$msg_inventoryfull");
                return false;
            }
            if (!inventory.AddItem(item)) return false;

            ClearSlot(set, slot);
            return true;
        }

        /// <summary>Sorts the player's equipped items into the mannequin's worn slots:
        /// 0 helmet, 1 chest, 2 legs, 3 shoulder, 4 utility, 5 right hand, 6 left hand.</summary>
        private static void CurrentGearSlots(Player player, ItemDrop.ItemData[] worn)
        {
            // Hand items come from Humanoid fields through reflection; when the visible field is
            // missing or holds null, the hidden one is used.
            var right = (RightItemField?.GetValue(player) ?? HiddenRightItemField?.GetValue(player)) as ItemDrop.ItemData;
            var left = (LeftItemField?.GetValue(player) ?? HiddenLeftItemField?.GetValue(player)) as ItemDrop.ItemData;

            // Each equipped item goes to its slot only if that slot is still free; a second item
            // for a taken slot is ignored.
            foreach (var item in player.GetInventory().GetEquippedItems())
            {
                int slot;
                switch (item.m_shared.m_itemType)
                {
                    case ItemDrop.ItemData.ItemType.Helmet:
                        slot = 0;
                        break;
                    case ItemDrop.ItemData.ItemType.Chest:
                        slot = 1;
                        break;
                    case ItemDrop.ItemData.ItemType.Legs:
                        slot = 2;
                        break;
                    case ItemDrop.ItemData.ItemType.Shoulder:
                        slot = 3;
                        break;
                    case ItemDrop.ItemData.ItemType.Utility:
                        slot = 4;
                        break;
                    default:
                        // Items that are neither shields nor right-hand types get no slot. Hand
                        // items match the right or left field by reference first; otherwise a
                        // shield takes the left hand, and anything else takes the right hand if
                        // free, else the left.
                        var type = item.m_shared.m_itemType;
                        if (type != Shield && Array.IndexOf(Slots[5].Types, type) < 0) slot = -1;
                        else if (item == right) slot = 5;
                        else if (item == left) slot = 6;
                        else if (type == Shield) slot = 6;
                        else slot = worn[5] == null ? 5 : 6;
                        break;
                }
                if (slot >= 0 && worn[slot] == null) worn[slot] = item;
            }
        }

        /// <summary>
        /// Runs as a field initialiser, before the static constructor body.
        /// </summary>
        private static int[,] BuildCarryKeys()
        {
            var keys = new int[MaxSets, BackCount];
            for (int set = 0; set < MaxSets; set++)
            {
                for (int back = 0; back < BackCount; back++)
                {
                    keys[set, back] = ("PM_carry" + set + "_" + back).GetStableHashCode();
                }
            }
            return keys;
        }

        private static int CarryIndex(int set, int back)
        {
            // Carry data indices start at 200; for example, set 3 back 1 gives 207, clear of the 0
            // to 120 slot indices.
            return 200 + set * BackCount + back;
        }

        private ItemDrop.ItemData LoadCarry(int set, int back)
        {
            var zdo = Zdo;
            // Reads the back item a set last handed out, in the same way LoadItem reads a slot,
            // but through CarryKeys and the carry index.
            int hash = zdo.GetInt(CarryKeys[set, back], 0);
            if (hash == 0) return null;

            var prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(hash) : null;
            var drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            if (drop == null) return null;

            var item = drop.m_itemData.Clone();
            item.m_dropPrefab = prefab;
            ItemDrop.LoadFromZDO(item, zdo, CarryIndex(set, back));
            return item;
        }

        private void WriteCarry(int set, int back, ItemDrop.ItemData item)
        {
            var copy = CleanCopy(item);
            // The prefab-name hash and the data blob are written together, like WriteSlot does.
            Zdo.Set(CarryKeys[set, back], copy.m_dropPrefab.name.GetStableHashCode());
            ItemDrop.SaveToZDO(copy, Zdo, CarryIndex(set, back));
        }

        private void ClearCarry(int set, int back)
        {
            Zdo.Set(CarryKeys[set, back], 0);
            // The blob key is built the same way as BlobKeys, from the carry index.
            Zdo.Set((CarryIndex(set, back) + "_itemData").GetStableHashCode(), new byte[0]);
        }

        /// <summary>Finds the inventory item that best matches a remembered one: same
        /// prefab, quality, variant and crafter, and the closest durability.</summary>
        private static ItemDrop.ItemData FindCarried(Inventory inventory, ItemDrop.ItemData desc, ICollection<ItemDrop.ItemData> exclude)
        {
            // Nothing is remembered, so there is nothing to reclaim.
            if (desc == null) return null;
            string prefabName = desc.m_dropPrefab.name;
            ItemDrop.ItemData best = null;
            float bestDiff = float.MaxValue;

            foreach (var item in inventory.GetAllItems())
            {
                // Items already claimed, such as worn gear, are skipped so one inventory item is
                // not taken twice.
                if (exclude.Contains(item) || item.m_dropPrefab == null || item.m_dropPrefab.name != prefabName) continue;
                // Prefab, quality, variant and crafter must all match exactly.
                if (item.m_quality != desc.m_quality || item.m_variant != desc.m_variant || item.m_crafterID != desc.m_crafterID) continue;

                float diff = Mathf.Abs(item.m_durability - desc.m_durability);
                // Strict less-than keeps the first of equally close items; remembered durability
                // 100 with candidates at 90 and 105 picks 105.
                if (diff < bestDiff)
                {
                    best = item;
                    bestDiff = diff;
                }
            }
            return best;
        }

        private static ItemDrop.ItemData CleanCopy(ItemDrop.ItemData item)
        {
            // Used by every writer so that stored data always has stack 1 and no equipped flag.
            var copy = item.Clone();
            copy.m_stack = 1;
            copy.m_equipped = false;
            return copy;
        }

        /// <summary>Swaps the player's worn gear with the given set. The set's back
        /// pieces go to the player's inventory, and the back pieces handed out by the
        /// previous swap are taken back. Any failure rolls the inventory back.</summary>
        public bool SwapWithPlayer(Player player, int set)
        {
            if (player == null) return false;
            // Only sets below SetCount can be swapped.
            if (set < 0 || set >= SetCount)
            {
                player.Message(MessageHud.MessageType.Center, $"This mannequin has {SetCount} gear set(s).");
                return false;
            }
            if (!HasAccess(flash: true) || !TakeOwnership()) return false;

            var inventory = player.GetInventory();
            var worn = new ItemDrop.ItemData[SwapSlots];
            var stored = new ItemDrop.ItemData[SwapSlots];
            // The armour and hand items the player has on, by slot index 0 to 6.
            CurrentGearSlots(player, worn);

            // Every set item is loaded before the inventory is touched, so a missing prefab stops
            // the swap with nothing changed.
            for (int i = 0; i < SwapSlots; i++)
            {
                if (IsEmpty(set, i)) continue;
                stored[i] = LoadItem(set, i);
                if (stored[i] == null)
                {
                    player.Message(MessageHud.MessageType.Center, "Gear set contains an item that cannot be loaded (missing mod?).");
                    return false;
                }
            }

            var storedBack = new ItemDrop.ItemData[BackCount];
            var carried = new ItemDrop.ItemData[BackCount];
            // claimed starts with the worn items so that FindCarried never picks gear that is
            // already going out.
            var claimed = new List<ItemDrop.ItemData>(worn);
            for (int back = 0; back < BackCount; back++)
            {
                if (!IsEmpty(set, BackFirst + back))
                {
                    storedBack[back] = LoadItem(set, BackFirst + back);
                    if (storedBack[back] == null)
                    {
                        player.Message(MessageHud.MessageType.Center, "Gear set contains an item that cannot be loaded (missing mod?).");
                        return false;
                    }
                }
                // Carried items are the back pieces an earlier swap handed out, found again in the
                // inventory by description.
                carried[back] = FindCarried(inventory, LoadCarry(set, back), claimed);
                if (carried[back] != null) claimed.Add(carried[back]);
            }

            // Counts the items entering and leaving the inventory so space can be checked before
            // any change.
            int incoming = 0;
            int outgoing = 0;
            for (int i = 0; i < SwapSlots; i++)
            {
                if (stored[i] != null) incoming++;
                if (worn[i] != null) outgoing++;
            }
            for (int back = 0; back < BackCount; back++)
            {
                if (storedBack[back] != null) incoming++;
                if (carried[back] != null) outgoing++;
            }

            // A remembered carry record alone still allows the swap, so the record gets cleared
            // even when nothing moves.
            bool remembered = false;
            for (int back = 0; back < BackCount; back++)
            {
                remembered |= Zdo.GetInt(CarryKeys[set, back], 0) != 0;
            }

            if (incoming == 0 && outgoing == 0 && !remembered)
            {
                player.Message(MessageHud.MessageType.Center, "Nothing to swap.");
                return false;
            }
            // Outgoing items free their slots: 0 empty slots with 2 outgoing and 3 incoming fails,
            // while 1 empty slot passes.
            if (inventory.GetEmptySlots() + outgoing < incoming)
            {
                player.Message(MessageHud.MessageType.Center, "$msg_inventoryfull");
                return false;
            }

            var removed = new List<ItemDrop.ItemData>();
            var added = new List<ItemDrop.ItemData>();
            // Copies are taken before unequipping and removal, and are what the set stores
            // afterwards.
            var wornCopies = new ItemDrop.ItemData[SwapSlots];
            var carriedCopies = new ItemDrop.ItemData[BackCount];

            // Only the inventory changes inside this block; the ZDO stays untouched until every
            // step succeeds.
            try
            {
                for (int i = 0; i < SwapSlots; i++)
                {
                    if (worn[i] == null) continue;
                    wornCopies[i] = CleanCopy(worn[i]);
                    player.UnequipItem(worn[i], false);
                    if (!inventory.RemoveItem(worn[i]))
                        throw new Exception("could not remove worn item " + worn[i].m_shared.m_name);
                    removed.Add(worn[i]);
                }
                for (int back = 0; back < BackCount; back++)
                {
                    if (carried[back] == null) continue;
                    carriedCopies[back] = CleanCopy(carried[back]);
                    player.UnequipItem(carried[back], false);
                    if (!inventory.RemoveItem(carried[back]))
                        throw new Exception("could not take back remembered item " + carried[back].m_shared.m_name);
                    removed.Add(carried[back]);
                }
                for (int i = 0; i < SwapSlots; i++)
                {
                    if (stored[i] == null) continue;
                    if (!inventory.AddItem(stored[i]))
                        throw new Exception("could not add set item " + stored[i].m_shared.m_name);
                    added.Add(stored[i]);
                }
                for (int back = 0; back < BackCount; back++)
                {
                    if (storedBack[back] == null) continue;
                    if (!inventory.AddItem(storedBack[back]))
                        throw new Exception("could not add back item " + storedBack[back].m_shared.m_name);
                    added.Add(storedBack[back]);
                }
            }
            catch (Exception e)
            {
                // Rollback removes what was added, then re-adds any removed item that is no longer
                // present.
                Jotunn.Logger.LogError("ValheimMannequins: gear swap failed, rolling back: " + e.Message);
                foreach (var item in added) inventory.RemoveItem(item);
                foreach (var item in removed)
                {
                    if (!inventory.ContainsItem(item)) inventory.AddItem(item);
                }
                player.Message(MessageHud.MessageType.Center, "Gear swap failed.");
                return false;
            }

            // Swapping also makes this set the active one.
            Zdo.Set(ActiveSetKey, set);
            for (int i = 0; i < SwapSlots; i++)
            {
                // The player's old worn gear becomes the set, and a worn slot that was empty
                // clears the set's slot.
                if (wornCopies[i] != null) WriteSlot(set, i, wornCopies[i]);
                else ClearSlot(set, i);
            }
            for (int back = 0; back < BackCount; back++)
            {
                // Reclaimed back pieces return to the back slots; the set's back pieces just
                // handed out are remembered as carry records for the next swap.
                if (carriedCopies[back] != null) WriteSlot(set, BackFirst + back, carriedCopies[back]);
                else ClearSlot(set, BackFirst + back);

                if (storedBack[back] != null) WriteCarry(set, back, storedBack[back]);
                else ClearCarry(set, back);
            }
            // Rewrites every visual key from storage, then sends the label for the newly active
            // set.
            RewriteVisuals();
            BroadcastLabel();

            // Only the seven worn slots are equipped; back items stay in the inventory unequipped.
            for (int i = 0; i < SwapSlots; i++)
            {
                if (stored[i] != null) player.EquipItem(stored[i], true);
            }
            return true;
        }

        // ===================================================================
        //  Interact = open the management panel, UseItem = equip hotbar item.
        //  (Same split as container mods: E for management, use key for loading.)
        // ===================================================================

        public string GetHoverName()
        {
            // Falls back to a fixed title when the active set has no name.
            return _shown.Length > 0 ? _shown : "Mannequin";
        }

        public float GetHoverOffset()
        {
            return 0f;
        }

        public string GetHoverText()
        {
            // Checks access without flashing; without access, only the title and the no-access
            // text show.
            if (!PrivateArea.CheckAccess(transform.position, 0f, false, false))
                return Localization.instance.Localize("Mannequin\n$piece_noaccess");

            // Shows the name, the active set out of the set count, and the key hints, then
            // localizes the tokens.
            return Localization.instance.Localize(
                $"{GetHoverName()}  (set {ActiveSet + 1}/{SetCount})\n" +
                "[<color=yellow><b>$KEY_Use</b></color>] Manage\n" +
                "[<color=yellow><b>$KEY_HotbarUse</b></color>] Equip hotbar item\n" +
                $"[<color=yellow><b>{Plugin.ModifierLabel()}+1-{SetCount}</b></color>] Swap gear set with mine");
        }

        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            // Holding the key does nothing; without access, true is still returned so the press
            // counts as handled.
            if (hold) return false;
            if (!HasAccess(flash: true)) return true;
            MannequinPanel.Show(this);
            return true;
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            var player = user as Player;
            // Only the local player's item use is handled; anything else returns false.
            if (player == null || player != Player.m_localPlayer || item == null) return false;
            if (!HasAccess(flash: true)) return true;

            // Prefer an empty matching slot, fall back to an occupied one with feedback.
            bool attempted = false;
            // The first empty matching slot in Slots order is used. TryEquip reports its own
            // failures, so true is returned either way.
            for (int i = 0; i < Slots.Length; i++)
            {
                if (!CanAttach(i, item)) continue;
                attempted = true;
                if (IsEmpty(i))
                {
                    TryEquip(i, player, item);
                    return true;
                }
            }

            // Returns false when no slot fits, leaving the use unhandled.
            if (attempted) player.Message(MessageHud.MessageType.Center, "All matching slots are occupied.");
            return attempted;
        }

        /// <summary>
        /// One slot: its panel label, the item types it accepts, and the game ZDO keys its visuals
        /// go into; a key of 0 means the slot has none.
        /// </summary>
        public sealed class SlotDef
        {
            public string Label;
            public ItemDrop.ItemData.ItemType[] Types;
            public int VisualKey;
            public int VariantKey;
            public int QualityKey;
        }

        /// <summary>
        /// A named colour preset used by the skin, hair and eye steppers.
        /// </summary>
        public struct Tone
        {
            public string Name;
            public Color Color;

            public Tone(string n, Color c)
            {
                Name = n;
                Color = c;
            }
        }
    }
}
