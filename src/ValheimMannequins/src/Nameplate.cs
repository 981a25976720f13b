/*
 * Creates a child object under the given transform, raised 2.2 units above it, holding a TextMesh
 * whose text SetText replaces.
 */
using UnityEngine;

namespace ValheimMannequins;

/// <summary>
/// The floating name above a mannequin's head.
/// </summary>
internal class Nameplate : MonoBehaviour
{
    private TextMesh _text;

    public static Nameplate Create(Transform parent)
    {
        var go = new GameObject("PM_Nameplate");
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(0f, 2.2f, 0f);
        var plate = go.AddComponent<Nameplate>();
        // _text is assigned only here, so SetText needs a plate made by Create.
        plate._text = go.AddComponent<TextMesh>();
        return plate;
    }

    public void SetText(string text)
    {
        _text.text = text;
    }
}
