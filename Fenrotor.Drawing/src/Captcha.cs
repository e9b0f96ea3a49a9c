/*
 * Renders a string as a distorted bitmap. GenerateImage fills a diagonal hatch of the two given
 * colors, gives each character an equal-width column, and hands it to DrawCharacter. DrawCharacter
 * draws the character with a random font size, a random perspective warp and a random tilt.
 * GenerateImage then scatters small background-colored ellipses over the result. DrawCharacter
 * appends transforms to the shared Graphics and resets them before returning, so the calls cannot
 * overlap. The Random and previousAngle fields carry over between characters and between images
 * from one instance.
 */
#define TRACE

using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Linq;

namespace Fenrotor.Drawing
{
    public class Captcha
    {
        /// <summary>
        /// Created once per instance so that repeated characters and images draw from one sequence.
        /// </summary>
        private Random random = new Random();
        /// <summary>
        /// Tilt of the last drawn character, starting at 0; DrawCharacter reads it to force each
        /// new tilt at least 20 degrees away.
        /// </summary>
        private int previousAngle;

        public Bitmap GenerateImage(string text, int width, int height,
                                    Color foreColor, Color backColor)
        {
            // size of characters
            int characterMax = height + 15;
            // Font sizes fall in a band just above the image height; for height 50, characterMax
            // is 65 and characterMin is floor(65 / 1.3) = 50, so sizes run from 50 to 64.
            int characterMin = (int)Math.Floor((decimal)characterMax / 1.3M);

            // create a drawing area and fill it
            var result = new Bitmap(width, height);
            using (Graphics gr = Graphics.FromImage(result))
            {
                gr.SmoothingMode = SmoothingMode.HighQuality;
                gr.Clear(backColor);
                var hatchBrush = new HatchBrush(HatchStyle.BackwardDiagonal, foreColor, backColor);
                gr.FillRectangle(hatchBrush, 0, 0, width, height);

                // draw the characters
                int characterWidth = width / text.Length;
                // An empty text fails before this loop because characterWidth divides by
                // text.Length; any remainder of width / text.Length is left as an unused strip on
                // the right.
                for (int index = 0; index < text.Length; index++)
                {
                    float characterHeight = random.Next(characterMin, characterMax);
                    // Each character gets a fresh font of random size, disposed once its path has
                    // been added.
                    using (Font font = new Font("Times New Roman", characterHeight, FontStyle.Bold))
                    {
                        this.DrawCharacter(text.Substring(index, 1), gr, font,
                                           index * characterWidth, characterWidth, width, height);
                    }
                }

                // add some noise
                var dotBrush = new SolidBrush(backColor);
                int maxDotSize = Math.Max(width, height);
                // About one dot per 30 pixels, so 200 x 50 gives 333 dots; each side is 0 to
                // maxDotSize / 50 - 1 pixels (0 to 3 here), and every dot is 0 when both sides are
                // under 50.
                for (int n_i = 0; n_i < (int)(width * height / 30f); n_i++)
                {
                    int centreX = random.Next(width);
                    int centreY = random.Next(height);
                    int dotWidth = random.Next(maxDotSize / 50);
                    int dotHeight = random.Next(maxDotSize / 50);

                    gr.FillEllipse(dotBrush, centreX, centreY, dotWidth, dotHeight);
                }
            }

            return result;
        }

        private void DrawCharacter(string txt, Graphics gr, Font font, int x,
                                   int characterWidth, int width, int height)
        {
            // draw the character as a path
            using (StringFormat string_format = new StringFormat())
            {
                // Centering in both directions places the glyph in the middle of its column
                // rectangle before warping.
                string_format.Alignment = StringAlignment.Center;
                string_format.LineAlignment = StringAlignment.Center;

                RectangleF rect =
                    new RectangleF(x, 0, characterWidth, height);

                using (GraphicsPath path =
                    new GraphicsPath())
                {
                    path.AddString(txt,
                                   font.FontFamily, (int)font.Style,
                                   font.Size, rect, string_format);

                    // warp the path
                    var pa = new PointF(x + random.Next(characterWidth) / 4, random.Next(height) / 4);
                    // Each corner moves inward by up to a quarter of the column width and image
                    // height, using integer division; for a column 40 wide, x shifts by 0 to 9.
                    var pb = new PointF(x + characterWidth - random.Next(characterWidth) / 4, random.Next(height) / 4);
                    var pc = new PointF(x + random.Next(characterWidth) / 4, height - random.Next(height) / 4);
                    var pd = new PointF(x + characterWidth - random.Next(characterWidth) / 4, height - random.Next(height) / 4);
                    PointF[] points =
                    {
                        pa, pb, pc, pd
                    };

                    Matrix mat = new Matrix();
                    path.Warp(points, rect, mat, WarpMode.Perspective, 0);

                    // draw it
                    float cx = x + characterWidth / 2;
                    float cy = height / 2;

                    // Translate, rotate, translate back, all appended, turns the path about the
                    // column centre rather than the image origin.
                    gr.TranslateTransform(-cx, -cy,
                                          MatrixOrder.Append);

                    int angle = previousAngle;
                    // Random.Next(-30, 30) yields -30..29. Starting from 0, the first tilt is
                    // therefore -30..-20 or 20..29.
                    while (Math.Abs(angle - previousAngle) < 20)
                    {
                        angle = this.random.Next(-30, 30);
                    }
                    this.previousAngle = angle;

                    gr.RotateTransform(angle, MatrixOrder.Append);
                    gr.TranslateTransform(cx, cy,
                                          MatrixOrder.Append);
                    // Characters are always filled dark gray; foreColor only colors the hatch.
                    gr.FillPath(Brushes.DarkGray, path);

                    // reset the transform
                    gr.ResetTransform();
                }
            }
        }
    }
}
