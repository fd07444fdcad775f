using System;
using System.Text;

namespace WPFExplorer
{
    class ImageResizer
    {
        /// <summary>
        /// Saves a copy whose longer edge is at most 1024 pixels, keeping the aspect ratio, as a
        /// JPEG at quality 95. Smaller images keep their size but are re-encoded.
        /// </summary>
        public static void Resize(string filename, string saveTo)
        {
            //the forced max edge of the image
            int maxedge = 1024;
            System.Drawing.Imaging.ImageCodecInfo encoder = null;
            System.Drawing.Imaging.ImageCodecInfo[] info = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
            foreach (System.Drawing.Imaging.ImageCodecInfo ie in info)
            {
                //jpeg
                if (ie.FormatID == System.Drawing.Imaging.ImageFormat.Jpeg.Guid
                    && ((ie.Flags & System.Drawing.Imaging.ImageCodecFlags.Builtin) == System.Drawing.Imaging.ImageCodecFlags.Builtin))
                {
                    encoder = ie;
                    break;
                }
            }

            System.Drawing.Bitmap image = (System.Drawing.Bitmap)System.Drawing.Bitmap.FromFile(filename);
            //calc new size
            int newwidth = -1;
            int newheight = -1;
            if (image.Width > image.Height)
            {
                newwidth = image.Width > maxedge ? maxedge : image.Width;
                // The shorter edge is truncated, but kept at least 1 pixel, which Bitmap needs. For
                // example, 4000x3000 gives 1024x768, and 3000x1 gives 1024x1.
                newheight = Math.Max(1, (int)((double)image.Height / image.Width * newwidth));
            }
            else
            {
                newheight = image.Height > maxedge ? maxedge : image.Height;
                newwidth = Math.Max(1, (int)((double)image.Width / image.Height * newheight));
            }

            //crazy stuff http://stackoverflow.com/questions/87753/resizing-an-image-without-losing-any-quality
            System.Drawing.Bitmap newImage = null;
            try
            {
                newImage = new System.Drawing.Bitmap(newwidth, newheight);
                using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(newImage))
                {
                    graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    graphics.DrawImage(image, 0, 0, newwidth, newheight);
                }
            }
            finally
            {
                // The source is disposed once drawn, or when drawing fails, which releases the lock
                // FromFile holds on the file, so saveTo may equal filename.
                image.Dispose();
            }

            System.Drawing.Imaging.EncoderParameters myEncoderParameters = new System.Drawing.Imaging.EncoderParameters();
            myEncoderParameters.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 95L);

            //save properly
            newImage.Save(saveTo, encoder, myEncoderParameters);
            newImage.Dispose();
            //save Jpeg high quality!
        }
    }
}
