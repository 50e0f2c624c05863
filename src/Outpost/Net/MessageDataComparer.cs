using System;
using System.Collections.Generic;

namespace Pellabex.Outpost.Net
{
    /// <summary>
    /// Orders unreliable packets, held as (order tick, data), by order tick, oldest first, so they
    /// are applied in the order the server wrote them.
    /// </summary>
    public class MessageDataComparer : IComparer<Tuple<int, byte[]>>
    {
        public int Compare(Tuple<int, byte[]> x, Tuple<int, byte[]> y)
        {
            return x.Item1.CompareTo(y.Item1);
        }
    }
}
