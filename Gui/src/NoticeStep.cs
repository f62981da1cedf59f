using System.Drawing;
using System.Windows.Forms;

namespace Gui
{
    /// <summary>
    /// Krok jen s oznámením (nutnost odinstalace, nepodporovaný downgrade), after which the
    /// wizard closes.
    /// </summary>
    public class NoticeStep : WizardStep
    {
        private Label _titleLabel;
        private Label _textLabel;

        public NoticeStep(string title, string text)
        {
            _titleLabel = new Label();
            _titleLabel.Text = title;
            _titleLabel.Font = new Font(Font, FontStyle.Bold);
            _titleLabel.SetBounds(0, 0, 520, 20);

            _textLabel = new Label();
            _textLabel.Text = text;
            _textLabel.SetBounds(0, 28, 520, 120);

            Controls.Add(_titleLabel);
            Controls.Add(_textLabel);
        }
    }
}
