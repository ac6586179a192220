using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace SimpleJSON
{
    public class JSONArray : JSONNode, IEnumerable<JSONNode>
    {
        private readonly List<JSONNode> Items = new List<JSONNode>();

        public override JSONNodeType Tag => JSONNodeType.Array;
        public override int Count => Items.Count;

        public override JSONNode this[int Index]
        {
            get { return Items[Index]; }
            set { Items[Index] = value; }
        }

        public void Add(JSONNode Item)
        {
            Items.Add(Item);
        }

        public IEnumerator<JSONNode> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal override void Write(StringBuilder Builder, string Indent, int Level)
        {
            Builder.Append('[');
            for (int i = 0; i < Items.Count; i++)
            {
                if (i > 0)
                    Builder.Append(',');
                NewLine(Builder, Indent, Level + 1);
                Write(Builder, Items[i], Indent, Level + 1);
            }
            if (Items.Count > 0)
                NewLine(Builder, Indent, Level);
            Builder.Append(']');
        }
    }
}
