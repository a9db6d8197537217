using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Dornelor
{
    public class ImageHelper
    {
        /// <summary>
        /// 按宽度等比生成缩略图，成功返回空串，失败返回原因
        /// </summary>
        public static string CreateThumbnailImage(string sourceFile, string thumbFile, int width)
        {
            try
            {
                using (Image source = Image.FromFile(sourceFile))
                {
                    // Keeps the aspect ratio using integer division: 1200×800 at width 300 gives
                    // 200. The result is never less than 1 pixel.
                    int height = Math.Max(1, source.Height * width / source.Width);
                    using (Bitmap thumb = new Bitmap(width, height))
                    using (Graphics g = Graphics.FromImage(thumb))
                    {
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.DrawImage(source, 0, 0, width, height);
                        // Saved in the source image's format, whatever thumbFile's extension says.
                        thumb.Save(thumbFile, source.RawFormat);
                    }
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                return "生成缩略图失败：" + ex.Message;
            }
        }
    }

    public class ImageExtent
    {
        /// <summary>
        /// EMU（English Metric Units）转像素，按96dpi计：1px = 9525 EMU
        /// </summary>
        public static double EMU_TO_PX(long emu)
        {
            // 914400 EMU (one inch) gives 96.0 px.
            return emu / 9525.0;
        }
    }
}
