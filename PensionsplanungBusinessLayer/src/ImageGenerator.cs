/*
 * Draws a 200×50 score bar column by column. The bar is a red–green gradient with blue marker
 * lines at both ends and at the middle, plus a black line at the score position.
 */
using System;
using System.Drawing;

namespace Pensionsplanung.BusinessLayer
{
    public class ImageGenerator
    {
        

        public static Bitmap GetScoreImage(double scoreValue)
        {
            Bitmap RetVal = new Bitmap(200, 50);
            // The score is a fraction of the width, so 0.5 gives column 100. Columns 99 to 101
            // turn black, which covers the blue middle line.
            int Score = (int)(RetVal.Width * scoreValue);
            for (int x = 0; x < RetVal.Width; x++)
            {
                // Calculate Color of gradient at pixel
                int PixelColorGradient = (int)((double)x / RetVal.Width * 255d);
                //scoreValue representation
                if (Math.Abs(x - Score) <= 1)
                {
                    //Scoreline
                    for (int y = 0; y < RetVal.Height; y++)
                    {
                        //Make Scorline Black
                        RetVal.SetPixel(x, y, Color.Black);
                    }
                }
                else if (x == 0 || x == RetVal.Width - 1 || x == RetVal.Width / 2)
                {
                    //Grad start, stop and middle
                    for (int y = 0; y < RetVal.Height; y++)
                    {
                        //Make line Blue
                        RetVal.SetPixel(x, y, Color.Blue);
                    }
                }
                else
                {
                    //Gradient
                    for (int y = RetVal.Height / 2; y < RetVal.Height; y++)
                    {
                        //Change only the lower half of the image
                        RetVal.SetPixel(x, y, Color.FromArgb(PixelColorGradient, 255 - PixelColorGradient, 0));
                    }
                }

            }
            // The caller gets a new Bitmap, which is IDisposable, and should dispose it.
            return RetVal;
        }
    }
}
