using System.Collections.Generic;

namespace UITexMaker
{
    /// <summary>
    /// Orders integers ascending, so groups and their frames are kept in number order.
    /// </summary>
    class IntComparer : IComparer<int>
    {
        public int Compare(int x, int y)
        {
            return x.CompareTo(y);
        }
    }
}
