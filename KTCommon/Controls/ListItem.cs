using System.Collections.Generic;
using System.Drawing;

namespace KTCommon.Controls
{
    /// <summary>
    /// A row of a GridView: one value a column, drawn in one colour.
    /// </summary>
    public class ListItem
    {
        public ListItem(List<object> values)
            : this(values, Color.Black)
        {
        }

        public ListItem(List<object> values, Color color)
        {
            this.Values = values;
            this.Color = color;
        }

        public List<object> Values { get; private set; }

        public Color Color { get; private set; }
    }
}
