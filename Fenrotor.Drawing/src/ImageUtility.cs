/*
 * Provides static helpers that redraw an image at a target size and save images to a stream or
 * file path. ResizeImage stretches the source onto the target image passed in, using high-quality
 * settings. The SaveImage overloads use the JPEG encoder with a quality parameter when the format
 * is JPEG. For every other format they fall back to a plain save and ignore quality.
 */
using System;
using System.IO;
using System.Drawing;
using System.Linq;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace Fenrotor.Drawing
{
    public class ImageUtility
    {
        /// <summary>
        /// The caller supplies and owns newImg; if its size already matches img, nothing is drawn
        /// onto it.
        /// </summary>
        public static void ResizeImage(Image img, Image newImg)
        {
            // Resize si no es del mismo tamaño
            if (newImg.Width != img.Width || newImg.Height != img.Height)
            {
                using (Graphics g = Graphics.FromImage(newImg))
                {
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                    g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    // Stretches to exactly newImg's width and height, so aspect ratio is not
                    // preserved.
                    g.DrawImage(img, 0, 0, newImg.Width, newImg.Height);
                }
            }
        }

        public static void SaveImage(Image img, ImageFormat imgFormat, long quality, Stream stream)
        {
            // Para JPEG Encoder necesita específicar Codec y Parámetros como la Calidad
            if (imgFormat.Equals(ImageFormat.Jpeg))
            {
                // Finds the installed codec whose FormatID matches JPEG; the quality setting is
                // only passed through this encoder overload of Save.
                var jpgEncoder =
                    ImageCodecInfo.GetImageEncoders().Where(ici => ici.FormatID == ImageFormat.Jpeg.Guid).FirstOrDefault();
                var myEncoderParameters = new EncoderParameters(1);
                // For the GDI+ JPEG encoder, quality is a 0–100 value.
                var myEncoderParameter = new EncoderParameter(Encoder.Quality, quality);
                myEncoderParameters.Param[0] = myEncoderParameter;
                img.Save(stream, jpgEncoder, myEncoderParameters);
            }
            else
            {
                img.Save(stream, imgFormat);
            }
        }

        /// <summary>
        /// Repeats the stream overload's logic, but writes to filePath.
        /// </summary>
        public static void SaveImage(Image img, ImageFormat imgFormat, long quality, String filePath)
        {
            // Para JPEG Encoder necesita específicar Codec y Parámetros como la Calidad
            if (imgFormat.Equals(ImageFormat.Jpeg))
            {
                var jpgEncoder =
                    ImageCodecInfo.GetImageEncoders().Where(ici => ici.FormatID == ImageFormat.Jpeg.Guid).FirstOrDefault();
                var myEncoderParameters = new EncoderParameters(1);
                var myEncoderParameter = new EncoderParameter(Encoder.Quality, quality);
                myEncoderParameters.Param[0] = myEncoderParameter;
                img.Save(filePath, jpgEncoder, myEncoderParameters);
            }
            else
            {
                img.Save(filePath, imgFormat);
            }
        }
    }
}
