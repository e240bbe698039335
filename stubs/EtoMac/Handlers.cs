// Stand-in for Eto's Mac platform (see Platform.cs): the handlers of controls, dialogs, clipboard,
// screens and drawing objects. They draw nothing; they keep what the program sets and read it back.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using Eto.Drawing;
using Eto.Forms;

namespace Eto.Mac
{
    /// <summary>
    /// The shared base of every handler: a proxy for any Eto handler interface whose properties live
    /// in a bag. Setting a property to a new value raises the widget's On{Property}Changed callback
    /// (TextChanged, CheckedChanged, SelectedIndexChanged, …) when the widget has one. Methods that a
    /// handler does not take up do nothing and return an empty value.
    /// </summary>
    public class BagHandler : DispatchProxy
    {
        #region Defaults

        private static readonly Dictionary<string, object> _Defaults = new Dictionary<string, object>
        {
            { "Enabled", true }, { "Visible", true }, { "RecurseToChildren", true }, { "ShowInTaskbar", true },
            { "Resizable", true }, { "Maximizable", true }, { "Minimizable", true }, { "Closeable", true },
            { "ShowBorder", true }, { "ShowActivated", true }, { "CanFocus", true }, { "TabStop", true },
            { "AcceptsReturn", true }, { "AcceptsTab", true }, { "Wrap", true }, { "QuitIsSupported", true },
            { "IsActive", true }, { "Checked", false }, { "Text", string.Empty }, { "SelectedIndex", -1 },
            { "MaxValue", 100 }, { "Interval", 1.0 }, { "Opacity", 1.0 }, { "LogicalPixelSize", 1f },
            { "Size", new Size(-1, -1) }, { "Selection", new Range<int>(0, -1) }
        };

        private static readonly ConcurrentDictionary<(Type, string), MethodInfo> _Callbacks = new ConcurrentDictionary<(Type, string), MethodInfo>();

        #endregion

        private readonly Dictionary<string, object> _Bag = new Dictionary<string, object>();

        /// <summary>The widget this handler belongs to (Eto sets it first).</summary>
        protected Widget Widget => Get("Widget", typeof(Widget)) as Widget;

        /// <summary>Whether this proxy implements the handler interface <typeparamref name="T"/>.</summary>
        protected bool Is<T>()
        {
            return this is T;
        }

        #region Proxy

        /// <summary>
        /// Any handler method without an override here does nothing and returns an empty or default
        /// value, and properties are only stored in a bag. Eto's Mac handlers instead act on native
        /// Cocoa views, so calls such as Focus, Invalidate or Show change nothing on screen in this
        /// stub.
        /// </summary>
        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            if (targetMethod.IsSpecialName && targetMethod.Name.StartsWith("get_"))
            {
                return Get(targetMethod.Name.Substring(4), targetMethod.ReturnType);
            }
            if (targetMethod.IsSpecialName && targetMethod.Name.StartsWith("set_"))
            {
                Set(targetMethod.Name.Substring(4), args[0], targetMethod.GetParameters()[0].ParameterType);
                return null;
            }
            return Call(targetMethod.Name, args, targetMethod.ReturnType);
        }

        /// <summary>Reads a property: the value set last, else the platform's default.</summary>
        protected virtual object Get(string name, Type type)
        {
            if (name == "Width" || name == "Height")
            {
                Size _Size = (Size)Get("Size", typeof(Size));
                return name == "Width" ? _Size.Width : _Size.Height;
            }
            if (name == "VisualControls" && Widget is Container _Container)
            {
                // Containers hand Load and the other lifecycle events on to their controls.
                return _Container.Controls;
            }
            lock (_Bag)
            {
                if (_Bag.TryGetValue(name, out object _Value))
                {
                    return _Value;
                }
            }
            object _Default = Default(name, type);
            if (_Default != null && !type.IsValueType)
            {
                lock (_Bag) { _Bag[name] = _Default; }
            }
            return _Default;
        }

