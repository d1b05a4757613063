/*
 * Image helpers built on System.Drawing. They draw small verification-code bitmaps and resize
 * images to a percentage or to fixed pixel sizes, saving the result as JPEG. They also stamp
 * watermark text, make aspect-preserving thumbnails that fit a 140x100 box, and re-encode images
 * with a quality setting. The extension checks (IsImage, isImg, getImgType) decide which files the
 * thumbnail path accepts and which format it saves in. Every method is static, and the only shared
 * fields are read-only lookup tables.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace Allevik.FrameWorkCore.FileEx
{
    public class OperImage
    {
        #region 常量

        /// <summary>
        /// Fallback captcha size, used when a caller passes zero or a negative width or height.
        /// </summary>
        private const int DefaultWidth = 52;
        private const int DefaultHeight = 21;

        #endregion

        #region 字段

        private static readonly string[] FontNameItems = { "Arial", "Helvetica", "Geneva", "sans-serif", "Verdana" };

        private static readonly Brush[] BrushItems = { Brushes.OliveDrab, Brushes.ForestGreen, Brushes.DarkCyan, Brushes.LightSlateGray,
                                                     Brushes.RoyalBlue, Brushes.SlateBlue, Brushes.DarkViolet, Brushes.MediumVioletRed,
                                                     Brushes.IndianRed, Brushes.Firebrick, Brushes.Chocolate, Brushes.Peru, Brushes.Goldenrod };

        /// <summary>
        /// Color names in the same order as BrushItems; the noise loop turns them back into colors
        /// with Color.FromName.
        /// </summary>
        private static readonly string[] BrushName = { "OliveDrab", "ForestGreen", "DarkCyan", "LightSlateGray", "RoyalBlue", "SlateBlue", "DarkViolet",
                                                     "MediumVioletRed", "IndianRed", "Firebrick", "Chocolate", "Peru", "Goldenrod" };

        private static readonly FontStyle[] FontStyleItems = { FontStyle.Bold, FontStyle.Italic, FontStyle.Regular };

        private static readonly Color BackColor = Color.White;

        private static readonly Pen BorderColor = Pens.DarkGray;

        #endregion

        #region 生成验证码

        /// <summary>
        ///  生成验证码
        /// </summary>
        /// <returns></returns>
        /// 
        public static Bitmap GenVerifyCodeImage(string verifyCode, int width, int height)
        {
            // Width and height fall back separately, so (0, 40) gives a 52x40 bitmap. The returned
            // bitmap belongs to the caller, who must dispose it; only the Graphics is disposed
            // here.
            Bitmap image = new Bitmap(width <= 0 ? DefaultWidth : width, height <= 0 ? DefaultHeight : height);
            Graphics graphics = Graphics.FromImage(image);
            // The font, style, text brush and noise positions all come from this one generator, so
            // the look varies between calls.
            Random random = new Random();
            try
            {
                graphics.Clear(BackColor);
                // The text is drawn at offset (3,1) in 12-point type with no size fitting, so a
                // code wider than the bitmap is cut off at its edge.
                graphics.DrawString(verifyCode,
                                  new Font(FontNameItems[random.Next(0, FontNameItems.Length)], 12,
                                           FontStyleItems[random.Next(0, FontStyleItems.Length)]),
                                  BrushItems[random.Next(0, BrushItems.Length)], 3, 1);
                // 噪声点
                const int maxNoisePoint = 30;
                // Places 30 single noise pixels at random positions, repeats allowed, inside the
                // same fallback-adjusted bounds as the bitmap.
                for (int i = 0; i < maxNoisePoint; i++)
                {
                    int x = random.Next(width <= 0 ? DefaultWidth : width);
                    int y = random.Next(height <= 0 ? DefaultHeight : height);
                    image.SetPixel(x, y, Color.FromName(BrushName[random.Next(0, BrushName.Length)]));
                }
                // 边框
                graphics.DrawRectangle(BorderColor, 0, 0, (width <= 0 ? DefaultWidth : width) - 1, (height <= 0 ? DefaultHeight : height) - 1);
                // The border above is drawn at size minus one so its right and bottom lines land
                // on the last pixel column and row instead of outside the bitmap.
                return image;
            }
            finally
            {
                graphics.Dispose();
            }
        }

        #endregion

        #region 生成缩略图



        /// <summary>
        ///  生成缩略图
        /// </summary>
        /// <param name="fromPath"></param>
        /// <param name="toPath"></param>
        /// <param name="widthRate"></param>
        /// <param name="heightRate"></param>
        public static void CompressByRate(string fromPath, string toPath, int widthRate, int heightRate)
        {
            // Image.FromFile keeps the source file open until originalImg is disposed in the
            // finally block.
            Image originalImg = Image.FromFile(fromPath);
            // Rates are percentages of the source size: 1000x800 with (50, 25) gives 500x200.
            // Convert.ToInt32 rounds halves to even, so a 333-pixel width at 50% is 166.5 and
            // becomes 166. A rate of zero or below, or a result that rounds to 0, keeps the source
            // size on that axis.
            var targetWidth = Convert.ToInt32(originalImg.Width * widthRate / 100.0);
            var targetHeight = Convert.ToInt32(originalImg.Height * heightRate / 100.0);
            Bitmap image =
                new Bitmap(targetWidth <= 0 ? originalImg.Width : targetWidth,
                           targetHeight <= 0 ? originalImg.Height : targetHeight);
            Graphics g = Graphics.FromImage(image);
            try
            {
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(originalImg,
                            new Rectangle(0, 0, targetWidth <= 0 ? originalImg.Width : targetWidth,
                                          targetHeight <= 0 ? originalImg.Height : targetHeight));
                // 保存图片文件
                image.Save(toPath, ImageFormat.Jpeg);
            }
            finally
            {
                // All three GDI+ objects are disposed whether drawing or saving succeeded or
                // failed. The output is JPEG whatever the source format was.
                image.Dispose();
                originalImg.Dispose();
                g.Dispose();
            }
        }

        public static MemoryStream CompressByRate(System.IO.FileStream fileStream, int widthRate, int heightRate)
        {
            // Decodes from the stream's current position; the FileStream is not closed here and
            // stays the caller's.
            Image originalImg = Image.FromStream(fileStream);
            var targetWidth = Convert.ToInt32(originalImg.Width * widthRate / 100.0);
            var targetHeight = Convert.ToInt32(originalImg.Height * heightRate / 100.0);
            Bitmap image =
                new Bitmap(targetWidth <= 0 ? originalImg.Width : targetWidth,
                           targetHeight <= 0 ? originalImg.Height : targetHeight);
            Graphics g = Graphics.FromImage(image);
            // The returned stream is left positioned at the end of the JPEG data, so a caller must
            // set Position to 0 before reading it.
            var stream = new MemoryStream();
            try
            {
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(originalImg,
                            new Rectangle(0, 0, targetWidth <= 0 ? originalImg.Width : targetWidth,
                                          targetHeight <= 0 ? originalImg.Height : targetHeight));
                // 保存图片文件
                image.Save(stream, ImageFormat.Jpeg);
                // The finally block still runs after this return; it disposes the images and
                // Graphics but not the stream, which passes to the caller.
                return stream;
            }
            finally
            {
                image.Dispose();
                originalImg.Dispose();
                g.Dispose();
            }
        }
        public static void CompressToSpecifySize(string fromPath, string toPath, int widthPixs, int heightPixs)
        {
            Image originalImg = Image.FromFile(fromPath);
            // Sizes are absolute pixels and the aspect ratio is not kept. 800x600 with (200, 0)
            // gives 200x600, because a non-positive value keeps that axis at its source size.
            var targetWidth = widthPixs <= 0 ? originalImg.Width : widthPixs;
            var targetHeight = heightPixs <= 0 ? originalImg.Height : heightPixs;
            Bitmap image = new Bitmap(targetWidth, targetHeight);
            Graphics g = Graphics.FromImage(image);
            try
            {
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(originalImg, new Rectangle(0, 0, targetWidth, targetHeight));
                // 保存图片文件
                image.Save(toPath, ImageFormat.Jpeg);
            }
            finally
            {
                image.Dispose();
                originalImg.Dispose();
                g.Dispose();
            }
        }
        public static MemoryStream CompressToSpecifySize(System.IO.FileStream fileStream, int widthPixs, int heightPixs)
        {
            Image originalImg = Image.FromStream(fileStream);
            var targetWidth = widthPixs <= 0 ? originalImg.Width : widthPixs;
            var targetHeight = heightPixs <= 0 ? originalImg.Height : heightPixs;
            Bitmap image = new Bitmap(targetWidth, targetHeight);
            Graphics g = Graphics.FromImage(image);
            // Same sizing as the file version; the result is JPEG and is returned positioned at
            // its end, not rewound.
            var stream = new MemoryStream();
            try
            {
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(originalImg, new Rectangle(0, 0, targetWidth, targetHeight));
                // 保存图片文件
                image.Save(stream, ImageFormat.Jpeg);
                return stream;
            }
            finally
            {
                image.Dispose();
                originalImg.Dispose();
                g.Dispose();
            }
        }

        #endregion

        public static string GetFileExt(string fileName)
        {
            string fileExt = "";
            // The extension runs from the last dot and keeps both the dot and its case: "a.b.JPG"
            // gives ".JPG". A name with no dot gives an empty string, and a null name throws.
            if (fileName.IndexOf('.') > -1)
            {
                fileExt = fileName.Substring(fileName.LastIndexOf('.'));
            }
            return fileExt;
        }

        /// <summary>
        /// Same test as the three-argument overload, with the extension and base name thrown away.
        /// </summary>
        public static bool IsImage(string fileName)
        {
            var partName = "";
            var fileExt = "";
            return IsImage(fileName, out fileExt, out partName);
        }
        public static bool IsImage(string fileName, out string fileExt, out string partName)
        {
            fileExt = "";
            partName = "";
            // A name without a dot is never an image and leaves both outputs empty.
            if (fileName.IndexOf('.') == -1)
                return false;
            // The extension is lowercased before matching, while partName keeps everything before
            // the last dot. "photo.v2.JPEG" gives ".jpeg" and "photo.v2" and returns true.
            fileExt = fileName.Substring(fileName.LastIndexOf('.')).ToLower();
            partName = fileName.Substring(0, fileName.LastIndexOf('.'));
            ImageFormat imgType = null;
            return isImg(fileExt, out imgType);
        }

        /// <summary>
        /// Only .gif, .jpg, .jpeg and .png count, by exact match, so callers must pass a lowercased
        /// extension that includes its dot. Any other value gives false and a null format.
        /// </summary>
        private static bool isImg(string fileExt, out ImageFormat imgType)
        {
            switch (fileExt)
            {
                case ".gif":
                    imgType = ImageFormat.Gif;
                    return true;
                case ".jpg":
                case ".jpeg":
                    imgType = ImageFormat.Jpeg;
                    return true;
                case ".png":
                    imgType = ImageFormat.Png;
                    return true;
                default:
                    imgType = null;
                    return false;
            }
        }

        /// <summary>
        /// Returns null for any extension isImg rejects.
        /// </summary>
        private static ImageFormat getImgType(string fileExt)
        {
            ImageFormat imgType = null;
            isImg(fileExt, out imgType);
            return imgType;
        }
        /// <summary>
        /// Copies from the stream's current position to its end, so bytes before that position are
        /// left out; the source stream is not closed.
        /// </summary>
        public static byte[] GetFileAllBytes(System.IO.Stream stream)
        {
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }
        /// <summary>  
        /// 添加水印文字  
        /// </summary>  
        /// <param name="image">要添加水印的图片</param>  
        /// <param name="_watermarkText">水印文字</param>  
        /// <param name="_watermarkPosition">水印位置</param>  
        public static void AddWatermarkText(Image image, string _watermarkText, WatermarkPosition _watermarkPosition)
        {
            // Draws straight onto the given image, so it must be a writable bitmap.
            // Graphics.FromImage throws for images with an indexed pixel format.
            int iWidth = image.Width;
            int iHeight = image.Height;
            using (Graphics g = Graphics.FromImage(image))
            {
                // Tries bold Arial at 12, 10, 8, 6 and 4 points and stops at the first size whose
                // measured width is below the image width. If none fits, the 4-point font is kept
                // anyway. Both widths are truncated to ushort before the comparison.
                int[] sizes = new int[] { 12, 10, 8, 6, 4 };
                Font crFont = null;
                SizeF crSize = new SizeF();
                // 求出大小。
                for (int i = 0; i < sizes.Length; i++)
                {
                    crFont = new Font("arial", sizes[i], FontStyle.Bold);
                    crSize = g.MeasureString(_watermarkText, crFont);
                    if ((ushort)crSize.Width < (ushort)iWidth)
                    {
                        break;
                    }
                }


                // 计算出第一个字符的坐标位置
                float xpos = 0;
                float ypos = 0;
                // Alignment is set to Center below, so xpos marks the middle of the text, not its
                // left edge. For a 400-pixel-wide image and 100-pixel-wide text, TOP_LEFT gives 4
                // + 50 = 54, so the text spans 4 to 104; TOP_RIGHT gives 396 - 50 = 346, spanning
                // 296 to 396. The bottom positions start the text one text height above 99% of the
                // image height.
                switch (_watermarkPosition)
                {
                    case WatermarkPosition.TOP_LEFT:
                        xpos = (float)iWidth * (float).01 + crSize.Width / (float)2;
                        ypos = (float)iHeight * (float).01;
                        break;
                    case WatermarkPosition.TOP_RIGHT:
                        xpos = (float)iWidth * (float).99 - crSize.Width / (float)2;
                        ypos = (float)iHeight * (float).01;
                        break;
                    case WatermarkPosition.BOTTOM_RIGHT:
                        xpos = (float)iWidth * (float).99 - crSize.Width / (float)2;
                        ypos = (float)iHeight * (float).99 - crSize.Height;
                        break;
                    case WatermarkPosition.BOTTOM_LEFT:
                        xpos = (float)iWidth * (float).01 + crSize.Width / (float)2;
                        ypos = (float)iHeight * (float).99 - crSize.Height;
                        break;
                    default:
                        // Any value outside the four named positions, such as a cast integer, ends
                        // here before anything is drawn.
                        throw new ArgumentOutOfRangeException("_watermarkPosition");
                }


                System.Drawing.StringFormat StrFormat = new System.Drawing.StringFormat();
                StrFormat.Alignment = System.Drawing.StringAlignment.Center;

                System.Drawing.SolidBrush semiTransBrush2 = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(153, 255, 255, 255));

                // Paints a thick black band across the full image width behind the text, stroked
                // with a pen as wide as the font height around a rectangle of that height starting
                // at ypos.
                g.DrawRectangle(new System.Drawing.Pen(new SolidBrush(System.Drawing.Color.Black), crFont.Height),
                     0,
                     ypos,
                    (float)iWidth,
                    (float)crFont.Height);

                System.Drawing.SolidBrush semiTransBrush3 = new System.Drawing.SolidBrush(System.Drawing.Color.Yellow);

                // Yellow text goes over the black band. The brushes are disposed right after, and
                // the Graphics is released by the using block.
                g.DrawString(_watermarkText,
                               crFont,
                               semiTransBrush3,
                               xpos,
                               ypos,
                               StrFormat);
                semiTransBrush3.Dispose();
                semiTransBrush2.Dispose();
            }
        }
        public static System.IO.MemoryStream CreateThumbnail(string fileExt, System.IO.Stream file)
        {
            var partName = "";
            // fileExt is passed where IsImage expects a file name, so it must contain a dot:
            // ".png" or "x.PNG" pass, while "png" gives null. The out argument replaces fileExt
            // with the lowercased extension.
            if (IsImage(fileExt, out fileExt, out partName))    //现已判断图片,如已判断显示空或者别的;
            {
                var imgExt = getImgType(fileExt);
                // Fits the image into a 140x100 box in its own format. The stream is rewound just
                // below so callers can read it straight away.
                var result = ZoomAuto(file, 140, 100, imgExt);
                if (result != null)
                    result.Position = 0;
                return result;
            }
            return null;
        }

        ///<summary>
        ///Zoom均匀缩小(不会出现变形)
        ///</summary>
        ///<param name="fromFile">来源图片流</param>
        ///<param name="targetWidth">影像縮圖的寬度</param>
        ///<param name="targetHeight">影像縮圖的高度</param>
        private static System.IO.MemoryStream ZoomAuto(System.IO.Stream fromFile, double targetWidth, double targetHeight, ImageFormat imgExt)
        {
            // Decodes from the stream's current position with embedded color management on; the
            // source stream is not closed.
            Image fromImage = Image.FromStream(fromFile, true);
            // An image already inside the box is re-encoded in the requested format at its own
            // size, never enlarged, so 120x80 stays 120x80.
            if (fromImage.Width <= targetWidth && fromImage.Height <= targetHeight)
            {
                try
                {
                    var ms = new System.IO.MemoryStream();
                    fromImage.Save(ms, imgExt);
                    return ms;
                }
                catch (Exception e)
                {
                    throw e;
                }
                finally
                {
                    fromImage.Dispose();
                }
            }
            Double newWidth = fromImage.Width, newHeight = fromImage.Height;

            // The side that overflows the box the most sets the scale: 700x350 gives
            // 140x70, 300x600 gives 50x100.
            if (fromImage.Width / targetWidth >= fromImage.Height / targetHeight)
            {

                if (fromImage.Width > targetWidth)
                {
                    newWidth = targetWidth;
                    newHeight = fromImage.Height * (targetWidth / fromImage.Width);
                }
            }
            else
            {
                if (fromImage.Height > targetHeight)
                {
                    newHeight = targetHeight;
                    newWidth = fromImage.Width * (targetHeight / fromImage.Height);
                }
            }

            // Sizes are truncated, not rounded. For 333x100, the width ratio of about 2.38 beats
            // the height ratio of 1, so the width becomes 140 and the height 100 * 140 / 333 =
            // 42.04, stored as 42.
            Image aimImage = new Bitmap((int)newWidth, (int)newHeight);
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(aimImage);

            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;//设置高质量,低速度呈现平滑程度
            // Because the canvas is filled with white first, transparent areas of PNG or GIF
            // sources come out white in the thumbnail.
            g.Clear(Color.White);
            g.DrawImage(fromImage, new Rectangle(0, 0, aimImage.Width, aimImage.Height),
                new Rectangle(0, 0, fromImage.Width, fromImage.Height), GraphicsUnit.Pixel);
            //保存图片
            try
            {
                var ms = new System.IO.MemoryStream();
                aimImage.Save(ms, imgExt);
                // The stream is left at its end, and CreateThumbnail rewinds it. The finally block
                // disposes the Graphics and both images after this return.
                return ms;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                g.Dispose();
                aimImage.Dispose();
                fromImage.Dispose();
            }
        }

        /// <summary>
        /// 按质量压缩图片
        /// </summary>
        /// <param name="fileStream"></param>
        /// <param name="quality"></param>
        /// <returns></returns>
        public static byte[] CompressionImageByQuality(System.IO.Stream fileStream, long quality)
        {
            // Decodes from the stream's current position and re-encodes with the codec that
            // matches the source's own format, so a PNG stays PNG and a JPEG stays JPEG.
            using (Image image = Image.FromStream(fileStream))//实例化一个Sytem.Drawing.Image类
            {
                using (Bitmap btp = new Bitmap(image))//实例化Btimap类
                {
                    var imageCodecInfo = GetEncoder(image.RawFormat);    //图片的编码方式         
                    System.Drawing.Imaging.Encoder encoder = System.Drawing.Imaging.Encoder.Quality;       //质量参数         
                    EncoderParameters parameters = new EncoderParameters(1);
                    // Quality is passed as a long for the Encoder.Quality parameter; for JPEG it
                    // runs from 0 to 100, and lower values give smaller, lossier output.
                    EncoderParameter parameter = new EncoderParameter(encoder, quality);
                    parameters.Param[0] = parameter;
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                    {
                        btp.Save(ms, imageCodecInfo, parameters);   //将压缩后的图片保存到指定流
                        parameters.Dispose();
                        parameter.Dispose();
                        // The bytes are copied out into an array, which lets the MemoryStream be
                        // disposed on the way out.
                        return ms.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// 根据图片获取图片的编码格式
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        private static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            // Returns the first entry in the installed decoder list whose FormatID equals the
            // format's Guid, or null when none matches. The result is handed to Bitmap.Save as the
            // codec.
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();//获取到所有的图像编码、解码方式
            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }

        #region 枚举定义



        /// <summary>  
        /// 图片水印位置  
        /// </summary>  
        public enum WatermarkPosition
        {
            /// <summary>  
            /// 顶部左  
            /// </summary>  
            TOP_LEFT,
            /// <summary>  
            /// 顶部右  
            /// </summary>  
            TOP_RIGHT,
            /// <summary>  
            /// 底部右  
            /// </summary>  
            BOTTOM_RIGHT,
            /// <summary>  
            /// 底部左  
            /// </summary>  
            BOTTOM_LEFT
        }
        #endregion  



    }
}
