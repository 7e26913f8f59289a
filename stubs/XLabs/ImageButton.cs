// Stand-in for XLabs.Forms.Controls.ImageButton (package not served): a button that shows an
// image of the requested size.
using Xamarin.Forms;

namespace XLabs.Forms.Controls
{
    public class ImageButton : Button
    {
        public ImageSource Source { get; set; }
        public int ImageWidthRequest { get; set; }
        public int ImageHeightRequest { get; set; }
    }
}
