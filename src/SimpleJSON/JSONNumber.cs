using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    public class JSONNumber : JSONNode
    {
        private readonly double Number;

        public JSONNumber(double Number)
        {
            this.Number = Number;
        }

        public override JSONNodeType Tag => JSONNodeType.Number;
        /// <summary>
        /// "R" with the invariant culture gives text with a dot that parses back to the same
        /// double.
        /// </summary>
        public override string Value => Number.ToString("R", CultureInfo.InvariantCulture);
        public override double AsDouble => Number;

        internal override void Write(StringBuilder Builder, string Indent, int Level)
        {
            Builder.Append(Value);
        }
    }
}
