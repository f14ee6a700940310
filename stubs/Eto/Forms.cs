// Plain stand-in for Eto.Forms (not served here): the members that TELSAZO calls.
// Controls keep their properties, children and events. What real Eto shows on screen
// (a modal dialog, a context menu, the open-file dialog) uses the console as its screen:
// it writes what it shows and reads the user's answer as one line from standard input.
using System.Collections.ObjectModel;
using Eto.Drawing;

namespace Eto
{
    public delegate void StyleHandler<T>(T control);

    public static class Style
    {
        private static readonly List<(Type Type, Action<object> Handler)> Handlers = new();

        /// <summary>Applies <paramref name="handler"/> to each new control of type <typeparamref name="T"/>.</summary>
        public static void Add<T>(string? style, StyleHandler<T> handler) where T : Forms.Control
        {
            // The style name is ignored, so each handler is applied to every new control of its
            // type, whereas Eto applies a named style only to controls whose Style names it.
            lock (Handlers) Handlers.Add((typeof(T), c => handler((T)c)));
        }

        internal static void Apply(Forms.Control control)
        {
            (Type Type, Action<object> Handler)[] handlers;
            lock (Handlers) handlers = Handlers.ToArray();
            foreach (var (type, handler) in handlers)
                if (type.IsInstanceOfType(control))
                    handler(control);
        }
    }

    public sealed class Platform
    {
        public static Platform Instance { get; } = new();
        /// <summary>
        /// Always false here, whereas Eto reports the platform it runs on.
        /// </summary>
        public bool IsMac => false;
    }
}

namespace Eto.Forms
{
    public enum DialogResult { None, Ok, Cancel, Yes, No, Abort, Ignore, Retry }
    public enum MessageBoxButtons { OK, OKCancel, YesNo, YesNoCancel }
    public enum MessageBoxType { Information, Warning, Error, Question }
    public enum MessageBoxDefaultButton { Default, OK, No, Cancel, Yes }
    public enum Orientation { Horizontal, Vertical }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum TextAlignment { Left, Center, Right }
    public enum WrapMode { None, Word, Character }
    [Flags] public enum DragEffects { None = 0, Copy = 1 }

    public sealed class Application
    {
        public static Application Instance { get; } = new();
        public void Invoke(Action action) => action();
        /// <summary>
        /// Runs the action at once on the calling thread, whereas Eto's AsyncInvoke queues it on
        /// the UI thread and returns before it runs; Invoke above also runs it on the caller.
        /// </summary>
        public void AsyncInvoke(Action action) => action();
    }

    public sealed class Command
    {
        private readonly EventHandler<EventArgs> _execute;
        public Command(EventHandler<EventArgs> execute) => _execute = execute;
        public void Execute() => _execute(this, EventArgs.Empty);
    }

    public class DataObject
    {
        public Uri[]? Uris { get; set; }
    }

    public class DragEventArgs : EventArgs
    {
        public DragEventArgs(DataObject data) => Data = data;
        public DataObject Data { get; }
        public DragEffects Effects { get; set; }
    }

    public class PaintEventArgs : EventArgs
    {
        public PaintEventArgs(Eto.Drawing.Graphics graphics, RectangleF clipRectangle)
        {
            Graphics = graphics;
            ClipRectangle = clipRectangle;
        }
        public Eto.Drawing.Graphics Graphics { get; }
        public RectangleF ClipRectangle { get; }
    }

    public abstract class Control : IDisposable
    {
        private Size _size = new(-1, -1);

        protected Control() => Eto.Style.Apply(this);

