/*
 * Plain data holder for realized item indexes and positions, with no behavior of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace DRALEDEX.comm
{
    public class ItemLayoutInfo
    {
        public int FirstRealizedItemIndex;
        public double FirstRealizedLineTop;
        public double FirstRealizedItemLeft;
        public int LastRealizedItemIndex;
    }
}
