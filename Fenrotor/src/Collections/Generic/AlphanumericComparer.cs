/*
 * Compares strings by splitting both into alternating runs of digits and non-digits and comparing
 * them run against run. Two digit runs compare as numbers; any other pair compares as
 * culture-aware text that ignores case.
 */
namespace Fenrotor.Collections.Generic
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Natural order: runs of digits compare by number, the rest by text ignoring case, so
    /// "Item 2" sorts before "Item 10". Null sorts first.
    /// </summary>
    public class AlphanumericComparer : IComparer<string>, IComparer
    {
        public int Compare(string x, string y)
        {
            if (x == null || y == null) return x == null ? (y == null ? 0 : -1) : 1;

            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                bool dx = char.IsDigit(x[i]), dy = char.IsDigit(y[j]);
                int si = i, sj = j;
                while (i < x.Length && char.IsDigit(x[i]) == dx) i++;
                while (j < y.Length && char.IsDigit(y[j]) == dy) j++;
                string px = x.Substring(si, i - si), py = y.Substring(sj, j - sj);

                int result;
                if (dx && dy)
                {
                    string nx = px.TrimStart('0'), ny = py.TrimStart('0');
                    // Leading zeros are dropped, and then the shorter digit string is the smaller
                    // number, so "9" sorts before "10" and "007" equals "7". Because nothing is
                    // parsed into a number, runs of any length cannot overflow.
                    result = nx.Length != ny.Length ? nx.Length.CompareTo(ny.Length) : string.CompareOrdinal(nx, ny);
                }
                else
                {
                    result = string.Compare(px, py, StringComparison.CurrentCultureIgnoreCase);
                }
                if (result != 0) return result;
            }
            // Once all compared runs are equal, the string with text left over is greater, so
            // "Item" sorts before "Item 2", while "a007" and "a7" compare equal.
            return (x.Length - i).CompareTo(y.Length - j);
        }

        int IComparer.Compare(object x, object y)
        {
            return Compare(x as string ?? (x == null ? null : x.ToString()), y as string ?? (y == null ? null : y.ToString()));
        }
    }
}
