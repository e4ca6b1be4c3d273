/*
 * Builds and styles buttons so ones made from scratch and ones copied from templates look and
 * sound alike: Create makes a DefaultControls button, places it and runs Style, which sets the
 * sliced sprite, click sound, colours and text style.
 */
using M2Core.Assets;
using UnityEngine;
using UnityEngine.UI;

namespace M2Core.UI
{
    // A button with the `button` frame, the game's button SFX and the shared button colours.
    internal static class UiButton
    {
        public static Button Create(Transform parent, string label, UiPlacement placement,
            System.Action onClick = null, UiTextStyle? text = null)
        {
            GameObject go = DefaultControls.CreateButton(new DefaultControls.Resources { standard = UiSprites.Get("button") });
            // Parented without keeping world position, so the placement applies in the parent's
            // space.
            go.transform.SetParent(parent, false);
            placement.ApplyTo((RectTransform)go.transform);

            Button button = go.GetComponent<Button>();
            Style(button, text);
            Text txt = go.GetComponentInChildren<Text>(true);
            if (txt != null) txt.text = label;
            // A null callback adds no listener.
            if (onClick != null) button.onClick.AddListener(() => onClick());
            return button;
        }

        // Styles an existing button, also one instantiated from a template rather than DefaultControls.
        public static void Style(Button button, UiTextStyle? text = null)
        {
            GameObject go = button.gameObject;
            Image image = go.GetComponent<Image>();
            if (image != null)
            {
                image.sprite = UiSprites.Get("button");
                image.type = Image.Type.Sliced;
                image.pixelsPerUnitMultiplier = UiScene.SlicedPixelsPerUnit;
                button.image = image;
            }
            ButtonSfx sfx = go.GetComponent<ButtonSfx>();
            // A ButtonSfx is added only when missing, and its select sound is cleared.
            if (sfx == null) sfx = go.AddComponent<ButtonSfx>();
            sfx.m_sfxPrefab = AssetLookup.Find<GameObject>("sfx_gui_button");
            sfx.m_selectSfxPrefab = null;
            button.colors = UiTheme.ButtonColors;

            Text txt = go.GetComponentInChildren<Text>(true);
            // A null style falls back to UiTextStyle.Button.
            if (txt != null) UiText.Style(txt, text ?? UiTextStyle.Button);
        }
    }
}
