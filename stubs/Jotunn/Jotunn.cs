// Stand-in for the Jötunn modding library (Jotunn, Jotunn.Managers, Jotunn.Entities, Jotunn.Utils).
using System;
using System.Collections.Generic;
using System.IO;
using Jotunn.Entities;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }

    public static class Logger
    {
        public static void LogDebug(object data) => Write("Debug", data);
        public static void LogInfo(object data) => Write("Info", data);
        public static void LogWarning(object data) => Write("Warning", data);
        public static void LogError(object data) => Write("Error", data);
        private static void Write(string level, object data) => System.Console.WriteLine($"[{level}] {data}");
    }
}

namespace Jotunn.Entities
{
    public class CustomPiece
    {
        /// <summary>
        /// fixReference is ignored; in Jötunn it makes the piece's mock references be resolved to
        /// the game's real assets.
        /// </summary>
        public CustomPiece(GameObject piecePrefab, string pieceTable, bool fixReference)
        {
            PiecePrefab = piecePrefab;
            PieceTable = pieceTable;
        }

        public GameObject PiecePrefab { get; }
        public string PieceTable { get; }
        public Piece Piece => PiecePrefab.GetComponent<Piece>();
    }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new PrefabManager();

        /// <summary>Raised by the host once the game's prefabs exist.</summary>
        public static Action OnVanillaPrefabsAvailable;

        private GameObject _container;

        public GameObject GetPrefab(string name) => ZNetScene.instance?.GetPrefab(name);

        /// <summary>Clones a prefab into an inactive container, so it never wakes, and registers it.</summary>
        public GameObject CreateClonedPrefab(string name, string baseName)
        {
            var original = GetPrefab(baseName);
            if (original == null) return null;
            if (_container == null)
            {
                _container = new GameObject("_JotunnPrefabs");
                _container.SetActive(false);
            }
            var clone = Object.Instantiate(original, _container.transform);
            clone.name = name;
            ZNetScene.instance.m_prefabs.Add(clone);
            return clone;
        }
    }

    public class PieceManager
    {
        private readonly Dictionary<string, CustomPiece> _pieces = new Dictionary<string, CustomPiece>();

        public static PieceManager Instance { get; } = new PieceManager();

        /// <summary>
        /// Stores the piece under its prefab name and always returns true, silently replacing a
        /// piece of the same name; Jötunn refuses a duplicate and also registers the prefab and
        /// puts it on the named piece table.
        /// </summary>
        public bool AddPiece(CustomPiece piece)
        {
            _pieces[piece.PiecePrefab.name] = piece;
            return true;
        }

        public CustomPiece GetPiece(string name) => _pieces.TryGetValue(name, out var piece) ? piece : null;
    }

    public class GUIManager
    {
        public static GUIManager Instance { get; } = new GUIManager();
        public static GameObject CustomGUIFront { get; } = new GameObject("CustomGUIFront", typeof(RectTransform));
        /// <summary>
        /// A settable flag here, whereas Jötunn's IsHeadless reports whether the game runs without
        /// graphics, as a dedicated server does.
        /// </summary>
        public static bool Headless;
        public static bool InputBlocked { get; private set; }

        public Font AveriaSerifBold { get; } = new Font();
        public Color ValheimBeige { get; } = new Color(0.85f, 0.76f, 0.56f);
        public ColorBlock ValheimScrollbarHandleColorBlock { get; } = new ColorBlock();

        public static bool IsHeadless() => Headless;
        /// <summary>
        /// Only records the flag; Jötunn's BlockInput also frees the cursor and stops the game
        /// reading player input.
        /// </summary>
        public static void BlockInput(bool block) => InputBlocked = block;

        private static RectTransform Place(GameObject go, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position,
            float width, float height)
        {
            var rect = (RectTransform)go.transform;
            rect.SetParent(parent, false);
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.anchoredPosition = position;
            rect.sizeDelta = new Vector2(width, height);
            return rect;
        }

        /// <summary>
        /// draggable is ignored and no wood sprite is set, whereas Jötunn styles the panel and
        /// makes it draggable on request.
        /// </summary>
        public GameObject CreateWoodpanel(Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position,
            float width, float height, bool draggable)
        {
            var go = new GameObject("Woodpanel", typeof(RectTransform), typeof(Image));
            Place(go, parent, anchorMin, anchorMax, position, width, height);
            return go;
        }

        /// <summary>
        /// outline, outlineColor and addContentSizeFitter are ignored; Jötunn adds an Outline and a
        /// ContentSizeFitter when they are asked for.
        /// </summary>
        public GameObject CreateText(string text, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position,
            Font font, int fontSize, Color color, bool outline, Color outlineColor, float width, float height,
            bool addContentSizeFitter)
        {
            var go = new GameObject("Text", typeof(RectTransform), typeof(Text));
            Place(go, parent, anchorMin, anchorMax, position, width, height);
            var label = go.GetComponent<Text>();
            label.text = text;
            label.font = font;
            label.fontSize = fontSize;
            label.color = color;
            return go;
        }

        /// <summary>A button with a child Text.</summary>
        public GameObject CreateButton(string text, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position,
            float width, float height)
        {
            var go = new GameObject("Button", typeof(RectTransform), typeof(Image), typeof(Button));
            Place(go, parent, anchorMin, anchorMax, position, width, height);
            CreateText(text, go.transform, anchorMin, anchorMax, Vector2.zero, AveriaSerifBold, 16, ValheimBeige, false,
                Color.black, width, height, false);
            return go;
        }

        /// <summary>A scroll view: a ScrollRect with a content RectTransform.</summary>
        public GameObject CreateScrollView(Transform parent, bool showHorizontalScrollbar, bool showVerticalScrollbar,
            float handleSize, float handleDistanceToBorder, ColorBlock handleColors, Color slidingAreaBackgroundColor,
            float width, float height)
        {
            var center = new Vector2(0.5f, 0.5f);
            var go = new GameObject("Scroll View", typeof(RectTransform), typeof(Image), typeof(ScrollRect));
            Place(go, parent, center, center, Vector2.zero, width, height);
            var content = new GameObject("Content", typeof(RectTransform));
            go.GetComponent<ScrollRect>().content = Place(content, go.transform, center, center, Vector2.zero, width, 0f);
            return go;
        }
    }

    /// <summary>No renderer here: a render is a blank sprite of the asked size.</summary>
    public class RenderManager
    {
        public static RenderManager Instance { get; } = new RenderManager();

        public Sprite Render(RenderRequest request)
        {
            return Sprite.Create(new Texture2D(request.Width, request.Height),
                new Rect(0f, 0f, request.Width, request.Height), new Vector2(0.5f, 0.5f));
        }

        public class RenderRequest
        {
            public RenderRequest(GameObject target) => Target = target;

            public GameObject Target;
            public int Width = 128, Height = 128;
            public Quaternion Rotation = Quaternion.identity;
            public float DistanceMultiplier = 1f;
            public bool UseCache = true;
        }
    }
}

namespace Jotunn.Utils
{
    public static class AssetUtils
    {
        /// <summary>A sprite from a PNG file; null when the file cannot be read.</summary>
        public static Sprite LoadSpriteFromFile(string path)
        {
            try
            {
                var texture = new Texture2D(2, 2);
                texture.LoadImage(File.ReadAllBytes(path));
                return Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
            catch (Exception e)
            {
                Logger.LogError($"Error loading {path}: {e.Message}");
                return null;
            }
        }
    }
}
