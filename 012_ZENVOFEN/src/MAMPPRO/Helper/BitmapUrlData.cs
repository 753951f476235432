/*
 * Pairs a Bitmap image with a url string.
 */
using System.Drawing;

namespace MAMPPRO.Helper
{
    public class BitmapUrlData
    {
        public Bitmap bitmap { get; set; }
        public string url { get; set; }
    }
}
