// Stand-in for the DSkin skin UI library (DSkin.Forms, DSkin.Controls, DSkin.DirectUI), written for this
// project: each type derives from its nearest Windows Forms control, looks-only properties are plain
// auto-properties, and what the program relies on (grid columns, rows, cells, binding, selection, list box
// items and scrolling, effects) really works.
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Forms;
using DSkin.DirectUI;

namespace DSkin.DirectUI
{
    public class DuiBaseControl : Control { }

    public class DuiLabel : Label
    {
        public TextRenderingHint TextRenderMode { get; set; }
    }

    public class DuiIcon : Control { }
}

namespace DSkin.Forms
{
    /// <summary>
    /// Look properties such as ShowShadow, HaloSize and CaptionHeight are only stored and never
    /// drawn here, while DSkin paints its own caption, border and shadow.
    /// </summary>
    public class DSkinForm : Form
    {
        public Color BorderColor { get; set; }
        public bool CanResize { get; set; }
        public Font CaptionFont { get; set; }
        public int CaptionHeight { get; set; }
        public Point CaptionOffset { get; set; }
        public ControlBoxLook CloseBox { get; } = new ControlBoxLook();
        public bool DoubleClickMaximized { get; set; }
        public bool DragChangeBackImage { get; set; }
        public bool DrawIcon { get; set; }
        public Control.ControlCollection DUIControls => Controls;
        public bool EnableAnimation { get; set; }
        public Color HaloColor { get; set; }
        public int HaloSize { get; set; }
        public Color InnerBorderColor { get; set; }
        public bool IsLayeredWindowForm { get; set; }
        public Color ShadowColor { get; set; }
        public bool ShowShadow { get; set; }
    }

    public class ControlBoxLook
    {
        public Color HoverBackColor { get; set; }
        public Color HoverColor { get; set; }
        public Color NormalColor { get; set; }
        public Color PressBackColor { get; set; }
        public Color PressColor { get; set; }
        public Size Size { get; set; }
        public string ToolTip { get; set; }
    }
}

namespace DSkin.Controls
{
    public class DSkinLabel : Label { }
    public class DSkinCheckBox : CheckBox { }
    public class DSkinTabControl : TabControl { }
    public class DSkinTabPage : TabPage { }
    public class DSkinPictureBox : PictureBox { }
    public class DSkinContextMenuStrip : ContextMenuStrip { }

    public class DSkinButton : Button
    {
        public bool AdaptImage { get; set; }
        public Color BaseColor { get; set; }
        public Color ButtonBorderColor { get; set; }
        public int ButtonBorderWidth { get; set; }
        public Color HoverColor { get; set; }
        public Image HoverImage { get; set; }
        public bool IsPureColor { get; set; }
        public Image NormalImage { get; set; }
        public Color PressColor { get; set; }
        public Image PressedImage { get; set; }
        public int Radius { get; set; }
        public bool ShowButtonBorder { get; set; }
        public int TextPadding { get; set; }
    }

    public class DSkinRadioButton : RadioButton
    {
        public Color CheckFlagColor { get; set; }
        public Color CheckFlagColorDisabled { get; set; }
        public Color CheckRectBackColorDisabled { get; set; }
        public Color CheckRectBackColorHighLight { get; set; }
        public Color CheckRectBackColorNormal { get; set; }
        public Color CheckRectBackColorPressed { get; set; }
        public Color CheckRectColor { get; set; }
        public Color CheckRectColorDisabled { get; set; }
        public int CheckRectWidth { get; set; }
        public CheckState CheckState
        {
            get => Checked ? CheckState.Checked : CheckState.Unchecked;
            set => Checked = value != CheckState.Unchecked;
        }
        public int InnerPaddingWidth { get; set; }
        public int InnerRectInflate { get; set; }
        public int SpaceBetweenCheckMarkAndText { get; set; }
        public Color TextColorDisabled { get; set; }
        public TextRenderingHint TextRenderingHint { get; set; }
    }

    public class DSkinPanel : Panel
    {
        public BorderLook DuiBackgroundRender { get; } = new BorderLook();
        public Image RightBottom { get; set; }
    }

    public class BorderLook
    {
        public Color BorderColor { get; set; }
        public bool RenderBorders { get; set; }
    }

