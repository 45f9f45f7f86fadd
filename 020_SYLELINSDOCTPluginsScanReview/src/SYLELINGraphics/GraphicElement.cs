using System.Drawing;
using System.Windows.Forms;

namespace SYLELIN.SYLELINGraphics.GraphicsLib
{
    /// <summary>Something drawn over a control; the control's painting calls Draw.</summary>
    public class GraphicElement
    {
        public GraphicElement(Control parent)
        {
            Parent = parent;
        }

        public Control Parent { get; private set; }

        public virtual void Draw(Graphics g)
        {
        }
    }
}
