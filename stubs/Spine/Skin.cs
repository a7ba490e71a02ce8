// Stand-in for the Spine runtime: Skin, a named set of attachments (held by name only; nothing is drawn).
namespace Spine
{
    public class Skin
    {
        private readonly string name;

        public Skin(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return name; }
        }

        public override string ToString()
        {
            return name;
        }
    }
}