        public Size Size
        {
            get => _size;
            set
            {
                if (_size == value) return;
                _size = value;
                SizeChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        public int Width { get => _size.Width; set => Size = new Size(value, _size.Height); }
        public int Height { get => _size.Height; set => Size = new Size(_size.Width, value); }
        public bool Visible { get; set; } = true;
        public Color BackgroundColor { get; set; } = Colors.Transparent;
        public string? ToolTip { get; set; }
        public bool AllowDrop { get; set; }
        /// <summary>Where the control's container placed it.</summary>
        public Point Location { get; internal set; }

        public event EventHandler<EventArgs>? SizeChanged;
        public event EventHandler<DragEventArgs>? DragEnter;
        public event EventHandler<DragEventArgs>? DragDrop;

        public virtual SizeF GetPreferredSize() => new(Math.Max(Width, 0), Math.Max(Height, 0));

        protected virtual void OnLoad(EventArgs e) { }

        /// <summary>Public in this stand-in so that a drop onto the control can be simulated.</summary>
        public virtual void OnDragEnter(DragEventArgs e) => DragEnter?.Invoke(this, e);
        public virtual void OnDragDrop(DragEventArgs e) => DragDrop?.Invoke(this, e);

        /// <summary>There is no native control to release; a container disposes its children.</summary>
        public void Dispose() => Dispose(true);
        protected virtual void Dispose(bool disposing) { }
    }

    /// <summary>A control that shows text: it takes the size of its text in its font.</summary>
    public abstract class TextControl : Control
    {
        private string _text = string.Empty;
        private Font _font = new(SystemFont.Default, 9);

        public string Text { get => _text; set { _text = value ?? string.Empty; Fit(); } }
        public Font Font { get => _font; set { _font = value; Fit(); } }
        public Color TextColor { get; set; } = Colors.Black;

        private void Fit() => Size = Size.Round(_font.Measure(_text));
    }

    public class Label : TextControl
    {
        public WrapMode Wrap { get; set; } = WrapMode.Word;
        public TextAlignment TextAlignment { get; set; }
    }

    public class Button : TextControl
    {
        public event EventHandler<EventArgs>? Click;
        public Command? Command { get; set; }
        public void PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            Command?.Execute();
        }
    }

    public class LinkButton : Button { }

    public class ImageView : Control
    {
        public Image? Image { get; set; }
    }

    public abstract class Container : Control
    {
        public abstract IEnumerable<Control> Controls { get; }
        public IEnumerable<Control> Children
            => Controls.SelectMany(c => c is Container inner ? inner.Children.Prepend(c) : new[] { c });
        protected override void Dispose(bool disposing)
        {
            foreach (var control in Controls) control.Dispose();
        }
    }

    public class Panel : Container
    {
        public Control? Content { get; set; }
        public Padding Padding { get; set; }
        public override IEnumerable<Control> Controls => Content is null ? Array.Empty<Control>() : new[] { Content };
        public override SizeF GetPreferredSize()
        {
            var own = base.GetPreferredSize();
            var content = Content?.GetPreferredSize() ?? default;
            return new SizeF(Math.Max(own.Width, content.Width + Padding.Left + Padding.Right),
                Math.Max(own.Height, content.Height + Padding.Top + Padding.Bottom));
        }
    }

    public class Drawable : Panel
    {
        public event EventHandler<PaintEventArgs>? Paint;

        /// <summary>Raises <see cref="Paint"/> with a Graphics drawing on an offscreen bitmap of the drawable's size.</summary>
        public void Invalidate()
        {
            // Paint is raised at once onto a throwaway bitmap, whereas Eto's Invalidate only
            // schedules a repaint of the control on screen.
            using var bitmap = new Bitmap(Math.Max(Width, 1), Math.Max(Height, 1), PixelFormat.Format32bppRgba);
            using var graphics = new Eto.Drawing.Graphics(bitmap);
            Paint?.Invoke(this, new PaintEventArgs(graphics, new RectangleF(0, 0, bitmap.Width, bitmap.Height)));
        }
    }

    public class PixelLayout : Container
    {
        private readonly List<Control> _controls = new();
        public override IEnumerable<Control> Controls => _controls;
        public void Add(Control control, Point location)
        {
            _controls.Add(control);
            control.Location = location;
        }
        public void Move(Control control, Point location) => control.Location = location;
    }

