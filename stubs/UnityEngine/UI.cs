// Stand-in for Unity's UI (UnityEngine.UI) and TextMesh Pro (TMPro): the graphic classes the
// gamepad hints touch, holding their values and drawing nothing.
namespace UnityEngine
{
    public class Sprite : Object { }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public bool raycastTarget { get; set; } = true;
    }

    public class Selectable : MonoBehaviour { }

    public class Button : Selectable { }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text { get; set; }
    }
}
