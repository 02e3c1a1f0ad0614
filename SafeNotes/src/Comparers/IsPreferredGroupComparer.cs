/*
 * Orders grouped results so groups whose Boolean key is true come before the rest.
 */
using Syncfusion.DataSource.Extensions;
using System.Collections.Generic;

namespace SafeNotes.Comparers
{
    internal class IsPreferredGroupComparer : IComparer<GroupResult>
    {
        public int Compare(GroupResult x, GroupResult y)
        {
            return (((bool)x.Key) ? -1 : 1);
        }
    }
}
