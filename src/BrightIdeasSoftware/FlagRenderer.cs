#region Using directives

using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Collections.Generic;

#endregion

namespace BrightIdeasSoftware
{
    /// <summary>
    /// Renders an Object as a series of images that will be displayed horizontally.
    /// </summary>
    public class ImagesRenderer : BaseRenderer
    {
    	public int Spacing = 1;
    	
        /// <summary>
        /// Draw the images of the aspect side by side
        /// </summary>
        /// <param name="g"></param>
        /// <param name="r"></param>
        public override void Render(Graphics g, Rectangle r) {
            this.DrawBackground(g, r);
            
            ICollection c = this.Aspect as ICollection;
            if (c == null)
                return;
            Point pt = r.Location;
		        // A missing image is skipped without advancing the position. An aspect that is not
		        // a collection leaves only the background.
		        foreach (object x in c) {
		        	Image img = this.GetImage(x);
			        if (img != null) {
			            g.DrawImage(img, pt);
			            // Each image starts Spacing pixels after the previous one's width. With
			            // 16-pixel images and Spacing 1, the second image sits at X+17. Nothing
			            // stops drawing past the right edge of r.
			            pt.X += (img.Width + this.Spacing);
			        }
		        }
        }
    }
    
    /// <summary>
    /// Renders the flags set in the aspect as a series of images.
    /// </summary>
    public class FlagRenderer<T> : BaseRenderer where T : IConvertible
    {
    	public int Spacing = 1;
    	
    	private Dictionary<uint, Object> imageMap = new Dictionary<uint, Object>();
    	private List<uint> keysInOrder = new List<uint>();
        	
        public void Add(T key, Object imageSelector) {
        	// Keys are stored as uint so that any enum type can share one map. Adding a key again
        	// replaces its image and moves it to the end of the drawing order.
        	uint uintKey = key.ToUInt32(System.Globalization.NumberFormatInfo.InvariantInfo);
        	this.imageMap[uintKey] = imageSelector;
        	
        	// Keep track of what order the flags were registered,
        	// so that we always draw them in the same order
        	this.keysInOrder.Remove(uintKey);
        	this.keysInOrder.Add(uintKey);
        }

        /// <summary>
        /// Draw the images of the flags that are set
        /// </summary>
        /// <param name="g"></param>
        /// <param name="r"></param>
        public override void Render(Graphics g, Rectangle r) {
            this.DrawBackground(g, r);
            
            // The aspect must implement IConvertible and fit in a uint, or this line throws.
            uint value = ((IConvertible)this.Aspect).ToUInt32(System.Globalization.NumberFormatInfo.InvariantInfo);
            Point pt = r.Location;
	        foreach (uint key in this.keysInOrder) {
	            // A flag is drawn only when all of its bits are set in the value, so a key of 0
	            // always matches. For example, value 0b0110 draws keys 0b0010 and 0b0110 but not
	            // 0b1000.
	            if ((value & key) == key) {
		        	Image img = this.GetImage(this.imageMap[key]);
			        if (img != null) {
			            g.DrawImage(img, pt);
			            pt.X += (img.Width + this.Spacing);
			        }
		        }
	        }
        }
    }
}