    public class DynamicLayout : Container
    {
        private readonly List<Control> _controls = new();
        public override IEnumerable<Control> Controls => _controls;
        public Padding Padding { get; set; }
        public Size Spacing { get; set; }
        public Size DefaultSpacing { get; set; }
        /// <summary>
        /// The scale arguments and row structure are dropped: Add, AddRow and AddSeparateRow all
        /// append to one flat list, and BeginVertical and EndVertical do nothing, unlike Eto's row
        /// and column layout.
        /// </summary>
        public void Add(Control control, bool? xscale = null, bool? yscale = null) => _controls.Add(control);
        public void AddRow(params Control[] controls) => _controls.AddRange(controls);
        public void AddSeparateRow(params Control[] controls) => _controls.AddRange(controls);
        public void BeginVertical() { }
        public void EndVertical() { }
        public override SizeF GetPreferredSize()
        {
            var sizes = _controls.Select(c => c.GetPreferredSize()).ToList();
            return new SizeF(sizes.Select(s => s.Width).DefaultIfEmpty().Max(), sizes.Sum(s => s.Height));
        }
    }

    public class StackLayoutItem
    {
        public StackLayoutItem(Control control, bool expand = false) { Control = control; Expand = expand; }
        public Control Control { get; }
        public bool Expand { get; }
        public static implicit operator StackLayoutItem(Control control) => new(control);
    }

    public class StackLayout : Container
    {
        public Orientation Orientation { get; set; }
        public int Spacing { get; set; }
        public HorizontalAlignment HorizontalContentAlignment { get; set; }
        public VerticalAlignment VerticalContentAlignment { get; set; }
        public Collection<StackLayoutItem> Items { get; } = new();
        public override IEnumerable<Control> Controls => Items.Select(i => i.Control);
        public override SizeF GetPreferredSize()
        {
            var sizes = Controls.Select(c => c.GetPreferredSize()).ToList();
            float gaps = Spacing * Math.Max(0, sizes.Count - 1);
            return Orientation == Orientation.Horizontal
                ? new SizeF(sizes.Sum(s => s.Width) + gaps, sizes.Select(s => s.Height).DefaultIfEmpty().Max())
                : new SizeF(sizes.Select(s => s.Width).DefaultIfEmpty().Max(), sizes.Sum(s => s.Height) + gaps);
        }
    }

    public class TableCell
    {
        public TableCell(Control control, bool scaleWidth = false) { Control = control; ScaleWidth = scaleWidth; }
        public Control Control { get; }
        public bool ScaleWidth { get; }
        public static implicit operator TableCell(Control control) => new(control);
    }

    public class TableRow
    {
        public TableRow(params TableCell[] cells) => Cells = cells.ToList();
        public List<TableCell> Cells { get; }
    }

    public class TableLayout : Container
    {
        public TableLayout(params TableRow[] rows) => Rows.AddRange(rows);
        public Size Spacing { get; set; }
        public List<TableRow> Rows { get; } = new();
        public override IEnumerable<Control> Controls => Rows.SelectMany(r => r.Cells.Select(c => c.Control));
        public override SizeF GetPreferredSize()
        {
            var rows = Rows.Select(r => r.Cells.Select(c => c.Control.GetPreferredSize()).ToList()).ToList();
            return new SizeF(
                rows.Select(r => r.Sum(s => s.Width) + Spacing.Width * Math.Max(0, r.Count - 1)).DefaultIfEmpty().Max(),
                rows.Sum(r => r.Select(s => s.Height).DefaultIfEmpty().Max()) + Spacing.Height * Math.Max(0, rows.Count - 1));
        }
    }

