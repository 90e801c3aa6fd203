// Stand-in for TextMeshPro (TMPro): a text prints "[object name] text" when it changes.
using System;

namespace TMPro
{
    public class TMP_Text : UnityEngine.Component
    {
        string value;

        public string text
        {
            get => value;
            set
            {
                if (this.value != value) Console.WriteLine($"[{name}] {value}");
                this.value = value;
            }
        }
    }
}
