// Stand-in for the Unity engine: InputField (a text box the player types into).
namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        protected string m_Text = string.Empty;

        public string text
        {
            get { return this.m_Text; }
            set { this.m_Text = value ?? string.Empty; }
        }
    }
}
