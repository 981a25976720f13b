// The example host: does the game's and BepInEx's part around the real plugin, and nothing more.
// It reads one input per line from standard input; each is followed by one frame and the screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Host
{
    public const float FrameTime = 0.5f;
    private static GameObject _figure;

    public static void Main()
    {
        Load();
        Build();
        System.Console.Write(Screen());
        string line;
        while ((line = System.Console.ReadLine()) != null)
        {
            if (line.Trim().Length == 0) continue;
            System.Console.WriteLine("> " + line);
            Run(line);
            System.Console.Write(Screen());
        }
    }

    /// <summary>Starts the game content, loads the plugin as BepInEx does and raises OnVanillaPrefabsAvailable.</summary>
    public static void Load()
    {
        ValheimContent.Start();
        var mod = Assembly.Load("ValheimMannequins");
        var plugin = mod.GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
        new GameObject("BepInEx_Manager").AddComponent(plugin);
        PrefabManager.OnVanillaPrefabsAvailable?.Invoke();
    }

    /// <summary>Builds a mannequin from the hammer two metres in front of the local player and aims at it.</summary>
    public static GameObject Build()
    {
        var player = Player.m_localPlayer;
        var prefab = PieceManager.Instance.GetPiece("PM_Mannequin").PiecePrefab;
        _figure = Object.Instantiate(prefab, player.transform.position + Vector3.forward * 2f, Quaternion.identity);
        player.m_hovering = _figure.transform.Find("Hitbox").gameObject;
        Engine.Frame(FrameTime);
        return _figure;
    }

    /// <summary>Carries out one input, then runs one frame.</summary>
    public static void Run(string line)
    {
        var parts = line.Trim().Split(new[] { ' ' }, 2);
        string arg = parts.Length > 1 ? parts[1].Trim() : "";
        var player = Player.m_localPlayer;
        switch (parts[0])
        {
            case "key":
                var keys = arg.Split('+').Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k.Trim(), true)).ToArray();
                foreach (var held in keys.Take(keys.Length - 1)) Input.Hold(held);
                Input.Press(keys.Last());
                break;
            case "scroll":
                Input.Scroll(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture));
                break;
            case "click":
                Click(arg);
                break;
            case "type":
                TextInput.instance.Answer(arg);
                break;
            case "aim":
                player.m_hovering = arg == "on" && _figure ? _figure.transform.Find("Hitbox").gameObject : null;
                break;
            case "remove":
                var piece = player.m_hovering ? player.m_hovering.GetComponentInParent<WearNTear>() : null;
                if (piece) piece.Remove();
                break;
            default:
                System.Console.WriteLine("unknown input: " + line);
                break;
        }
        Engine.Frame(FrameTime);
    }

    /// <summary>Clicks the n-th visible button (from one) whose text contains the label, in screen order;
    /// buttons whose text is the label itself come first.</summary>
    private static void Click(string arg)
    {
        var buttons = OnScreen<Button>().ToList();
        var words = arg.Split(' ');
        int n = 1;
        if (!buttons.Any(b => Label(b).Contains(arg)) && words.Length > 1 && int.TryParse(words.Last(), out n))
            arg = string.Join(" ", words.Take(words.Length - 1));
        var button = buttons.Where(b => Label(b) == arg).Concat(buttons.Where(b => Label(b) != arg && Label(b).Contains(arg)))
            .Skip(n - 1).FirstOrDefault();
        if (button == null) System.Console.WriteLine("no button: " + arg);
        else button.onClick.Invoke();
    }

    private static string Label(Button button) => button.GetComponentInChildren<Text>().text;

    /// <summary>The active components of a type under the GUI, top to bottom, then left to right.</summary>
    private static IEnumerable<T> OnScreen<T>() where T : Component
    {
        return GUIManager.CustomGUIFront.GetComponentsInChildren<T>().Select(c => (c, at: Where(c.transform)))
            .OrderByDescending(p => p.at.y).ThenBy(p => p.at.x).Select(p => p.c);
    }

    private static Vector2 Where(Transform t)
    {
        var at = Vector2.zero;
        for (; t != null; t = t.parent)
        {
            if (t is RectTransform rect) at += rect.anchoredPosition;
            if (t.parent && t.parent.GetComponent<VerticalLayoutGroup>())
                at += new Vector2(0f, -40f * Enumerable.Range(0, t.parent.childCount).First(i => t.parent.GetChild(i) == t));
        }
        return at;
    }

    /// <summary>What a player sees now: hover text, new messages, text input, panel, figure, inventory.</summary>
    public static string Screen()
    {
        var player = Player.m_localPlayer;
        var text = new StringBuilder();
        var hover = player.m_hovering ? player.m_hovering.GetComponentInParent<Hoverable>() : null;
        if (hover != null) text.AppendLine("hover: " + hover.GetHoverText().Replace("\n", " | "));
        foreach (var message in MessageHud.m_center) text.AppendLine("message: " + message);
        MessageHud.m_center.Clear();
        if (TextInput.IsVisible()) text.AppendLine($"text input: {TextInput.instance.m_topic} [{TextInput.instance.m_text}]");
        var panel = OnScreen<Text>().Select(t => t.text).Where(t => t.Length > 0).ToList();
        if (panel.Count > 0) text.AppendLine("panel: " + string.Join(" | ", panel));
        if (_figure)
        {
            var plate = _figure.GetComponentInChildren<TextMesh>();
            text.AppendLine($"figure: {_figure.GetComponent<VisEquipment>().Describe()}, " +
                            $"pose {_figure.GetComponentInChildren<Animator>(true).GetInteger("Pose") + 1}" +
                            (plate ? $", nameplate \"{plate.text}\"" : ""));
        }
        else text.AppendLine("figure: removed");
        var dropped = Object.FindObjectsOfType<ItemDrop>().Select(d => d.gameObject.name).ToList();
        if (dropped.Count > 0) text.AppendLine("on the ground: " + string.Join(", ", dropped));
        text.AppendLine("inventory: " + string.Join(", ", player.GetInventory().GetAllItems()
            .Select(i => $"{i.m_gridPos.x + i.m_gridPos.y * 8 + 1}:{Localization.instance.Localize(i.m_shared.m_name)}{(i.m_equipped ? " [worn]" : "")}")));
        return text.ToString();
    }
}