    public class Window : Panel
    {
        public string Title { get; set; } = string.Empty;
        public Icon? Icon { get; set; }
        public bool Resizable { get; set; } = true;
        public bool AutoSize { get; set; }
        public Size ClientSize { get; set; }
        public event EventHandler<EventArgs>? Shown;
        protected void OnShown() => Shown?.Invoke(this, EventArgs.Empty);
        /// <summary>
        /// Does nothing here, whereas Eto closes the window; ShowModal below returns after one
        /// answer whether or not Close is called.
        /// </summary>
        public virtual void Close() { }
    }

    /// <summary>Modal dialog; the console is its screen.</summary>
    public class Dialog<T> : Window
    {
        public T Result { get; set; } = default!;
        public Button? DefaultButton { get; set; }
        public Button? AbortButton { get; set; }

        /// <summary>
        /// The owner is ignored here, whereas Eto shows the dialog over it.
        /// </summary>
        public T ShowModal(Control owner) => ShowModal();

        /// <summary>
        /// Writes the title and the texts of the labels and buttons, reads one line and clicks the
        /// button it names (an empty line clicks the default button). At the end of input the dialog
        /// is closed as by the user and <see cref="Result"/> is returned as it stands.
        /// </summary>
        public T ShowModal()
        {
            OnShown();
            var controls = Children.ToList();
            var buttons = controls.OfType<Button>().ToList();
            Console.WriteLine($"[{Title}]");
            foreach (var label in controls.OfType<Label>())
                Console.WriteLine(label.Text);
            Console.WriteLine(string.Join("  ", buttons.Select(b => b == DefaultButton ? $"<{b.Text}>" : $"[{b.Text}]")));
            string? line = Console.In.ReadLine();
            if (line is null)
                return Result;
            var clicked = line.Trim().Length == 0
                ? DefaultButton
                : buttons.FirstOrDefault(b => string.Equals(b.Text, line.Trim(), StringComparison.OrdinalIgnoreCase));
            clicked?.PerformClick();
            return Result;
        }
    }

    public abstract class MenuItem
    {
        public string Text { get; set; } = string.Empty;
        public bool Enabled { get; set; } = true;
        public event EventHandler<EventArgs>? Click;
        public void PerformClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    public class ButtonMenuItem : MenuItem { }

    public class SeparatorMenuItem : MenuItem { }

    public class MenuItemCollection : Collection<MenuItem>
    {
        public void AddSeparator() => Add(new SeparatorMenuItem());
    }

    /// <summary>Context menu; the console is its screen.</summary>
    public class ContextMenu
    {
        public MenuItemCollection Items { get; } = new();

        /// <summary>Writes the enabled items, reads one line and clicks the item it names.</summary>
        public void Show(Control relativeTo)
        {
            var items = Items.Where(i => i is not SeparatorMenuItem && i.Enabled).ToList();
            Console.WriteLine("Menu: " + string.Join(" | ", items.Select(i => i.Text)));
            string? line = Console.In.ReadLine()?.Trim();
            items.FirstOrDefault(i => string.Equals(i.Text, line, StringComparison.OrdinalIgnoreCase))?.PerformClick();
        }
    }

    public class FileFilter
    {
        public FileFilter(string name, params string[] extensions) { Name = name; Extensions = extensions; }
        public string Name { get; }
        public string[] Extensions { get; }
    }

    /// <summary>Open-file dialog; the console is its screen.</summary>
    public class OpenFileDialog
    {
        public List<FileFilter> Filters { get; } = new();
        public string FileName { get; set; } = string.Empty;

        /// <summary>Reads the path of the file to open; the end of input cancels.</summary>
        public DialogResult ShowDialog(Control parent)
        {
            Console.WriteLine("Open file (" + string.Join("; ", Filters.Select(f => $"{f.Name}: {string.Join(" ", f.Extensions)}")) + "):");
            string? line = Console.In.ReadLine();
            if (string.IsNullOrWhiteSpace(line))
                return DialogResult.Cancel;
            FileName = line.Trim();
            return DialogResult.Ok;
        }
    }
}
