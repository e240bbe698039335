// Stand-in for Eto's Mac platform (Eto.Mac.Platform in assembly Eto.Mac64): no Eto platform package
// is served and macOS is not here. This plain headless platform draws nothing; its handlers keep the
// state the program sets and reads back, raise the events Eto expects, and run a UI loop.
using System;
using System.Collections.Concurrent;
using System.Reflection;
using Eto.Drawing;
using Eto.Forms;

namespace Eto.Mac
{
    /// <summary>
    /// The headless platform that <c>Platforms.Mac64</c> names. It registers a handler for each widget
    /// the program reaches.
    /// </summary>
    public class Platform : Eto.Platform
    {
        #region Test hooks

        /// <summary>
        /// What the next dialogs answer, in order: a DialogResult for a MessageBox, a file name for an
        /// Open/Save file dialog, a Color for the ColorDialog. A dialog takes the first entry only if it
        /// fits; with none it answers as a user who cancels (a MessageBox with only OK gives Ok).
        /// </summary>
        public static readonly ConcurrentQueue<object> Answers = new ConcurrentQueue<object>();

        /// <summary>
        /// What the message boxes ("Caption: Text") and the about dialog ("About: description") showed.
        /// </summary>
        public static readonly ConcurrentQueue<string> Shown = new ConcurrentQueue<string>();

        /// <summary>
        /// Exceptions that reached the UI loop unhandled (they also go to Application.UnhandledException).
        /// </summary>
        public static readonly ConcurrentQueue<Exception> Errors = new ConcurrentQueue<Exception>();

        /// <summary>
        /// Types a key into a control as the keyboard would: KeyDown, then TextInput unless handled, then KeyUp.
        /// </summary>
        public static void TypeKey(Control control, Keys keyData, char keyChar = '\0')
        {
            KeyEventArgs _Down = new KeyEventArgs(keyData, KeyEventType.KeyDown, keyChar);
            BagHandler.Raise(control, "OnKeyDown", _Down);
            if (!_Down.Handled && keyChar != '\0')
            {
                BagHandler.Raise(control, "OnTextInput", new TextInputEventArgs(keyChar.ToString()));
            }
            BagHandler.Raise(control, "OnKeyUp", new KeyEventArgs(keyData, KeyEventType.KeyUp, keyChar));
        }

        #endregion

        public override string ID => "Mac64";
        public override bool IsMac => true;
        public override bool IsDesktop => true;

        public Platform()
        {
            // Application and windows
            Register<Application.IHandler, ApplicationHandler>();
            Register<Form.IHandler, WindowHandler>();
            Register<Dialog.IHandler, WindowHandler>();
            Register<UITimer.IHandler, TimerHandler>();

            // Controls and layouts
            Register<Panel.IHandler, BagHandler>();
            Register<TableLayout.IHandler, BagHandler>();
            Register<Label.IHandler, BagHandler>();
            Register<Button.IHandler, BagHandler>();
            Register<ImageView.IHandler, BagHandler>();
            Register<ProgressBar.IHandler, BagHandler>();
            Register<Calendar.IHandler, BagHandler>();
            Register<WebView.IHandler, BagHandler>();
            Register<CheckBox.IHandler, BagHandler>();
            Register<RadioButton.IHandler, RadioHandler>();
            Register<DropDown.IHandler, ListHandler>();
            Register<ComboBox.IHandler, ListHandler>();
            Register<TextArea.IHandler, TextHandler>();
            Register<TextBox.IHandler, TextHandler>();
            Register<PasswordBox.IHandler, TextHandler>();
            Register<FixedMaskedTextProvider.IHandler, MaskHandler>();

            // Menus and tool bar
            Register<MenuBar.IHandler, BagHandler>();
            Register<ContextMenu.IHandler, BagHandler>();
            Register<ButtonMenuItem.IHandler, BagHandler>();
            Register<SeparatorMenuItem.IHandler, BagHandler>();
            Register<ToolBar.IHandler, BagHandler>();
            Register<ButtonToolItem.IHandler, BagHandler>();
            Register<SeparatorToolItem.IHandler, BagHandler>();

            // Common dialogs, clipboard, screens, cursors
            Register<MessageBox.IHandler, DialogAnswerHandler>();
            Register<OpenFileDialog.IHandler, DialogAnswerHandler>();
            Register<SaveFileDialog.IHandler, DialogAnswerHandler>();
            Register<ColorDialog.IHandler, DialogAnswerHandler>();
            Register<AboutDialog.IHandler, DialogAnswerHandler>();
            Register<Clipboard.IHandler, ClipboardHandler>();
            Register<Screen.IScreensHandler, ScreenHandler>();
            Register<Screen.IHandler, ScreenHandler>();
            Register<Cursor.IHandler, BagHandler>();

            // Drawing
            Register<Bitmap.IHandler, ImageHandler>();
            Register<Icon.IHandler, ImageHandler>();
            Register<Font.IHandler, FontHandler>();
            Register<FontFamily.IHandler, FontHandler>();
            Register<Fonts.IHandler, FontHandler>();
            Register<Graphics.IHandler, FontHandler>();
            Register<SystemColors.IHandler, SystemColorsHandler>();
        }

        /// <summary>
        /// Registers a proxy of <typeparamref name="THandler"/> as the handler for interface <typeparamref name="TInterface"/>.
        /// </summary>
        private void Register<TInterface, THandler>() where TInterface : class where THandler : BagHandler
        {
            Add<TInterface>(() => DispatchProxy.Create<TInterface, THandler>());
        }
    }
}
