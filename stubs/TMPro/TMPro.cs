// Stand-in for TextMeshPro's text and input field components.
using UnityEngine;
using UnityEngine.Events;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text = "";
        public Color color = Color.black;

        public float alpha { get => color.a; set => color.a = value; }
    }

    public class TMP_InputField : MonoBehaviour
    {
        [SerializeField]
        string m_Text = "";

        public UnityEvent<string> onValueChanged = new UnityEvent<string>();

        // Setting a new value raises onValueChanged, as TextMeshPro does.
        public string text
        {
            get => m_Text;
            set
            {
                if (m_Text != value)
                {
                    m_Text = value;
                    onValueChanged.Invoke(value);
                }
            }
        }

        // The host types into the focused field; selecting changes nothing here.
        public void Select() { }
        public void ActivateInputField() { }
    }
}
