using System.Drawing;
using System.Windows.Forms;

namespace SpindleSSMSAddInCore
{
    /// <summary>
    /// The hint box of InfoShower: one label with the text, whose colour fades with the box.
    /// </summary>
    public class HintBox : UserControl
    {
        private readonly Label _label;

        public HintBox(string text)
        {
            _label = new Label { Text = text, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
            Controls.Add(_label);
            Size = new Size(TextRenderer.MeasureText(text, _label.Font).Width + 24, 32);
        }

        public void SetLabelColor(Color color)
        {
            _label.ForeColor = color;
        }
    }
}
