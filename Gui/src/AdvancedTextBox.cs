using System;
using System.Windows.Forms;
namespace Gui
{
    /// <summary>
    /// Rozšířená verzadat třídy {@link System.Windows.Forms.TextBox}
    /// </summary>
    public class AdvancedTextBox : TextBox
    {
        /// <summary>
        /// A public field, not an event, so outside code can overwrite or invoke it directly.
        /// </summary>
        public EventHandler<ClipboardEventArgs> Pasted;

        private const int WM_PASTE = 0x0302;

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_PASTE)
            {
                // Copied to a local so a handler removed on another thread between the check and
                // the call cannot cause a null call.
                EventHandler<ClipboardEventArgs> pasted = Pasted;
                if (pasted != null)
                {
                    String clipboardText = Clipboard.GetText();
                    pasted(this, new ClipboardEventArgs(clipboardText));
                }
            }
            // The handler runs before the paste is applied, so it sees the clipboard text but not
            // yet the new Text.
            base.WndProc(ref m);
        }
    }


    /// <summary>
    /// Argumenty pro událost vložení ze schránky
    /// Addtional params for the Paste event
    /// </summary>
    public class ClipboardEventArgs : EventArgs
    {
        /// <summary>
        /// Text vložený ze schránky
        /// </summary>
        public string ClipboardText{get; set;}

        public ClipboardEventArgs(string clipboardText)
        {
            ClipboardText = clipboardText;
        }
    }
}
