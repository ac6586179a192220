using System.Text;

namespace SimpleJSON
{
    public class JSONString : JSONNode
    {
        private readonly string Text;

        public JSONString(string Text)
        {
            // A null text is kept as "", so Value and Write never see null.
            this.Text = Text ?? "";
        }

        public override JSONNodeType Tag => JSONNodeType.String;
        public override string Value => Text;

        internal override void Write(StringBuilder Builder, string Indent, int Level)
        {
            WriteString(Builder, Text);
        }
    }
}
