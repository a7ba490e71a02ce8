// Stand-in for the Unity engine: Text (a UI label).
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        protected string m_Text = string.Empty;

        public virtual string text
        {
            get { return this.m_Text; }
            set { this.m_Text = value ?? string.Empty; }
        }
    }
}
