using System;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    /// <summary>
    /// Base of every JSON value. Reading a key or index a node does not hold gives null; a JSON
    /// null is read back as null as well.
    /// </summary>
    public abstract class JSONNode
    {
        public abstract JSONNodeType Tag { get; }

        public bool IsArray => Tag == JSONNodeType.Array;
        public bool IsObject => Tag == JSONNodeType.Object;
        public bool IsString => Tag == JSONNodeType.String;
        public bool IsNumber => Tag == JSONNodeType.Number;

        public JSONArray AsArray => this as JSONArray;
        public JSONObject AsObject => this as JSONObject;

        /// <summary>
        /// The text of a string, number or boolean; "" for arrays and objects.
        /// </summary>
        public virtual string Value => "";
        public virtual int Count => 0;

        /// <summary>
        /// Parsed with the invariant culture, so "1.5" reads as 1.5 whatever the thread culture;
        /// text that does not parse gives 0.
        /// </summary>
        public virtual double AsDouble => double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double Result) ? Result : 0;
        /// <summary>
        /// The cast truncates toward zero: 2.9 gives 2 and -2.9 gives -2.
        /// </summary>
        public int AsInt => (int)AsDouble;
        /// <summary>
        /// bool.TryParse takes "true" or "false" in any letter case; any other text counts as true
        /// only if it parses to a nonzero number, so "2" is true and "abc" is false.
        /// </summary>
        public virtual bool AsBool => bool.TryParse(Value, out bool Result) ? Result : AsDouble != 0;

        public virtual JSONNode this[string Key]
        {
            get { return null; }
            set { throw new InvalidOperationException($"A JSON {Tag} has no keys"); }
        }

        public virtual JSONNode this[int Index]
        {
            get { return null; }
            set { throw new InvalidOperationException($"A JSON {Tag} has no items"); }
        }

        public virtual void Add(string Key, JSONNode Item)
        {
            throw new InvalidOperationException($"Cannot add a key to a JSON {Tag}");
        }

        public static JSONNode Parse(string Text) => JSON.Parse(Text);

        /// <summary>
        /// Compact text, without any white space.
        /// </summary>
        public override string ToString() => ToString(null);

        /// <summary>
        /// One value per line, each level indented by Indent; a null or empty Indent gives the
        /// compact text.
        /// </summary>
        public string ToString(string Indent)
        {
            var Builder = new StringBuilder();
            // An empty Indent becomes null because NewLine and the ": " separator test for null
            // alone to pick compact output.
            Write(Builder, string.IsNullOrEmpty(Indent) ? null : Indent, 0);
            return Builder.ToString();
        }

        internal abstract void Write(StringBuilder Builder, string Indent, int Level);

        internal static void Write(StringBuilder Builder, JSONNode Node, string Indent, int Level)
        {
            // A missing or JSON null member is written as the literal null.
            if (Node is null)
                Builder.Append("null");
            else
                Node.Write(Builder, Indent, Level);
        }

        internal static void NewLine(StringBuilder Builder, string Indent, int Level)
        {
            if (Indent == null)
                return;
            Builder.Append(Environment.NewLine);
            for (int i = 0; i < Level; i++)
                Builder.Append(Indent);
        }

        internal static void WriteString(StringBuilder Builder, string Text)
        {
            Builder.Append('"');
            foreach (char C in Text)
            {
                switch (C)
                {
                    case '"': Builder.Append("\\\""); break;
                    case '\\': Builder.Append("\\\\"); break;
                    case '\b': Builder.Append("\\b"); break;
                    case '\f': Builder.Append("\\f"); break;
                    case '\n': Builder.Append("\\n"); break;
                    case '\r': Builder.Append("\\r"); break;
                    case '\t': Builder.Append("\\t"); break;
                    default:
                        if (C < ' ')
                            Builder.Append("\\u").Append(((int)C).ToString("x4"));
                        else
                            Builder.Append(C);
                        break;
                }
            }
            Builder.Append('"');
        }

        /// <summary>
        /// A null string gives a null node, which is written as null, not as "".
        /// </summary>
        public static implicit operator JSONNode(string Text) => Text == null ? null : new JSONString(Text);
        public static implicit operator JSONNode(int Number) => new JSONNumber(Number);
        public static implicit operator JSONNode(double Number) => new JSONNumber(Number);
        public static implicit operator JSONNode(bool Flag) => new JSONBool(Flag);

        public static implicit operator string(JSONNode Node) => Node?.Value;
        /// <summary>
        /// A null node reads as 0 and, below, as false, so a missing key needs no null check.
        /// </summary>
        public static implicit operator int(JSONNode Node) => Node is null ? 0 : Node.AsInt;
        public static implicit operator double(JSONNode Node) => Node is null ? 0 : Node.AsDouble;
        public static implicit operator bool(JSONNode Node) => !(Node is null) && Node.AsBool;
    }
}
