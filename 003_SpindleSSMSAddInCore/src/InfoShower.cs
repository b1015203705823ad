using System.Threading.Tasks;
namespace SpindleSSMSAddInCore
{
    public class InfoShower
    {
        private UserControl1 _ms;
        public void Show(System.Windows.Forms.Control parent,string text)
        {
            _ms = new UserControl1(text);
            _ms.BackColor = System.Drawing.Color.LightCoral;
            _ms.Top = _ms.Height;
            _ms.Left = _ms.Height;
            parent.Controls.Add(_ms);
            _ms.Location = _ms.PointToClient(System.Windows.Forms.Cursor.Position);
            var c = _ms.BackColor;
            var d = System.Drawing.Color.Black;
            // The handler reads the captured c and d, so each repaint applies the latest faded
            // colors to the box and its label.
            _ms.Paint += (sender,e) =>
            {
                _ms.BackColor = System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);
                _ms.SetLabelColor(System.Drawing.Color.FromArgb(d.A, d.R, d.G, d.B));
            };
            Task.Factory.StartNew(()=>
            {
                do
                {
                    // Both colors start at alpha 255, a multiple of 5, so after 51 steps alpha
                    // reaches exactly 0, about 51 × 15 ms of fading.
                    c = System.Drawing.Color.FromArgb(c.A-5,c.R,c.G,c.B);
                    d = System.Drawing.Color.FromArgb(d.A - 5, d.R, d.G, d.B);
                    if (c.A == 0)
                    {
                        parent.Controls.Remove(_ms);
                        _ms = null;
                        return;
                    }
                    System.Threading.Thread.Sleep(15);
                } while (true);
            });
        }
    }
}