        /// <summary>Keeps a property and raises its change callback when the value differs.</summary>
        protected virtual void Set(string name, object value, Type type)
        {
            if (name == "Width" || name == "Height")
            {
                Size _Size = (Size)Get("Size", typeof(Size));
                Set("Size", name == "Width" ? new Size((int)value, _Size.Height) : new Size(_Size.Width, (int)value), typeof(Size));
                return;
            }
            object _Old = Get(name, type);
            lock (_Bag) { _Bag[name] = value; }
            if (!Equals(_Old, value))
            {
                OnChanged(name, _Old, value);
            }
        }

        protected virtual void OnChanged(string name, object oldValue, object newValue)
        {
            Raise(Widget, "On" + name + "Changed", EventArgs.Empty);
        }

        /// <summary>Runs a handler method; the base ones need no work.</summary>
        protected virtual object Call(string name, object[] args, Type returnType)
        {
            return Default(name, returnType);
        }

        protected virtual object Default(string name, Type type)
        {
            if (_Defaults.TryGetValue(name, out object _Value) && type.IsInstanceOfType(_Value))
            {
                return _Value;
            }
            if (type == typeof(void))
            {
                return null;
            }
            if (name == "TextColor")
            {
                return SystemColors.ControlText;
            }
            if (name == "BackgroundColor")
            {
                return this is TextHandler ? SystemColors.ControlBackground : Colors.Transparent;
            }
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            if (type == typeof(Font))
            {
                return SystemFonts.Default();
            }
            if (type == typeof(ButtonMenuItem))
            {
                return new ButtonMenuItem();
            }
            if (type == typeof(Eto.Forms.Screen))
            {
                return Eto.Forms.Screen.PrimaryScreen;
            }
            if (type == typeof(System.Threading.Tasks.Task))
            {
                return System.Threading.Tasks.Task.CompletedTask;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
            {
                return Array.CreateInstance(type.GetGenericArguments()[0], 0);
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Calls the widget's callback method <paramref name="name"/> (e.g. OnTextChanged) if its
        /// callback interface has one, as a native control does when its state changes.
        /// </summary>
        internal static void Raise(Widget widget, string name, EventArgs e)
        {
            object _Callback = (widget as ICallbackSource)?.Callback;
            if (_Callback == null)
            {
                return;
            }
            MethodInfo _Method = _Callbacks.GetOrAdd((_Callback.GetType(), name), _Key => _Key.Item1.GetInterfaces()
                .SelectMany(_I => _I.GetMethods())
                .FirstOrDefault(_M => _M.Name == _Key.Item2 && _M.GetParameters().Length == 2 && _M.GetParameters()[1].ParameterType.IsInstanceOfType(e)));
            _Method?.Invoke(_Callback, BindingFlags.DoNotWrapExceptions, null, new object[] { widget, e }, null);
        }
    }

    /// <summary>
    /// TextArea, TextBox and PasswordBox: text with a selection; Append, SelectAll and SelectedText
    /// edit the text and raise TextChanged.
    /// </summary>
    public class TextHandler : BagHandler
    {
        private string Text => (string)Get("Text", typeof(string));

        /// <summary>The selection as start and end (exclusive), kept within the text.</summary>
        private (int Start, int End) Span()
        {
            Range<int> _Range = (Range<int>)Get("Selection", typeof(Range<int>));
            int _Start = Math.Clamp(_Range.Start, 0, Text.Length);
            return (_Start, Math.Clamp(_Range.End + 1, _Start, Text.Length));
        }

        protected override object Default(string name, Type type)
        {
            // A text view's own default font on the Mac is Helvetica 12.
            return name == "Font" && Is<TextArea.IHandler>() ? new Font("Helvetica", 12) : base.Default(name, type);
        }

        protected override object Get(string name, Type type)
        {
            switch (name)
            {
                case "TextLength":
                    return Text.Length;
                case "CaretIndex":
                    return Span().End;
                case "SelectedText":
                    (int _Start, int _End) = Span();
                    return Text.Substring(_Start, _End - _Start);
                default:
                    return base.Get(name, type);
            }
        }

        protected override void Set(string name, object value, Type type)
        {
            if (name == "SelectedText")
            {
                (int _Start, int _End) = Span();
                string _Inserted = (string)value ?? string.Empty;
                base.Set("Text", Text.Substring(0, _Start) + _Inserted + Text.Substring(_End), typeof(string));
                base.Set("Selection", new Range<int>(_Start + _Inserted.Length, _Start + _Inserted.Length - 1), typeof(Range<int>));
            }
            else if (name == "CaretIndex")
            {
                base.Set("Selection", new Range<int>((int)value, (int)value - 1), typeof(Range<int>));
            }
            else
            {
                base.Set(name, value, type);
            }
        }

        protected override object Call(string name, object[] args, Type returnType)
        {
            if (name == "Append")
            {
                Set("Text", Text + (string)args[0], typeof(string));
            }
            else if (name == "SelectAll")
            {
                Set("Selection", new Range<int>(0, Text.Length - 1), typeof(Range<int>));
            }
            return base.Call(name, args, returnType);
        }
    }

    /// <summary>
    /// DropDown and ComboBox: the item list is Eto's own collection; the handler keeps the selected
    /// index and drops it when the list no longer holds it.
    /// </summary>
    public class ListHandler : BagHandler
    {
        protected override void OnChanged(string name, object oldValue, object newValue)
        {
            if (name == "DataStore" && newValue is INotifyCollectionChanged _Items)
            {
                _Items.CollectionChanged += delegate (object _s, NotifyCollectionChangedEventArgs _e)
                {
                    if ((int)Get("SelectedIndex", typeof(int)) >= ((IEnumerable)_s).Cast<object>().Count())
                    {
                        Set("SelectedIndex", -1, typeof(int));
                    }
                };
            }
            base.OnChanged(name, oldValue, newValue);
        }
    }

    /// <summary>
    /// RadioButton: buttons made with the same controller form a group; checking one unchecks the others.
    /// </summary>
    public class RadioHandler : BagHandler
    {
        private List<RadioHandler> _Group;

        protected override object Call(string name, object[] args, Type returnType)
        {
            if (name == "Create")
            {
                _Group = (args[0] as RadioButton)?.Handler is RadioHandler _Controller ? _Controller._Group : new List<RadioHandler>();
                _Group.Add(this);
            }
            return base.Call(name, args, returnType);
        }

        protected override void OnChanged(string name, object oldValue, object newValue)
        {
            base.OnChanged(name, oldValue, newValue);
            if (name == "Checked" && (bool)newValue && _Group != null)
            {
                foreach (RadioHandler _Other in _Group.Where(_R => _R != this))
                {
                    _Other.Set("Checked", false, typeof(bool));
                }
            }
        }
    }

    /// <summary>
    /// MessageBox, Open/Save file dialogs, ColorDialog and AboutDialog: nothing is shown; each answers
    /// from <see cref="Platform.Answers"/>, else as a user who cancels.
    /// </summary>
    public class DialogAnswerHandler : BagHandler
    {
        protected override object Call(string name, object[] args, Type returnType)
        {
            if (name != "ShowDialog")
            {
                return base.Call(name, args, returnType);
            }
            // Eto's Mac platform shows a modal dialog and waits for the user. This stub shows
            // nothing and takes its answer from the front of Platform.Answers. Without a matching
            // answer, a message box gives Ok for OK buttons, No for Yes/No and Cancel otherwise,
            // and other dialogs give Cancel.
            DialogResult _Given = Answer();
            Console.Error.WriteLine("[Eto.Mac stand-in] {0} answered {1}", Widget?.GetType().Name ?? "MessageBox", _Given);
            return _Given;
        }

        private DialogResult Answer()
        {
            Platform.Answers.TryPeek(out object _Answer);
            if (Is<MessageBox.IHandler>())
            {
                string _Message = string.Format("{0}: {1}", Get("Caption", typeof(string)), Get("Text", typeof(string)));
                Platform.Shown.Enqueue(_Message);
                Console.Error.WriteLine("[Eto.Mac stand-in] message box: " + _Message.Replace('\n', ' '));
                if (_Answer is DialogResult _Result && Platform.Answers.TryDequeue(out _))
                {
                    return _Result;
                }
                MessageBoxButtons _Buttons = (MessageBoxButtons)Get("Buttons", typeof(MessageBoxButtons));
                return _Buttons == MessageBoxButtons.OK ? DialogResult.Ok : _Buttons == MessageBoxButtons.YesNo ? DialogResult.No : DialogResult.Cancel;
            }
            if (Is<FileDialog.IHandler>() && _Answer is string _FileName && Platform.Answers.TryDequeue(out _))
            {
                Set("FileName", _FileName, typeof(string));
                return DialogResult.Ok;
            }
            if (Is<ColorDialog.IHandler>() && _Answer is Color _Color && Platform.Answers.TryDequeue(out _))
            {
                Set("Color", _Color, typeof(Color));
                return DialogResult.Ok;
            }
            if (Is<AboutDialog.IHandler>())
            {
                Platform.Shown.Enqueue("About: " + Get("ProgramDescription", typeof(string)));
                return DialogResult.Ok;
            }
            return DialogResult.Cancel;
        }
    }

    /// <summary>
    /// FixedMaskedTextProvider (MaskedTextBox): the mask work is .NET's own MaskedTextProvider.
    /// </summary>
    public class MaskHandler : BagHandler
    {
        private System.ComponentModel.MaskedTextProvider _Provider;

        protected override object Default(string name, Type type)
        {
            return name == "IncludeLiterals" ? true : base.Default(name, type);
        }

        protected override object Get(string name, Type type)
        {
            switch (name)
            {
                case "Text":
                    return _Provider.ToString((bool)Get("IncludePrompt", typeof(bool)), (bool)Get("IncludeLiterals", typeof(bool)));
                case "DisplayText":
                    return _Provider.ToDisplayString();
                case "MaskCompleted":
                    return _Provider.MaskCompleted;
                case "MaskFull":
                    return _Provider.MaskFull;
                case "IsEmpty":
                    return _Provider.AssignedEditPositionCount == 0;
                case "EditPositions":
                    return Enumerable.Range(0, _Provider.Length).Where(_Provider.IsEditPosition).ToArray();
                case "Mask":
                    return _Provider.Mask;
                case "Culture":
                    return _Provider.Culture;
                default:
                    return base.Get(name, type);
            }
        }

        protected override void Set(string name, object value, Type type)
        {
            if (name == "Text")
            {
                _Provider.Set((string)value ?? string.Empty);
            }
            else
            {
                base.Set(name, value, type);
            }
        }

        protected override object Call(string name, object[] args, Type returnType)
        {
            switch (name)
            {
                case "Create":
                    _Provider = new System.ComponentModel.MaskedTextProvider((string)args[0], (System.Globalization.CultureInfo)args[1], (bool)args[2], '_', '\0', (bool)args[3]);
                    break;
                case "Insert":
                case "Replace":
                    int _Position = (int)args[1];
                    bool _Done = name == "Insert" ? _Provider.InsertAt((char)args[0], _Position, out int _At, out _) : _Provider.Replace((char)args[0], _Position, out _At, out _);
                    if (_Done)
                    {
                        int _Next = _Provider.FindEditPositionFrom(_At + 1, true);
                        args[1] = _Next < 0 ? _Provider.Length : _Next;
                    }
                    return _Done;
                case "Delete":
                case "Clear":
                    int _Start = (int)args[0];
                    int _Length = Math.Max(1, (int)args[1]);
                    int _From = (bool)args[2] ? _Start : _Start - _Length;
                    if (_From < 0 || _From >= _Provider.Length)
                    {
                        return false;
                    }
                    args[0] = _From;
                    return _Provider.RemoveAt(_From, _From + _Length - 1);
            }
            return base.Call(name, args, returnType);
        }
    }

    /// <summary>Clipboard: keeps its text.</summary>
    public class ClipboardHandler : BagHandler
    {
        /// <summary>
        /// Each handler keeps its own text in its bag, and ContainsText is true only while that
        /// text is not null. Eto's Mac clipboard instead uses the system pasteboard, which every
        /// Clipboard object and other applications share.
        /// </summary>
        protected override object Default(string name, Type type)
        {
            return name == "Text" ? null : base.Default(name, type);
        }

        protected override object Get(string name, Type type)
        {
            return name == "ContainsText" ? Get("Text", typeof(string)) != null : base.Get(name, type);
        }

        protected override object Call(string name, object[] args, Type returnType)
        {
            if (name == "Clear")
            {
                Set("Text", null, typeof(string));
            }
            return base.Call(name, args, returnType);
        }
    }

    /// <summary>Screens: one primary screen of 1920 by 1080.</summary>
    public class ScreenHandler : BagHandler
    {
        private static Eto.Forms.Screen _Primary;

        /// <summary>
        /// Eto's Mac platform reports the displays actually attached, with their real bounds and
        /// scale. This stub always gives one primary screen with 1920 by 1080 bounds and working
        /// area, a scale of 1 and 24 bits per pixel.
        /// </summary>
        protected override object Default(string name, Type type)
        {
            switch (name)
            {
                case "Screens":
                    return new[] { (Eto.Forms.Screen)Default("PrimaryScreen", type) };
                case "PrimaryScreen":
                    return _Primary ??= new Eto.Forms.Screen(DispatchProxy.Create<Eto.Forms.Screen.IHandler, ScreenHandler>());
                case "Bounds":
                case "WorkingArea":
                    return new RectangleF(0, 0, 1920, 1080);
                case "Scale":
                case "RealScale":
                    return 1f;
                case "IsPrimary":
                    return true;
                case "BitsPerPixel":
                    return 24;
                default:
                    return base.Default(name, type);
            }
        }
    }

    /// <summary>System colours of a light Mac theme.</summary>
    public class SystemColorsHandler : BagHandler
    {
        /// <summary>
        /// These colours are fixed whatever the system appearance is, so they stay the same in dark
        /// mode. Eto's Mac platform takes its system colours from the system instead. Any name not
        /// listed gives black.
        /// </summary>
        protected override object Default(string name, Type type)
        {
            switch (name)
            {
                case "Control":
                case "WindowBackground":
                    return Color.FromRgb(0xECECEC);
                case "ControlBackground":
                case "HighlightText":
                case "SelectionText":
                    return Colors.White;
                case "Highlight":
                case "Selection":
                case "LinkText":
                    return Color.FromRgb(0x0063E1);
                case "DisabledText":
                    return Colors.Gray;
                default:
                    return Colors.Black;
            }
        }
    }

    /// <summary>
    /// Bitmap and Icon: they keep the size read from the PNG or ICO header, or the size given.
    /// </summary>
    public class ImageHandler : BagHandler
    {
        protected override object Call(string name, object[] args, Type returnType)
        {
            if (name == "Create")
            {
                // Only a size is kept and no pixels are decoded, unlike Eto's Mac bitmaps and
                // icons, which load the image. A file or stream whose header is neither PNG nor
                // ICO gets an empty size here instead of being read by format.
                if (args[0] is string _Path)
                {
                    using (FileStream _Stream = File.OpenRead(_Path))
                    {
                        Set("Size", ReadSize(_Stream), typeof(Size));
                    }
                }
                else if (args[0] is Stream _Stream)
                {
                    Set("Size", ReadSize(_Stream), typeof(Size));
                }
                else if (args[0] is int _Width)
                {
                    Set("Size", new Size(_Width, (int)args[1]), typeof(Size));
                }
                else if (args[0] is Image)
                {
                    Set("Size", new Size((int)args[1], (int)args[2]), typeof(Size));
                }
            }
            return base.Call(name, args, returnType);
        }

        /// <summary>Width and height from a PNG (IHDR) or ICO (first entry) header.</summary>
        private static Size ReadSize(Stream stream)
        {
            byte[] _Header = new byte[24];
            int _Read = stream.Read(_Header, 0, _Header.Length);
            if (_Read >= 24 && _Header[1] == 'P' && _Header[2] == 'N' && _Header[3] == 'G')
            {
                return new Size((_Header[16] << 24) | (_Header[17] << 16) | (_Header[18] << 8) | _Header[19],
                                (_Header[20] << 24) | (_Header[21] << 16) | (_Header[22] << 8) | _Header[23]);
            }
            if (_Read >= 8 && _Header[0] == 0 && _Header[2] == 1)
            {
                return new Size(_Header[6] == 0 ? 256 : _Header[6], _Header[7] == 0 ? 256 : _Header[7]);
            }
            return Size.Empty;
        }
    }

    /// <summary>
    /// Font, FontFamily, Fonts and Graphics: three families (Helvetica, Menlo, Times); fonts keep
    /// family, size and style; MeasureString approximates widths from the font size.
    /// </summary>
    public class FontHandler : BagHandler
    {
        private static readonly string[] _Families = { "Helvetica", "Menlo", "Times" };

        protected override object Call(string name, object[] args, Type returnType)
        {
            switch (name)
            {
                case "Create" when Is<FontFamily.IHandler>():
                    string _Name = (string)args[0];
                    _Name = _Name == FontFamilies.MonospaceFamilyName ? "Menlo" : _Name == FontFamilies.SerifFamilyName ? "Times" : _Name == FontFamilies.SansFamilyName ? "Helvetica" : _Name;
                    Set("Name", _Name, typeof(string));
                    Set("LocalizedName", _Name, typeof(string));
                    break;
                case "Create" when args[0] is FontFamily _Family:
                    Set("Family", _Family, typeof(FontFamily));
                    Set("FamilyName", _Family.Name, typeof(string));
                    Set("Size", (float)args[1], typeof(float));
                    Set("FontStyle", args[2], typeof(FontStyle));
                    break;
                case "Create" when args[0] is SystemFont _SystemFont:
                    Set("Family", new FontFamily("Helvetica"), typeof(FontFamily));
                    Set("FamilyName", "Helvetica", typeof(string));
                    Set("Size", (float?)args[1] ?? 13f, typeof(float));
                    Set("FontStyle", _SystemFont == SystemFont.Bold ? FontStyle.Bold : FontStyle.None, typeof(FontStyle));
                    break;
                case "FontFamilyAvailable":
                    // Only the three fixed families count as available. Eto's Mac platform instead
                    // checks the fonts installed on the system.
                    return _Families.Contains((string)args[0]);
                case "MeasureString" when args.Length == 2:
                    return Measure((Font)args[0], (string)args[1]);
                case "MeasureString":
                    return Measure((Font)Widget, (string)args[0]);
            }
            return base.Call(name, args, returnType);
        }

        protected override object Default(string name, Type type)
        {
            if (name == "AvailableFontFamilies")
            {
                return _Families.Select(_F => new FontFamily(_F)).ToArray();
            }
            if (name == "LineHeight")
            {
                return (float)Get("Size", typeof(float)) * 1.2f;
            }
            return base.Default(name, type);
        }

        /// <summary>Monospaced families give every character 0.6 em; others narrow and wide letters.</summary>
        private static SizeF Measure(Font font, string text)
        {
            // Widths are estimated per character instead of being measured from glyphs as Eto's
            // Mac platform does. For example, "Hi" in Helvetica 10 gives 0.55 plus 0.3, which is
            // 0.85 em, so the result is 8.5 wide by 12 high.
            bool _Mono = font.FamilyName == "Menlo" || font.FamilyName.IndexOf("mono", StringComparison.OrdinalIgnoreCase) >= 0 || font.FamilyName.StartsWith("Courier");
            float _Em = text.Sum(_C => _Mono ? 0.6f : "il.,;:'|! ".IndexOf(_C) >= 0 ? 0.3f : "MWOQmw".IndexOf(_C) >= 0 ? 0.85f : 0.55f);
            return new SizeF(_Em * font.Size, font.Size * 1.2f);
        }
    }
}
