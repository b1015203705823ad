using System.Threading.Tasks;
namespace SpindleSSMSAddInCore
{
    public class InfoShower
    {
        public void Show(System.Windows.Forms.Control parent,string text)
        {
            // Each call fades and removes its own box, also when it is shown again before an
            // earlier box has faded.
            HintBox ms = new HintBox(text);
            ms.BackColor = System.Drawing.Color.LightCoral;
            ms.Top = ms.Height;
            ms.Left = ms.Height;
            parent.Controls.Add(ms);
            ms.Location = parent.PointToClient(System.Windows.Forms.Cursor.Position);
            var c = ms.BackColor;
            var d = System.Drawing.Color.Black;
            // The handler reads the captured c and d, so each repaint applies the latest faded
            // colors to the box and its label.
            ms.Paint += (sender,e) =>
            {
                ms.BackColor = System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);
                ms.SetLabelColor(System.Drawing.Color.FromArgb(d.A, d.R, d.G, d.B));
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
                        // The box belongs to the UI thread, so it is removed there.
                        parent.BeginInvoke(new System.Action(() => parent.Controls.Remove(ms)));
                        return;
                    }
                    parent.BeginInvoke(new System.Action(ms.Invalidate));
                    System.Threading.Thread.Sleep(15);
                } while (true);
            });
        }
    }
}
