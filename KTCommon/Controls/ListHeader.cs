namespace KTCommon.Controls
{
    /// <summary>
    /// A column of a GridView: its caption and its width in percent of the list (0 hides it).
    /// </summary>
    public class ListHeader
    {
        public ListHeader(string text, int width)
        {
            this.Text = text;
            this.Width = width;
        }

        public string Text { get; private set; }

        public int Width { get; private set; }
    }
}
