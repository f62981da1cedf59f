using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Gui
{
    /// <summary>
    /// Malé okno s průběhem, zobrazené při inicializaci instalátoru. It runs its own modal loop
    /// on another thread, so the wizard closes it through CloseProgress.
    /// </summary>
    public class MiniProgress : Form
    {
        private Label _textLabel;
        private ProgressBar _progressBar;
        private volatile bool _closeRequested;
        private readonly ManualResetEvent _disposedEvent = new ManualResetEvent(false);

        public MiniProgress(string text)
        {
            FormBorderStyle = FormBorderStyle.FixedSingle;
            ControlBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(320, 70);

            _textLabel = new Label();
            _textLabel.Text = text;
            _textLabel.SetBounds(12, 10, 296, 20);

            _progressBar = new ProgressBar();
            _progressBar.Style = ProgressBarStyle.Marquee;
            _progressBar.SetBounds(12, 36, 296, 20);

            Controls.Add(_textLabel);
            Controls.Add(_progressBar);
        }

        /// <summary>
        /// Closes the dialog from another thread, also when it is not shown yet, and waits until
        /// it is gone: GDI+ drawing from two threads at once is not safe (under Mono it crashes).
        /// </summary>
        public void CloseProgress()
        {
            _closeRequested = true;
            if (IsHandleCreated && !IsDisposed)
            {
                BeginInvoke(new MethodInvoker(Close));
            }
            _disposedEvent.WaitOne(5000);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (_closeRequested)
            {
                Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _disposedEvent.Set();
        }
    }
}
