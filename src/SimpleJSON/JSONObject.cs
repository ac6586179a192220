using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace SimpleJSON
{
    /// <summary>
    /// Keeps its members in the order they were added, so the int indexer reads them by position.
    /// Adding a key that is already present replaces its value in place.
    /// </summary>
    public class JSONObject : JSONNode, IEnumerable<KeyValuePair<string, JSONNode>>
    {
        private readonly List<KeyValuePair<string, JSONNode>> Members = new List<KeyValuePair<string, JSONNode>>();

        public override JSONNodeType Tag => JSONNodeType.Object;
        public override int Count => Members.Count;

        public override JSONNode this[string Key]
        {
            get
            {
                // Linear search with ordinal ==, so keys are case-sensitive and lookup cost grows
                // with Count.
                int Index = Members.FindIndex(Member => Member.Key == Key);
                return Index < 0 ? null : Members[Index].Value;
            }
            set
            {
                int Index = Members.FindIndex(Member => Member.Key == Key);
                // A new key goes to the end; an existing key keeps its position, so the order of
                // members stays stable.
                if (Index < 0)
                    Members.Add(new KeyValuePair<string, JSONNode>(Key, value));
                else
                    Members[Index] = new KeyValuePair<string, JSONNode>(Key, value);
            }
        }

        public override JSONNode this[int Index]
        {
            // Unlike the base indexer, an index outside 0..Count-1 throws here instead of giving
            // null.
            get { return Members[Index].Value; }
            set { Members[Index] = new KeyValuePair<string, JSONNode>(Members[Index].Key, value); }
        }

        public override void Add(string Key, JSONNode Item)
        {
            this[Key] = Item;
        }

        public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator() => Members.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal override void Write(StringBuilder Builder, string Indent, int Level)
        {
            Builder.Append('{');
            for (int i = 0; i < Members.Count; i++)
            {
                // The comma goes before every member but the first, so there is never a trailing
                // comma.
                if (i > 0)
                    Builder.Append(',');
                NewLine(Builder, Indent, Level + 1);
                WriteString(Builder, Members[i].Key);
                Builder.Append(Indent == null ? ":" : ": ");
                Write(Builder, Members[i].Value, Indent, Level + 1);
            }
            // An empty object stays "{}" on one line even when indented.
            if (Members.Count > 0)
                NewLine(Builder, Indent, Level);
            Builder.Append('}');
        }
    }
}
