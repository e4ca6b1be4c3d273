using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PelleTo;

/// <summary>
/// Gamepad glyphs for interaction prompts, reusing the hint objects of Valheim's own UI
/// (<see cref="UIGamePad"/> hints found in the skills dialog).
/// </summary>
internal static class GamepadHints
{
    /// <summary>
    /// Makes <paramref name="button"/> show a gamepad glyph for <paramref name="zinputKey"/>.
    /// Returns the <see cref="UIGamePad"/> component, or null when the button is null.
    /// </summary>
    public static UIGamePad Bind(Button button, string zinputKey, string glyph = null,
        KeyCode keyCode = KeyCode.None)
    {
        // Reuses an existing UIGamePad and hint, so calling this twice on one button neither
        // stacks components nor creates a second hint.
        if (button == null) return null;

        var pad = button.GetComponent<UIGamePad>();
        if (pad == null) pad = button.gameObject.AddComponent<UIGamePad>();
        pad.m_zinputKey = zinputKey ?? string.Empty;
        pad.m_keyCode   = keyCode;

        if (pad.m_hint == null)
            pad.m_hint = CreateHint(button.transform, glyph ?? zinputKey);

        return pad;
    }

    /// <summary>
    /// Clones a hint template and parents it under <paramref name="parent"/>, attaching a
    /// <see cref="GamepadGlyph"/> that refreshes the glyphs whenever the input layout changes.
    /// Returns the clone (inactive) or null if no template can be found.
    /// </summary>
    public static GameObject CreateHint(Transform parent, params string[] glyphs)
    {
        var template = FindTemplate();
        if (template == null || parent == null) return null;

        var clone = Object.Instantiate(template, parent, false);
        clone.name = "gamepad_hint";

        // The template's own hint behaviour is not wanted on the clone.
        var tooltip = clone.GetComponent<UIInputHint>();
        // DestroyImmediate rather than Destroy so the component is gone before the clone is
        // configured and returned within this same frame.
        if (tooltip != null) Object.DestroyImmediate(tooltip);

        foreach (Transform child in clone.transform)
            child.gameObject.SetActive(true);
        // Hint graphics must not block clicks on the button or panel beneath them.
        foreach (var graphic in clone.GetComponentsInChildren<Graphic>(true))
            graphic.raycastTarget = false;

        var swap = clone.AddComponent<GamepadGlyph>();
        // An empty separator means several glyphs are shown back to back.
        swap.Set(string.Empty, glyphs);

        // Returned inactive; the UIGamePad or caller decides when it shows, and OnEnable refreshes
        // the glyphs then.
        clone.SetActive(false);
        return clone;
    }

    /// <summary>
    /// Clones the TMP_Text label of a hint template and parents it under <paramref name="parent"/>,
    /// keeping its font and style. Returns the clone with raycasting disabled, or null when no
    /// suitable label can be found.
    /// </summary>
    public static TMP_Text CreateText(Transform parent, string name)
    {
        var template = FindTemplate();
        var source = template != null ? template.GetComponentInChildren<TMP_Text>(true) : null;
        if (source == null || parent == null) return null;

        var label = Object.Instantiate(source, parent, false);
        label.name = name;
        label.raycastTarget = false;
        label.gameObject.SetActive(true);
        return label;
    }

    /// <summary>Concatenated glyphs for several ZInput keys (prompts like "Y + G").</summary>
    public static string Glyphs(string separator, params string[] names)
    {
        if (names == null || names.Length == 0) return string.Empty;
        var parts = new string[names.Length];
        for (var i = 0; i < names.Length; i++) parts[i] = Glyph(names[i]);
        return string.Join(separator, parts);
    }

    /// <summary>
    /// Glyph for a ZInput button as a TMP sprite tag, e.g.
    /// <c>&lt;sprite="Xbox_Series" name="Btn_Shoulder_L"&gt;</c>.
    /// <para>
    /// The active scheme's sprite asset is taken from <c>JoyButtonA</c>'s bound-key string, and the
    /// sprite name from Valheim's gamepad sprite map for the button.
    /// </para>
    /// <para>
    /// Returns an empty string when no scheme icon applies.
    /// </para>
    /// </summary>
    public static string Glyph(string name)
    {
        if (ZInput.instance == null || string.IsNullOrEmpty(name)) return string.Empty;

        // Names without a gamepad sprite entry fall back to the bound-key text instead of a sprite
        // tag.
        if (!ZInput.s_gamepadSpriteMap.TryGetValue(name, out var buttonSprites))
            return ZInput.instance.GetBoundKeyString(name, true); // keyboard/mouse or unmapped name

        // The asset name is the first quoted piece of the A-button binding string.
        var parts = ZInput.instance.GetBoundKeyString("JoyButtonA", true).Split('"');
        // A binding string without quotes, or a scheme with no sprite for this button, yields no
        // glyph rather than a broken tag.
        if (parts.Length <= 1 || !buttonSprites.TryGetValue(parts[1], out var spriteName))
            return string.Empty; // no icon for the active control scheme

        return "<sprite=\"" + parts[1] + "\" name=\"" + spriteName + "\">";
    }

    /// <summary>
    /// Finds a complete hint template (a <see cref="UIGamePad"/> hint with a
    /// <see cref="UIInputHint"/> and a text label) inside the inventory's skills dialog.
    /// Returns null when none is found.
    /// </summary>
    static GameObject FindTemplate()
    {
        var skills = InventoryGui.instance != null ? InventoryGui.instance.m_skillsDialog : null;
        if (skills != null)
        {
            foreach (var pad in skills.GetComponentsInChildren<UIGamePad>(true))
            {
                var candidate = pad.m_hint;
                // A hint counts only with both a UIInputHint and a text label, because CreateHint
                // and CreateText need both.
                if (candidate != null && candidate.GetComponent<UIInputHint>() != null
                                     && candidate.GetComponentInChildren<TMP_Text>(true) != null)
                    return candidate;
            }
        }

        // Null until the inventory GUI exists, so hints cannot be created before then.
        return null;
    }
}

/// <summary>
/// Keeps a cloned hint's text showing the right glyphs for the current input layout.
/// </summary>
internal sealed class GamepadGlyph : MonoBehaviour
{
    string[] _glyphs;
    TMP_Text _text;
    string _separator = string.Empty;

    /// <summary>
    /// Sets the glyph names shown, joined by
    /// <paramref name="separator"/> (same glyph names as <see cref="GamepadHints.Glyph"/>).
    /// </summary>
    public void Set(string separator, params string[] glyphs)
    {
        _separator = separator ?? string.Empty;
        _glyphs    = glyphs;
        Refresh();
    }

    void OnEnable()
    {
        // Subscribed only while enabled, and removed in OnDisable, so destroyed hints leave no
        // handler behind on the static event.
        ZInput.OnInputLayoutChanged += Refresh;
        Refresh(); // the layout may have changed while the prompt was hidden
    }

    void OnDisable()
    {
        ZInput.OnInputLayoutChanged -= Refresh;
    }

    void Refresh()
    {
        if (_glyphs == null) return;
        // The label is looked up lazily, since Set may run before the child text is reachable.
        if (_text == null) _text = GetComponentInChildren<TMP_Text>(true);
        if (_text != null) _text.text = GamepadHints.Glyphs(_separator, _glyphs);
    }
}
