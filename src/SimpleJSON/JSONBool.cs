using System.Text;

namespace SimpleJSON
{
    public class JSONBool : JSONNode
    {
        private readonly bool Flag;

        public JSONBool(bool Flag)
        {
            this.Flag = Flag;
        }

        public override JSONNodeType Tag => JSONNodeType.Boolean;
        /// <summary>
        /// Value is the bare JSON literal, so Write appends it unquoted; AsDouble maps true to 1.
        /// </summary>
        public override string Value => Flag ? "true" : "false";
        public override bool AsBool => Flag;
        public override double AsDouble => Flag ? 1 : 0;

        internal override void Write(StringBuilder Builder, string Indent, int Level)
        {
            Builder.Append(Value);
        }
    }
}
