// Stand-in for the game's interface classes (ZInput, Localization, MessageHud, UIGamePad,
// UIInputHint, InventoryGui, Utils). The game itself is not rebuilt: input comes from the engine
// stand-in's Input, words are a dictionary per language, and messages are kept in a list.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class ZInput
{
    public static ZInput instance = new ZInput();
    public static bool s_gamepadActive;
    public static bool s_nonClassic;

    // Per button name, the sprite name of each gamepad scheme's sprite asset.
    public static readonly Dictionary<string, Dictionary<string, string>> s_gamepadSpriteMap =
        new Dictionary<string, Dictionary<string, string>>();

    public static event Action OnInputLayoutChanged;

    public static bool IsGamepadActive() => s_gamepadActive;
    public static bool IsNonClassicFunctionality() => s_nonClassic;

    public static bool GetKeyDown(KeyCode key, bool logWarning = true) => Input.GetKeyDown(key);
    public static bool GetButtonDown(string name) => Input.s_buttonsDown.Contains(name);
    public static bool GetButton(string name) => Input.s_buttonsHeld.Contains(name);
    public static void ResetButtonStatus(string name) => Input.s_buttonsDown.Remove(name);

    // The gamepad shows its scheme's sprite tag; the keyboard the button's own name.
    public string GetBoundKeyString(string name, bool emptyStringOnMissing = false) =>
        s_gamepadActive ? "<sprite=\"Xbox_Series\" name=\"" + name + "\">" : name;
}

public class Localization
{
    public static Localization instance = new Localization();

    private readonly Dictionary<string, string> m_words = new Dictionary<string, string>();
    private string m_language = "English";

    public string GetSelectedLanguage() => m_language;

    public void SetLanguage(string language)
    {
        m_language = language;
        m_words.Clear();
        SetupLanguage(language);
    }

    // The game's own words of a language are loaded here; mods add theirs after it.
    public bool SetupLanguage(string language) => true;

    public void AddWord(string key, string value) => m_words[key] = value;

    // Each $key with a word is replaced by it; a key without a word stays as it is.
    public string Localize(string text) =>
        Regex.Replace(text ?? "", @"\$(\w+)", m => m_words.TryGetValue(m.Groups[1].Value, out string w) ? w : m.Value);
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }

    public static MessageHud instance;
    public readonly List<string> m_shown = new List<string>();

    private void Awake() => instance = this;

    public void ShowMessage(MessageType type, string text) => m_shown.Add(text);
}

public class UIGamePad : MonoBehaviour
{
    public string m_zinputKey = "";
    public KeyCode m_keyCode;
    public GameObject m_hint;
}

public class UIInputHint : MonoBehaviour { }

public class SkillsDialog : MonoBehaviour { }

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public SkillsDialog m_skillsDialog;

    private void Awake() => instance = this;
}

public static class Utils
{
    public enum IterativeSearchType { DepthFirst, BreadthFirst }

    // The name without the "(Clone)" that instantiating adds.
    public static string GetPrefabName(GameObject gameObject)
    {
        string name = gameObject.name;
        int i = name.IndexOf("(Clone)", StringComparison.Ordinal);
        return i >= 0 ? name.Substring(0, i) : name;
    }

    public static Transform FindChild(Transform aParent, string aName, IterativeSearchType searchType = IterativeSearchType.DepthFirst)
    {
        foreach (Transform child in aParent)
        {
            if (child.name == aName) return child;
            Transform found = FindChild(child, aName, searchType);
            if (found != null) return found;
        }
        return null;
    }

    public static Transform GetBoneTransform(Animator animator, HumanBodyBones bone) =>
        animator != null ? animator.GetBoneTransform(bone) : null;

    public static float DistanceXZ(Vector3 a, Vector3 b) => new Vector2(a.x - b.x, a.z - b.z).magnitude;
}