    public class DSkinComboBox : ComboBox
    {
        public DSkinComboBox() { DropDownStyle = ComboBoxStyle.DropDownList; }

        /// <summary>The items, one a line.</summary>
        public string StringToItems
        {
            set { Items.Clear(); Items.AddRange(value.Split(new[] { "\r\n" }, StringSplitOptions.None)); }
        }
    }

    /// <summary>A text box that shows its WaterText while it is empty.</summary>
    public class DSkinTextBox : TextBox
    {
        private readonly Label water = new Label { ForeColor = Color.Gray, AutoSize = true };

        public DSkinTextBox()
        {
            Controls.Add(water);
            water.Click += (s, e) => Focus();
            TextChanged += (s, e) => water.Visible = TextLength == 0;
        }

        public bool BitmapCache { get; set; }
        public Color TransparencyKey { get; set; }
        public string WaterText { get => water.Text; set => water.Text = value; }
        public Font WaterFont { get => water.Font; set => water.Font = value; }
        public Point WaterTextOffset { get => water.Location; set => water.Location = value; }
    }

    /// <summary>A track bar whose thumb jumps to the clicked place before MouseDown is raised.</summary>
    public class DSkinTrackBar : TrackBar
    {
        public DSkinTrackBar() { TickStyle = TickStyle.None; LargeChange = 0; }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (Width > 0) Value = Math.Max(Minimum, Math.Min(Maximum, Minimum + (Maximum - Minimum) * e.X / Width));
            base.OnMouseDown(e);
        }
    }

    /// <summary>A scrolling list of DirectUI items laid out top to bottom.</summary>
    public class DSkinListBox : Panel
    {
        private double value;

        public DSkinListBox() { AutoScroll = true; Items = new OwnedCollection<DuiBaseControl>(this); }

        public OwnedCollection<DuiBaseControl> Items { get; }

        /// <summary>Scroll position as a fraction of the scroll range, 0 to 1.</summary>
        public double Value
        {
            get => value;
            set
            {
                this.value = value;
                AutoScrollPosition = new Point(0, (int)(value * Math.Max(0, DisplayRectangle.Height - ClientSize.Height)));
            }
        }

        public void LayoutContent()
        {
            int y = AutoScrollPosition.Y;
            foreach (DuiBaseControl item in Items)
            {
                item.SetBounds(0, y, Width - SystemInformation.VerticalScrollBarWidth, item.Height);
                y += item.Height;
            }
        }

        /// <summary>Moves the named int property from one value to another over the given milliseconds, then calls back.</summary>
        public void DoEffect(int from, int to, int time, string property, Action<object> done)
        {
            var prop = GetType().GetProperty(property);
            var timer = new Timer { Interval = 15 };
            DateTime start = DateTime.Now;
            timer.Tick += (s, e) =>
            {
                double t = Math.Min(1, (DateTime.Now - start).TotalMilliseconds / Math.Max(1, time));
                prop.SetValue(this, (int)(from + (to - from) * t));
                if (t < 1) return;
                timer.Dispose();
                done(this);
            };
            timer.Start();
        }
    }

    /// <summary>Child controls of an owner, kept in order; clearing disposes them.</summary>
    public class OwnedCollection<T> : Collection<T> where T : Control
    {
        private readonly Control owner;

        public OwnedCollection(Control owner) { this.owner = owner; }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            owner.Controls.Add(item);
        }

        protected override void ClearItems()
        {
            foreach (T item in this) item.Dispose();
            base.ClearItems();
        }
    }

    public class DSkinGridListColumn
    {
        public string Name { get; set; }
        public string DataPropertyName { get; set; }
        public bool Visble { get; set; } = true;
        public int Width { get; set; } = 100;
        /// <summary>A DSkinGridListCell type that shows this column's cells.</summary>
        public Type CellTemplate { get; set; }
    }

    public class DSkinGridListCell : Label
    {
        private object value;

        public DSkinGridListCell() { AutoEllipsis = true; TextAlign = ContentAlignment.MiddleLeft; }

        public virtual object Value
        {
            get => value;
            set { this.value = value; Text = Convert.ToString(value); }
        }
    }

    public class DSkinGridListRow : Panel
    {
        private bool selected;

        internal object[] Values;

        public Collection<DSkinGridListCell> Cells { get; } = new Collection<DSkinGridListCell>();

        public bool IsSelected
        {
            get => selected;
            set { selected = value; BackColor = value ? Color.LightSkyBlue : Color.White; }
        }
    }

    /// <summary>A grid of rows under a header; rows come from AddRow or a DataTable bound by DataPropertyName.</summary>
    public class DSkinGridList : FlowLayoutPanel
    {
        private const int RowHeight = 28;
        private readonly Panel header = new Panel { Height = RowHeight, Margin = Padding.Empty, BackColor = Color.Gainsboro };
        private object dataSource;

        public DSkinGridList()
        {
            FlowDirection = FlowDirection.TopDown;
            WrapContents = false;
            AutoScroll = true;
            BackColor = Color.White;
            Controls.Add(header);
            Rows = new RowCollection(this);
            Columns.CollectionChanged += (s, e) => BuildColumns();
        }

        public ObservableCollection<DSkinGridListColumn> Columns { get; } = new ObservableCollection<DSkinGridListColumn>();

        public RowCollection Rows { get; }

        public int RowCount => Rows.Count;

        public Collection<DSkinGridListRow> SelectedItems => new Collection<DSkinGridListRow>(Rows.Where(r => r.IsSelected).ToList());

        /// <summary>A DataTable: one row each, the cells taken by their column's DataPropertyName.</summary>
        public object DataSource
        {
            get => dataSource;
            set
            {
                dataSource = value;
                Rows.Clear();
                if (value is DataTable table)
                {
                    foreach (DataRow dr in table.Rows)
                    {
                        Rows.AddRow(Columns.Select(c => table.Columns.Contains(c.DataPropertyName) ? dr[c.DataPropertyName] : null).ToArray());
                    }
                }
            }
        }

        private void BuildColumns()
        {
            header.Controls.Clear();
            int x = 0;
            foreach (DSkinGridListColumn column in Columns.Where(c => c.Visble))
            {
                header.Controls.Add(new Label { Text = column.Name, Bounds = new Rectangle(x, 0, column.Width, RowHeight), TextAlign = ContentAlignment.MiddleLeft });
                x += column.Width;
            }
            header.Width = x;
            foreach (DSkinGridListRow row in Rows) FillCells(row);
        }

        private void FillCells(DSkinGridListRow row)
        {
            row.Controls.Clear();
            row.Cells.Clear();
            int x = 0;
            for (int i = 0; i < Columns.Count; i++)
            {
                DSkinGridListColumn column = Columns[i];
                var cell = column.CellTemplate == null ? new DSkinGridListCell() : (DSkinGridListCell)Activator.CreateInstance(column.CellTemplate);
                cell.SetBounds(x, 0, column.Width, RowHeight);
                cell.Visible = column.Visble;
                cell.Value = i < row.Values.Length ? row.Values[i] : null;
                cell.ContextMenuStrip = ContextMenuStrip;
                cell.MouseDown += (s, e) => RowMouseDown(row, e);
                row.Cells.Add(cell);
                row.Controls.Add(cell);
                if (column.Visble) x += column.Width;
            }
            row.Size = new Size(x, RowHeight);
        }

        private void RowMouseDown(DSkinGridListRow row, MouseEventArgs e)
        {
            bool ctrl = (ModifierKeys & Keys.Control) != 0;
            if (e.Button == MouseButtons.Right && row.IsSelected) return;
            foreach (DSkinGridListRow r in Rows)
            {
                if (r != row && !ctrl) r.IsSelected = false;
            }
            row.IsSelected = !ctrl || !row.IsSelected;
            if (e.Clicks == 2) OnDoubleClick(e);
        }

        public class RowCollection : OwnedCollection<DSkinGridListRow>
        {
            private readonly DSkinGridList grid;

            public RowCollection(DSkinGridList grid) : base(grid) { this.grid = grid; }

            public DSkinGridListRow AddRow(object[] values)
            {
                var row = new DSkinGridListRow { Values = values, Margin = Padding.Empty, ContextMenuStrip = grid.ContextMenuStrip };
                row.MouseDown += (s, e) => grid.RowMouseDown(row, e);
                row.IsSelected = false;
                grid.FillCells(row);
                Add(row);
                return row;
            }
        }
    }
}
