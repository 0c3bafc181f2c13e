// Stand-in for the ObjectListView library's BaseRenderer, which no package registry here serves:
// only what ImagesRenderer and FlagRenderer<T> call. The owner sets Aspect and calls Render.
using System;
using System.Drawing;

namespace BrightIdeasSoftware
{
    public class BaseRenderer
    {
        /// <summary>
        /// The value of the cell being drawn.
        /// </summary>
        public Object Aspect;

        public virtual void Render(Graphics g, Rectangle r)
        {
            DrawBackground(g, r);
        }

        public void DrawBackground(Graphics g, Rectangle r)
        {
            g.FillRectangle(SystemBrushes.Window, r);
        }

        /// <summary>
        /// An Image selector gives that image; any other gives none.
        /// </summary>
        public Image GetImage(Object imageSelector)
        {
            return imageSelector as Image;
        }
    }
}
