/*
 * Serializable template holding an index with a min and a max bound, all ints; nothing here
 * enforces min not above max.
 */
using System;
using com.garrarel.snowstorm.template;

namespace com.garrarel.snowstorm.toa.module.inventory.component.data
{
    [Serializable]
    public class Filter : Template
    {
        public int index;

        public int min;

        public int max;

        public override string ToString()
        {
            return "[Filter index=\"" + index + "\", min=\"" + min + "\", max=\"" + max + "\"]";
        }
    }
}
