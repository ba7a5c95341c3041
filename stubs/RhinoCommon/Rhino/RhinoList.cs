// Stand-in for RhinoCommon: Rhino.Collections.RhinoList, a list that sorts by keys.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Collections
{
    public class RhinoList<T> : List<T>
    {
        public RhinoList() { }
        public RhinoList(int initialCapacity) : base(initialCapacity) { }
        public RhinoList(IEnumerable<T> collection) : base(collection) { }
        /// <summary>Sorts the items by the matching keys (a stable sort).</summary>
        public void Sort(double[] keys)
        {
            if (keys == null || keys.Length != Count) throw new ArgumentException("keys must be as long as the list");
            var sorted = Enumerable.Range(0, Count).OrderBy(i => keys[i]).Select(i => this[i]).ToList();
            Clear();
            AddRange(sorted);
        }
    }
}
