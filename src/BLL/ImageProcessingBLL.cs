using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.IO;
using CYRINO.CORE.DAL;

namespace CYRINO.CORE.BLL
{
    /// <summary>
    /// Converts between base64 or byte-array images and JPEG-style byte output using
    /// System.Drawing.
    /// </summary>
    public class ImageProcessingBLL
    {
        /// <summary>
        /// Returns null for data that is not a readable image instead of throwing.
        /// </summary>
        public static Image byteArrayToImage(byte[] bytesArr)
        {
            try
            {
                // GDI+ can need the source stream for the image's lifetime, so the stream is left
                // open; it holds only the bytes and goes with the image.
                return Image.FromStream(new MemoryStream(bytesArr));
            }
            catch (Exception )
            {
                return null;
            }
        }


        /// <summary>
        /// The imageFormat argument is not used; output is always saved as JPEG.
        /// </summary>
        public static byte[] ConvertBase64StringToByte(string base64String, ImageFormat imageFormat)
        {
            try
            {
                byte[] bytes;
                using (var stream = new MemoryStream(Convert.FromBase64String(base64String)))
                {
                    using (Image returnImage = (Image.FromStream(stream)))
                    using (var output = new MemoryStream())
                    {
                        returnImage.Save(output, System.Drawing.Imaging.ImageFormat.Jpeg);
                        bytes = output.ToArray();
                    }
                }
                return bytes;
            }
            catch (Exception ex)
            {
                BaseDAL.LogMessage(ex);
                throw ex;
            }
        }

        /// <summary>
        /// create high quality sample image
        /// </summary>
        /// <param name="base64String"></param>
        /// <returns>
        /// return as byte[]
        /// </returns>
        public static byte[] ConvertBase64StringJPEG(string base64String)
        {
            try
            {
                // The stream is left open, as GDI+ can read it again while drawing the image.
                Image image = System.Drawing.Image.FromStream(new MemoryStream(Convert.FromBase64String(base64String)));
                var width = image.Width;
                var height = image.Height;
                var positionX = 0;
                var positionY = 0;

                Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);

                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    graphics.DrawImage(image, positionX, positionY, width,height); //draw this image
                }
                image.Dispose();

                // Get an ImageCodecInfo object that represents the JPEG codec.
                ImageCodecInfo imageCodecInfo = GetEncoderInfo(ImageFormat.Jpeg);

                // Create an Encoder object for the Quality parameter.
                Encoder encoder = Encoder.Quality;

                // Create an EncoderParameters object. 
                // An EncoderParameters object has an array of EncoderParameter objects. 
                // In this case, there is only one EncoderParameter object in the array.
                EncoderParameters encoderParameters = new EncoderParameters(1);

                // The Quality parameter passed to Save below is a Byte value of 1.
                EncoderParameter encoderParameter = new EncoderParameter(encoder, (byte)1);
                encoderParameters.Param[0] = encoderParameter;

                using (bitmap)
                using (MemoryStream output = new MemoryStream())
                {
                    bitmap.Save(output, imageCodecInfo, encoderParameters);
                    return output.ToArray();
                }
            }
            catch (Exception ex)
            {
                BaseDAL.LogMessage(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Scales the image to fit inside maxWidth by maxHeight while keeping its aspect ratio. A
        /// 2000x1000 image with limits 800x800 gives ratio 0.4 and a size of 800x400.
        /// </summary>
        public static byte[] ConvertBase64StringJPEG(string base64String, int maxWidth, int maxHeight, int quality)
        {
            try
            {
                Image image = System.Drawing.Image.FromStream(new MemoryStream(Convert.FromBase64String(base64String)));

                var originalWidth = image.Width;
                var originalHeight = image.Height;

                float ratioX = (float)maxWidth / (float)originalWidth;
                float ratioY = (float)maxHeight / (float)originalHeight;
                // Using the smaller ratio keeps both sides within the limits. Smaller images are
                // enlarged too, because the ratio can exceed 1.
                float ratio = Math.Min(ratioX, ratioY);

                // Truncation can give 0 for a very thin image, and a zero-size Bitmap throws, so
                // each side keeps at least one pixel.
                var width = Math.Max(1, (int)(originalWidth * ratio));
                var height = Math.Max(1, (int)(originalHeight * ratio));

                Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);

                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    graphics.DrawImage(image, 0, 0, width, height); //draw this image
                }
                image.Dispose();

                ImageCodecInfo imageCodecInfo = GetEncoderInfo(ImageFormat.Jpeg);
                Encoder encoder = Encoder.Quality;
                EncoderParameters encoderParameters = new EncoderParameters(1);
                EncoderParameter encoderParameter = new EncoderParameter(encoder, quality);
                encoderParameters.Param[0] = encoderParameter;

                using (bitmap)
                using (MemoryStream output = new MemoryStream())
                {
                    bitmap.Save(output, imageCodecInfo, encoderParameters);
                    return output.ToArray();
                }
            }
            catch (Exception ex)
            {
                BaseDAL.LogMessage(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the codec whose FormatID matches the format, or null when none matches.
        /// </summary>
        private static ImageCodecInfo GetEncoderInfo(ImageFormat format)
        {
            return ImageCodecInfo.GetImageDecoders().SingleOrDefault(c => c.FormatID == format.Guid);
        }
    }
}
