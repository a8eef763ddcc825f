/*
 * Shows a titled list on top of its host form and reports what the user does in it through events.
 * A screen calls Init once, then for each list chains Clear, ForControl, SetHeaders and
 * SetListItems before one of the ShowControl overloads. Reveal then sizes the columns from the
 * percentages kept in headers, selects the first row and gives the list the focus. Enter on a
 * selected row and Escape hide the control before raising OnSelect or OnHide, other keys reach
 * OnCustomKeyDown, and moving the selection raises OnSelectionChanged.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace KTCommon.Controls
{
    /// <summary>
    /// A pop-up list floating above its host form: a caption over a list of rows.
    /// Enter picks the selected row, Escape closes it, other keys go to the screen.
    /// </summary>
    public class GridView : UserControl
    {
        /// <summary>
        /// index is the row's position in the list and id is the text of its first column.
        /// </summary>
        public delegate void OnSelectEventHandler(int index, string id);

        public delegate void OnKeyDownEventHandler(object sender, KeyEventArgs e);

        public delegate void OnHideEventHandler(object source);

        public delegate void OnSelectionChangedEventHandler(int selectedIndex);

        public event OnSelectEventHandler OnSelect;

        public event OnKeyDownEventHandler OnCustomKeyDown;

        public event OnHideEventHandler OnHide;

        public event OnSelectionChangedEventHandler OnSelectionChanged;

        private readonly Label labelTitle = new Label();

        private readonly ListView listView = new ListView();

        /// <summary>
        /// Kept for Reveal, which applies the percentage widths each time the list is shown;
        /// entries are matched to listView.Columns by position.
        /// </summary>
        private List<ListHeader> headers = new List<ListHeader>();

        public GridView()
        {
            this.labelTitle.Dock = DockStyle.Top;
            this.labelTitle.Font = new Font("Tahoma", 10F, FontStyle.Bold);
            this.labelTitle.Height = 22;
            this.listView.Name = "listView";
            this.listView.Dock = DockStyle.Fill;
            this.listView.View = View.Details;
            this.listView.FullRowSelect = true;
            // The selected row stays highlighted while the focus is elsewhere.
            this.listView.HideSelection = false;
            this.listView.MultiSelect = false;
            this.listView.KeyDown += new KeyEventHandler(this.listView_KeyDown);
            this.listView.SelectedIndexChanged += new System.EventHandler(this.listView_SelectedIndexChanged);
            // Added after the list, the label lies lower in z-order and is docked first, so it
            // takes the top 22 pixels and the list fills the rest.
            this.Controls.Add(this.listView);
            this.Controls.Add(this.labelTitle);
        }

        /// <summary>
        /// The control the shown list is for; it stays set after the list is hidden.
        /// </summary>
        public Control CurrentControl { get; private set; }

        public string Title
        {
            get
            {
                return this.labelTitle.Text;
            }
            set
            {
                this.labelTitle.Text = value;
            }
        }

        /// <summary>
        /// Moves the list onto its host form, hidden until shown.
        /// </summary>
        public void Init(Form host)
        {
            this.Visible = false;
            // Controls.Add takes the control from any parent it had, so a second Init moves it to
            // the new host.
            host.Controls.Add(this);
        }

        public GridView Clear()
        {
            // ListView.Clear removes columns as well as rows, so Clear must come before
            // SetHeaders, which only appends columns.
            this.listView.Clear();
            this.headers = new List<ListHeader>();
            return this;
        }

        public GridView ForControl(Control control)
        {
            this.CurrentControl = control;
            return this;
        }

        public GridView SetHeaders(List<ListHeader> headers)
        {
            this.headers = headers;
            foreach (ListHeader header in headers)
            {
                this.listView.Columns.Add(header.Text);
            }
            return this;
        }

        public GridView SetListItems(List<ListItem> items)
        {
            // BeginUpdate stops redrawing until EndUpdate, so a long list is painted once.
            this.listView.BeginUpdate();
            this.listView.Items.Clear();
            foreach (ListItem item in items)
            {
                // There is one text for each value, however many columns there are; a null value
                // becomes an empty string.
                string[] texts = new string[item.Values.Count];
                for (int i = 0; i < texts.Length; i++)
                {
                    texts[i] = System.Convert.ToString(item.Values[i], CultureInfo.CurrentCulture);
                }
                // The first text becomes the row's Text, which Enter hands to OnSelect as the id.
                ListViewItem row = new ListViewItem(texts);
                row.ForeColor = item.Color;
                this.listView.Items.Add(row);
            }
            this.listView.EndUpdate();
            return this;
        }

        public GridView ShowControl()
        {
            this.Visible = true;
            // Docked, the list fills the host without making a scrolling host scroll.
            this.Dock = DockStyle.Fill;
            return this.Reveal();
        }

        public GridView ShowControl(Point location, Size size)
        {
            // Shown before it is undocked: Mono puts a control undocked while hidden back to its
            // docked bounds when it is shown.
            this.Visible = true;
            this.Dock = DockStyle.None;
            this.Bounds = new Rectangle(location, size);
            // The bounds are set before Reveal, which reads ClientSize to size the columns.
            return this.Reveal();
        }

        public void HideControl()
        {
            this.Visible = false;
        }

        private GridView Reveal()
        {
            this.BringToFront();
            // Room is kept for the list's border and a vertical scroll bar.
            int width = this.ClientSize.Width - SystemInformation.VerticalScrollBarWidth - 4;
            for (int i = 0; i < this.headers.Count; i++)
            {
                // For a client width of 240 and a scroll bar 16 pixels wide, width is 220, and a
                // header of 30 percent gets 220 * 30 / 100 = 66 pixels in integer arithmetic; a
                // header of 0 gives a zero-width column.
                this.listView.Columns[i].Width = width * this.headers[i].Width / 100;
            }
            // An empty list gets no selection, so Enter does nothing until rows are added.
            if (this.listView.Items.Count > 0)
            {
                this.listView.Items[0].Selected = true;
                this.listView.Items[0].Focused = true;
            }
            this.listView.Focus();
            return this;
        }

        private void listView_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Return:
                    // Without a selection the key is left unhandled and nothing is raised.
                    if (this.listView.SelectedIndices.Count == 0)
                    {
                        return;
                    }
                    int index = this.listView.SelectedIndices[0];
                    string id = this.listView.Items[index].Text;
                    e.Handled = true;
                    // Hidden first: the screen may show the next list from OnSelect.
                    this.HideControl();
                    if (this.OnSelect != null)
                    {
                        this.OnSelect(index, id);
                    }
                    break;

                case Keys.Escape:
                    e.Handled = true;
                    this.HideControl();
                    if (this.OnHide != null)
                    {
                        // CurrentControl is whatever ForControl last set, or null if it was never
                        // called.
                        this.OnHide(this.CurrentControl);
                    }
                    break;

                default:
                    if (this.OnCustomKeyDown != null)
                    {
                        this.OnCustomKeyDown(this, e);
                    }
                    break;
            }
        }

        private void listView_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // A change that leaves nothing selected, as when one row is deselected before the next
            // is selected, is not reported.
            if (this.listView.SelectedIndices.Count > 0 && this.OnSelectionChanged != null)
            {
                this.OnSelectionChanged(this.listView.SelectedIndices[0]);
            }
        }
    }
}
