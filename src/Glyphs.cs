using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PelleTo;

// Gamepad hint glyphs, borrowed from the game's own components: the hint template is
// copied from a live UIGamePad hint in the game's UI, so the mod's hints look like the
// game's own ones. Without a template to copy, the helpers return null.
internal static class GamepadHints
{
    // Attaches (or updates) a UIGamePad on the button and creates its hint from the
    // template when it has none yet.
    public static UIGamePad Bind(Button button, string zinputKey, string glyph = null,
        KeyCode keyCode = KeyCode.None)
    {
        if (button == null)
            return null;

        var pad = button.GetComponent<UIGamePad>();
        if (pad == null)
            pad = button.gameObject.AddComponent<UIGamePad>();

        // A null key is stored as an empty string.
        pad.m_zinputKey = zinputKey ?? "";
        pad.m_keyCode = keyCode;
        // An existing hint is kept, so calling Bind again does not stack hints; the glyph falls
        // back to the zinput key.
        if (pad.m_hint == null)
            pad.m_hint = CreateHint(button.transform, glyph ?? zinputKey);
        return pad;
    }

    // A copy of the hint template showing the given gamepad glyphs, sized and placed by
    // the caller. Starts hidden, like the game's hints.
    public static GameObject CreateHint(Transform parent, params string[] glyphs)
    {
        GameObject template = FindTemplate();
        if (template == null || parent == null)
            return null;

        var hint = Object.Instantiate(template, parent, false);
        hint.name = "gamepad_hint";
        // The template's own input-hint toggling is not wanted on the copy.
        var toggler = hint.GetComponent<UIInputHint>();
        // DestroyImmediate, not Destroy, so the component is already gone when the children are
        // switched on and the glyph component is added in this same call.
        if (toggler != null)
            Object.DestroyImmediate(toggler);
        // All direct children of the copy are switched on, whatever state the template was in.
        foreach (Transform child in hint.transform)
            child.gameObject.SetActive(true);
        // Hint graphics take no raycasts, so they never block clicks on the button they sit on.
        foreach (Graphic graphic in hint.GetComponentsInChildren<Graphic>(true))
            graphic.raycastTarget = false;
        // Empty separator: several glyphs are joined with no gap between them.
        hint.AddComponent<GamepadGlyph>().Set("", glyphs);
        hint.SetActive(false);
        return hint;
    }

    // A copy of the template's TMP label, active and not catching raycasts. Null without a template.
    public static TMP_Text CreateText(Transform parent, string name)
    {
        GameObject template = FindTemplate();
        var sample = template != null ? template.GetComponentInChildren<TMP_Text>(true) : null;
        if (sample == null || parent == null)
            return null;

        var label = Object.Instantiate(sample, parent, false);
        label.name = name;
        label.raycastTarget = false;
        label.gameObject.SetActive(true);
        return label;
    }

    public static string Glyphs(string separator, params string[] names)
    {
        if (names == null || names.Length == 0)
            return "";
        var glyphs = new string[names.Length];
        for (int i = 0; i < names.Length; i++)
            glyphs[i] = Glyph(names[i]);
        return string.Join(separator, glyphs);
    }

    // Gamepad hint glyph for a ZInput input name: when the name has a sprite map
    // (ZInput.s_gamepadSpriteMap) the glyph is a sprite tag from the sprite asset the
    // current layout uses, otherwise GetBoundKeyString's text. Empty for a null/empty
    // name or without ZInput.
    public static string Glyph(string name)
    {
        if (ZInput.instance == null || string.IsNullOrEmpty(name))
            return "";
        if (!ZInput.s_gamepadSpriteMap.TryGetValue(name, out var map))
            return ZInput.instance.GetBoundKeyString(name, true);
        // The layout's sprite asset name is read from the A button's bound string. For example,
        // '<sprite="Pad" name="a">' split on '"' gives ['<sprite=', 'Pad', ' name=', 'a', '>'], so
        // sample[1] is "Pad".
        var sample = ZInput.instance.GetBoundKeyString("JoyButtonA", true).Split('"');
        // Empty when the current layout's asset has no sprite for this input.
        return sample.Length > 1 && map.TryGetValue(sample[1], out var sprite)
            ? "<sprite=\"" + sample[1] + "\" name=\"" + sprite + "\">"
            : "";
    }

    // Valheim's gamepad hint template: a UIGamePad hint on the skills dialog that has a
    // UIInputHint and a TMP label.
    private static GameObject FindTemplate()
    {
        SkillsDialog dialog = InventoryGui.instance != null ? InventoryGui.instance.m_skillsDialog : null;
        if (dialog == null)
            return null;
        // Inactive children are searched too. The first hint that matches wins.
        foreach (var pad in dialog.GetComponentsInChildren<UIGamePad>(true))
        {
            GameObject hint = pad.m_hint;
            if (hint != null
                && hint.GetComponent<UIInputHint>() != null
                && hint.GetComponentInChildren<TMP_Text>(true) is { } label
                && label != null)  // Unity "fake null" catch, not redundant
            {
                return hint;
            }
        }
        return null;
    }
}

// Keeps a hint's glyph text in step with the input layout: rebuilt when set, when
// enabled and whenever the layout changes.
internal sealed class GamepadGlyph : MonoBehaviour
{
    private string _separator = "";
    private string[] _glyphs;
    private TMP_Text _text;

    public void Set(string separator, params string[] glyphs)
    {
        _separator = separator ?? "";
        _glyphs = glyphs;
        Refresh();
    }

    private void OnEnable()
    {
        // Subscribed only while enabled and removed in OnDisable, so a disabled or destroyed hint
        // leaves no handler on the static event.
        ZInput.OnInputLayoutChanged += Refresh;
        Refresh();
    }

    private void OnDisable() => ZInput.OnInputLayoutChanged -= Refresh;

    private void Refresh()
    {
        // Until Set has run there are no glyphs, so an early enable writes nothing.
        if (_glyphs == null)
            return;
        // The label is looked up once and kept. Inactive children count.
        if (_text == null)
            _text = GetComponentInChildren<TMP_Text>(true);
        if (_text != null)
            _text.text = GamepadHints.Glyphs(_separator, _glyphs);
    }
}
