// STAND-IN for TextMeshPro (TMPro): only the members the game's scripts call. Not TextMeshPro.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        private string value = string.Empty;
        public string text { get { return value; } set { this.value = value ?? string.Empty; } }
    }

    public class TMP_InputField : MonoBehaviour
    {
        private string value = string.Empty;
        public string text { get { return value; } set { this.value = value ?? string.Empty; } }
    }
}
