// Stand-in for Valheim's GUI and text (TextInput, InventoryGui, Menu, Console, Chat, MessageHud, Localization),
// its interfaces, and the character components the mod strips from its clone.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public interface Hoverable
{
    string GetHoverText();
    string GetHoverName();
}

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
    bool UseItem(Humanoid user, ItemDrop.ItemData item);
}

public interface TextReceiver
{
    string GetText();
    void SetText(string text);
}

/// <summary>The text prompt; the host's answer goes to the receiver's SetText.</summary>
public class TextInput
{
    public static TextInput instance;
    private TextReceiver _receiver;
    public string m_topic = "", m_text = "";
    public bool m_visible;

    public static bool IsVisible() => instance != null && instance.m_visible;

    /// <summary>
    /// The game caps the typed text at charLimit; here the limit is ignored.
    /// </summary>
    public void RequestText(TextReceiver receiver, string topic, int charLimit)
    {
        _receiver = receiver;
        m_topic = topic;
        m_text = receiver.GetText();
        m_visible = true;
    }

    public void Answer(string text)
    {
        if (!m_visible) return;
        m_visible = false;
        _receiver.SetText(text);
    }
}

public class InventoryGui
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public class Menu
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public class Console
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public class Chat
{
    public static Chat instance;
    public bool m_focus;
    public bool HasFocus() => m_focus;
}

public class MessageHud
{
    public enum MessageType { TopLeft, Center }

    /// <summary>Centre messages not yet shown by the host.</summary>
    public static readonly List<string> m_center = new List<string>();

    public static void Show(MessageType type, string text)
    {
        // Top-left messages are dropped here, whereas the game shows them in the top-left corner;
        // centre ones are localized and queued for the host.
        if (type == MessageType.Center) m_center.Add(Localization.instance.Localize(text));
    }
}

public class Localization
{
    public static Localization instance;
    public readonly Dictionary<string, string> m_words = new Dictionary<string, string>();

    public string Localize(string text)
    {
        return Regex.Replace(text, @"\$\w+", m => m_words.TryGetValue(m.Value.Substring(1), out var word) ? word : m.Value);
    }
}

public class CharacterAnimEvent : MonoBehaviour { }
public class PlayerController : MonoBehaviour { }
public class FootStep : MonoBehaviour { }
public class Talker : MonoBehaviour { }
public class Skills : MonoBehaviour { }
public class ZSyncAnimation : MonoBehaviour { }
public class ZSyncTransform : MonoBehaviour { }
