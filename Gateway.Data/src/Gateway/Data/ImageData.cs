/*
 * Holds one raw image (buffer, size and WPF pixel format) and offers static helpers for
 * pixel-format mapping, thumbnail loading and 8-bit grayscale bitmaps. The IMVS_PIX_* codes pack
 * three fields into a uint: a color class in the top byte, the bits per pixel in bits 16–23 and an
 * ID in the low 16 bits. The static constructor builds a shared 256-entry gray palette.
 * GetGrayBitmapFromGrayData uses that palette, and SaveGrayImage depends on
 * GetGrayBitmapFromGrayData. The thumbnail methods read the whole file into memory first and
 * return null on any failure.
 */
using GateWay.Base.Xml;
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;

namespace GateWay.Data
{
    public class ImageData : BaseNode
    {
        /// <summary>
        /// Filled once by the static constructor. Entry i is the color (i, i, i), so an 8-bit index
        /// shows as gray level i.
        /// </summary>
        public static ColorPalette grayPalette;

        /// <summary>
        /// IMVS_PIX_RGB and IMVS_PIX_COLOR share the same value, so a code cannot be told apart by
        /// which of the two built it.
        /// </summary>
        public const uint IMVS_PIX_MONO = 0x01000000;
        public const uint IMVS_PIX_RGB = 0x02000000;
        public const uint IMVS_PIX_COLOR = 0x02000000;
        public const uint IMVS_PIX_CUSTOM = 0x80000000;
        public const uint IMVS_PIX_COLOR_MASK = 0xFF000000;

        public const uint IMVS_PIX_OCCUPY1BIT = 0x00010000;
        public const uint IMVS_PIX_OCCUPY2BIT = 0x00020000;
        public const uint IMVS_PIX_OCCUPY4BIT = 0x00040000;
        public const uint IMVS_PIX_OCCUPY8BIT = 0x00080000;
        public const uint IMVS_PIX_OCCUPY12BIT = 0x000C0000;
        public const uint IMVS_PIX_OCCUPY16BIT = 0x00100000;
        public const uint IMVS_PIX_OCCUPY24BIT = 0x00180000;
        public const uint IMVS_PIX_OCCUPY32BIT = 0x00200000;
        public const uint IMVS_PIX_OCCUPY36BIT = 0x00240000;
        public const uint IMVS_PIX_OCCUPY48BIT = 0x00300000;

        /// <summary>
        /// (code &amp; IMVS_PIX_EFFECTIVE_PIXEL_SIZE_MASK) &gt;&gt;
        /// IMVS_PIX_EFFECTIVE_PIXEL_SIZE_SHIFT gives the bit count. For IMVS_PIX_MONO8 =
        /// 0x01080001, that is 0x00080000 &gt;&gt; 16 = 8.
        /// </summary>
        public const uint IMVS_PIX_EFFECTIVE_PIXEL_SIZE_MASK = 0x00FF0000;
        public const uint IMVS_PIX_EFFECTIVE_PIXEL_SIZE_SHIFT = 0x00000010;
        public const uint IMVS_PIX_ID_MASK = 0x0000FFFF;
        public const uint IMVS_PIX_COUNT = 0x00000046;

        // Mono buffer format defines
        public const uint IMVS_PIX_MONO1P = (IMVS_PIX_MONO | IMVS_PIX_OCCUPY1BIT | 0x0037);
        public const uint IMVS_PIX_MONO2P = (IMVS_PIX_MONO | IMVS_PIX_OCCUPY2BIT | 0x0038);
        public const uint IMVS_PIX_MONO4P = (IMVS_PIX_MONO | IMVS_PIX_OCCUPY4BIT | 0x0039);
        /// <summary>
        /// 0x01000000 | 0x00080000 | 0x0001 = 0x01080001. This is one of only two codes that
        /// GetPixelFormatByProtocol maps explicitly.
        /// </summary>
        public const uint IMVS_PIX_MONO8 = (IMVS_PIX_MONO | IMVS_PIX_OCCUPY8BIT | 0x0001);
        public const uint IMVS_PIX_MONO8_SIGNED = (IMVS_PIX_MONO | IMVS_PIX_OCCUPY8BIT | 0x0002);
        public const uint IMVS_PIX_MONO10 = (IMVS_PIX_MONO | IMVS_PIX_OCCUPY16BIT | 0x0003);
        public const uint IMVS_PIX_MONO10_PACKED = (IMVS_PIX_MONO | IMVS_PIX_OCCUPY12BIT | 0x0004);
        public const uint IMVS_PIX_MONO12 = (IMVS_PIX_MONO | IMVS_PIX_OCCUPY16BIT | 0x0005);
        public const uint IMVS_PIX_MONO12_PACKED = (IMVS_PIX_MONO | IMVS_PIX_OCCUPY12BIT | 0x0006);
        public const uint IMVS_PIX_MONO14 = (IMVS_PIX_MONO | IMVS_PIX_OCCUPY16BIT | 0x0025);
        public const uint IMVS_PIX_MONO16 = (IMVS_PIX_MONO | IMVS_PIX_OCCUPY16BIT | 0x0007);

        // Bayer buffer format defines
        public const uint IMVS_PIX_BAYGR8 = (IMVS_PIX_MONO | IMVS_PIX_OCCUPY8BIT | 0x0008);
        public const uint IMVS_PIX_BAYRG8 = (IMVS_PIX_MONO | IMVS_PIX_OCCUPY8BIT | 0x0009);
        public const uint IMVS_PIX_BAYGB8 = (IMVS_PIX_MONO | IMVS_PIX_OCCUPY8BIT | 0x000A);
        public const uint IMVS_PIX_BAYBG8 = (IMVS_PIX_MONO | IMVS_PIX_OCCUPY8BIT | 0x000B);
        public const uint IMVS_PIX_BAYGR10 = (IMVS_PIX_MONO | IMVS_PIX_OCCUPY16BIT | 0x000C);
        public const uint IMVS_PIX_BAYRG10 = (IMVS_PIX_MONO | IMVS_PIX_OCCUPY16BIT | 0x000D);
        public const uint IMVS_PIX_BAYGB10 = (IMVS_PIX_MONO | IMVS_PIX_OCCUPY16BIT | 0x000E);
        public const uint IMVS_PIX_BAYBG10 = (IMVS_PIX_MONO | IMVS_PIX_OCCUPY16BIT | 0x000F);
        public const uint IMVS_PIX_BAYGR12 = (IMVS_PIX_MONO | IMVS_PIX_OCCUPY16BIT | 0x0010);
        public const uint IMVS_PIX_BAYRG12 = (IMVS_PIX_MONO | IMVS_PIX_OCCUPY16BIT | 0x0011);
        public const uint IMVS_PIX_BAYGB12 = (IMVS_PIX_MONO | IMVS_PIX_OCCUPY16BIT | 0x0012);
        public const uint IMVS_PIX_BAYBG12 = (IMVS_PIX_MONO | IMVS_PIX_OCCUPY16BIT | 0x0013);
        public const uint IMVS_PIX_BAYGR10_PACKED = (IMVS_PIX_MONO | IMVS_PIX_OCCUPY12BIT | 0x0026);
        public const uint IMVS_PIX_BAYRG10_PACKED = (IMVS_PIX_MONO | IMVS_PIX_OCCUPY12BIT | 0x0027);
        public const uint IMVS_PIX_BAYGB10_PACKED = (IMVS_PIX_MONO | IMVS_PIX_OCCUPY12BIT | 0x0028);
        public const uint IMVS_PIX_BAYBG10_PACKED = (IMVS_PIX_MONO | IMVS_PIX_OCCUPY12BIT | 0x0029);
        public const uint IMVS_PIX_BAYGR12_PACKED = (IMVS_PIX_MONO | IMVS_PIX_OCCUPY12BIT | 0x002A);
        public const uint IMVS_PIX_BAYRG12_PACKED = (IMVS_PIX_MONO | IMVS_PIX_OCCUPY12BIT | 0x002B);
        public const uint IMVS_PIX_BAYGB12_PACKED = (IMVS_PIX_MONO | IMVS_PIX_OCCUPY12BIT | 0x002C);
        public const uint IMVS_PIX_BAYBG12_PACKED = (IMVS_PIX_MONO | IMVS_PIX_OCCUPY12BIT | 0x002D);
        public const uint IMVS_PIX_BAYGR16 = (IMVS_PIX_MONO | IMVS_PIX_OCCUPY16BIT | 0x002E);
        public const uint IMVS_PIX_BAYRG16 = (IMVS_PIX_MONO | IMVS_PIX_OCCUPY16BIT | 0x002F);
        public const uint IMVS_PIX_BAYGB16 = (IMVS_PIX_MONO | IMVS_PIX_OCCUPY16BIT | 0x0030);
        public const uint IMVS_PIX_BAYBG16 = (IMVS_PIX_MONO | IMVS_PIX_OCCUPY16BIT | 0x0031);

        // Color buffer format defines
        public const uint IMVS_PIX_RGB8_PACKED = (IMVS_PIX_COLOR | IMVS_PIX_OCCUPY24BIT | 0x0014);
        public const uint IMVS_PIX_BGR8_PACKED = (IMVS_PIX_COLOR | IMVS_PIX_OCCUPY24BIT | 0x0015);
        public const uint IMVS_PIX_RGBA8_PACKED = (IMVS_PIX_COLOR | IMVS_PIX_OCCUPY32BIT | 0x0016);
        public const uint IMVS_PIX_BGRA8_PACKED = (IMVS_PIX_COLOR | IMVS_PIX_OCCUPY32BIT | 0x0017);
        public const uint IMVS_PIX_RGB10_PACKED = (IMVS_PIX_COLOR | IMVS_PIX_OCCUPY48BIT | 0x0018);
        public const uint IMVS_PIX_BGR10_PACKED = (IMVS_PIX_COLOR | IMVS_PIX_OCCUPY48BIT | 0x0019);
        public const uint IMVS_PIX_RGB12_PACKED = (IMVS_PIX_COLOR | IMVS_PIX_OCCUPY48BIT | 0x001A);
        public const uint IMVS_PIX_BGR12_PACKED = (IMVS_PIX_COLOR | IMVS_PIX_OCCUPY48BIT | 0x001B);
        public const uint IMVS_PIX_RGB16_PACKED = (IMVS_PIX_COLOR | IMVS_PIX_OCCUPY48BIT | 0x0033);
        public const uint IMVS_PIX_RGB10V1_PACKED = (IMVS_PIX_COLOR | IMVS_PIX_OCCUPY32BIT | 0x001C);
        public const uint IMVS_PIX_RGB10V2_PACKED = (IMVS_PIX_COLOR | IMVS_PIX_OCCUPY32BIT | 0x001D);
        public const uint IMVS_PIX_RGB12V1_PACKED = (IMVS_PIX_COLOR | IMVS_PIX_OCCUPY36BIT | 0x0034);
        public const uint IMVS_PIX_RGB565_PACKED = (IMVS_PIX_COLOR | IMVS_PIX_OCCUPY16BIT | 0x0035);
        public const uint IMVS_PIX_BGR565_PACKED = (IMVS_PIX_COLOR | IMVS_PIX_OCCUPY16BIT | 0x0036);
        public const uint IMVS_PIX_YUV411_PACKED = (IMVS_PIX_COLOR | IMVS_PIX_OCCUPY12BIT | 0x001E);
        public const uint IMVS_PIX_YUV422_PACKED = (IMVS_PIX_COLOR | IMVS_PIX_OCCUPY16BIT | 0x001F);
        public const uint IMVS_PIX_YUV422_YUYV_PACKED = (IMVS_PIX_COLOR | IMVS_PIX_OCCUPY16BIT | 0x0032);
        public const uint IMVS_PIX_YUV444_PACKED = (IMVS_PIX_COLOR | IMVS_PIX_OCCUPY24BIT | 0x0020);
        public const uint IMVS_PIX_YCBCR8_CBYCR = (IMVS_PIX_COLOR | IMVS_PIX_OCCUPY24BIT | 0x003A);
        public const uint IMVS_PIX_YCBCR422_8 = (IMVS_PIX_COLOR | IMVS_PIX_OCCUPY16BIT | 0x003B);
        public const uint IMVS_PIX_YCBCR422_8_CBYCRY = (IMVS_PIX_COLOR | IMVS_PIX_OCCUPY16BIT | 0x0043);
        public const uint IMVS_PIX_YCBCR411_8_CBYYCRYY = (IMVS_PIX_COLOR | IMVS_PIX_OCCUPY12BIT | 0x003C);
        public const uint IMVS_PIX_YCBCR601_8_CBYCR = (IMVS_PIX_COLOR | IMVS_PIX_OCCUPY24BIT | 0x003D);
        public const uint IMVS_PIX_YCBCR601_422_8 = (IMVS_PIX_COLOR | IMVS_PIX_OCCUPY16BIT | 0x003E);
        public const uint IMVS_PIX_YCBCR601_422_8_CBYCRY = (IMVS_PIX_COLOR | IMVS_PIX_OCCUPY16BIT | 0x0044);
        public const uint IMVS_PIX_YCBCR601_411_8_CBYYCRYY = (IMVS_PIX_COLOR | IMVS_PIX_OCCUPY12BIT | 0x003F);
        public const uint IMVS_PIX_YCBCR709_8_CBYCR = (IMVS_PIX_COLOR | IMVS_PIX_OCCUPY24BIT | 0x0040);
        public const uint IMVS_PIX_YCBCR709_422_8 = (IMVS_PIX_COLOR | IMVS_PIX_OCCUPY16BIT | 0x0041);
        public const uint IMVS_PIX_YCBCR709_422_8_CBYCRY = (IMVS_PIX_COLOR | IMVS_PIX_OCCUPY16BIT | 0x0045);
        public const uint IMVS_PIX_YCBCR709_411_8_CBYYCRYY = (IMVS_PIX_COLOR | IMVS_PIX_OCCUPY12BIT | 0x0042);
        public const uint IMVS_PIX_RGB8_PLANAR = (IMVS_PIX_RGB | IMVS_PIX_OCCUPY24BIT | 0x0021);
        public const uint IMVS_PIX_RGB10_PLANAR = (IMVS_PIX_RGB | IMVS_PIX_OCCUPY48BIT | 0x0022);
        public const uint IMVS_PIX_RGB12_PLANAR = (IMVS_PIX_RGB | IMVS_PIX_OCCUPY48BIT | 0x0023);
        public const uint IMVS_PIX_RGB16_PLANAR = (IMVS_PIX_RGB | IMVS_PIX_OCCUPY48BIT | 0x0024);

        // Custom buffer format defines
        public const uint IMVS_PIX_Jpeg = (IMVS_PIX_CUSTOM | IMVS_PIX_OCCUPY24BIT | 0x0001);
        public const uint IMVS_PIX_Bmp = (IMVS_PIX_CUSTOM | IMVS_PIX_OCCUPY32BIT | 0x0002);

        /// <summary>
        /// Starts as PixelFormats.Default. Nothing in this class changes it, so the producer of the
        /// image must set it.
        /// </summary>
        public System.Windows.Media.PixelFormat PixelFormat = PixelFormats.Default;
        /// <summary>
        /// SaveGrayImage reads this as tightly packed 8-bit pixels, one byte per pixel with no row
        /// padding, and requires exactly Width * Height bytes.
        /// </summary>
        public byte[] ImageBuffer;
        public string MemoryAddress;
        public int Width;
        public int Height;
        public int Size;


        /// <summary>
        /// ColorPalette cannot be built directly, so a throwaway 1x1 8bpp indexed bitmap supplies
        /// one with 256 entries. The bitmap's palette getter returns a copy, so filling the entries
        /// afterwards changes only grayPalette, and the palette takes effect only when assigned to
        /// a bitmap.
        /// </summary>
        static ImageData()
        {
            using (Bitmap btm = new Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format8bppIndexed))
            {
                grayPalette = btm.Palette;
            }
            for (int i = 0; i < 256; i++)
            {
                grayPalette.Entries[i] = System.Drawing.Color.FromArgb(i, i, i);
            }

        }

        /// <summary>
        /// 将WPF中的图像格式转换为MPixelFormat
        /// </summary>
        /// <param name="pixelFormat"></param>
        /// <returns></returns>
        public static MPixelFormat GetPixelFormatCode(System.Windows.Media.PixelFormat pixelFormat)
        {
            // Only Gray8 and Rgb24 are recognized. Any other WPF format, including Bgr24 or
            // Gray16, returns MPixelFormat.Unknow.
            if (PixelFormats.Gray8 == pixelFormat)
            {
                return MPixelFormat.Gray8;
            }
            else if (PixelFormats.Rgb24 == pixelFormat)
            {
                return MPixelFormat.Rgb24;
            }
            return MPixelFormat.Unknow;
        }

        /// <summary>
        /// Any code other than MONO8 or RGB8_PACKED falls back to Gray8, including 16-bit mono and
        /// Bayer codes, so the caller must not rely on this to reject a format.
        /// </summary>
        public static System.Windows.Media.PixelFormat GetPixelFormatByProtocol(uint pixelFormatCode)
        {
            if (ImageData.IMVS_PIX_MONO8 == pixelFormatCode)
            {
                return PixelFormats.Gray8;
            }
            else if (ImageData.IMVS_PIX_RGB8_PACKED == pixelFormatCode)
            {
                return PixelFormats.Rgb24;
            }
            return PixelFormats.Gray8;
        }

        /// <summary>
        /// GetThumbnailImage needs an abort delegate. Returning false means the call is never
        /// cancelled.
        /// </summary>
        private static bool ThumbnailCallback()
        {
            return false;
        }
        /// <summary>
        /// 省内存获取缩略图
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="panelWidth"></param>
        /// <param name="panelHeight"></param>
        /// <returns></returns>
        public static BitmapImage CreateThumbnailLowMemory(string fileName, double panelWidth, double panelHeight)
        {
            // Both images are declared outside try so that finally can dispose whichever ones were
            // created, even when an exception returns null.
            System.Drawing.Image thumbnail = null;
            System.Drawing.Image original = null;
            System.Drawing.Image.GetThumbnailImageAbort abortCallback = new System.Drawing.Image.GetThumbnailImageAbort(ThumbnailCallback);
            try
            {
                // Reading all bytes into memory leaves no handle on the file once this line
                // finishes.
                original = System.Drawing.Image.FromStream(new MemoryStream(File.ReadAllBytes(fileName)));
                if (original == null)
                {
                    return null;
                }
                double widthRatio = panelWidth / original.Width;//宽的缩放比例  
                double heightRatio = panelHeight / original.Height;//高的缩放比例
                // The smaller ratio keeps the whole image inside the panel. For a 4000x3000 image
                // in a 400x400 panel, the ratios are 0.1 and 0.133, so the ratio is 0.1 and the
                // size is 400x300.
                float ratio = (float)Math.Min(widthRatio, heightRatio);//缩放比例 

                var imageWidth = original.Width;
                var imageHeight = original.Height;

                // A ratio of 1 or more keeps the original size, so this step never enlarges an
                // image.
                if (ratio < 1)
                {
                    imageWidth = (int)Math.Round((original.Width * ratio));
                    imageHeight = (int)Math.Round(original.Height * ratio);

                }

                MemoryStream memoryStream = new MemoryStream();
                thumbnail = original.GetThumbnailImage(imageWidth, imageHeight, abortCallback, new IntPtr());
                using (Bitmap compBitmap = new Bitmap(thumbnail.Width, thumbnail.Height))
                {
                    compBitmap.SetResolution(thumbnail.HorizontalResolution, thumbnail.VerticalResolution);
                    using (Graphics compGraphic = Graphics.FromImage(compBitmap))
                    {
                        // The thumbnail is drawn onto a white canvas, so transparent areas come
                        // out white in the BMP.
                        compGraphic.Clear(System.Drawing.Color.White);
                        compGraphic.DrawImageUnscaled(thumbnail, 0, 0);
                    }
                    compBitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Bmp);
                }
                BitmapImage source = new BitmapImage();
                source.BeginInit();
                source.StreamSource = memoryStream;
                // Only the height is set, so WPF keeps the aspect ratio while decoding to exactly
                // panelHeight rows. This happens after the GDI+ resize above.
                source.DecodePixelHeight = (int)panelHeight;
                source.CreateOptions = BitmapCreateOptions.DelayCreation;
                // OnLoad decodes everything at EndInit, and Freeze makes the result read-only and
                // usable from other threads.
                source.CacheOption = BitmapCacheOption.OnLoad;
                source.EndInit();
                source.Freeze();

                return source;
            }
            catch
            {
                // Any failure, such as a missing file, an unreadable image or a zero panel size,
                // gives null instead of an exception.
                return null;
            }
            finally
            {
                if (original != null)
                    original.Dispose();
                if (thumbnail != null)
                    thumbnail.Dispose();
            }
        }

        /// <summary>
        /// 获取缩略图,panelWidth和panelHeight都为0时原始图显示
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="panelWidth"></param>
        /// <param name="panelHeight"></param>
        /// <returns></returns>
        public static BitmapImage CreateThumbnail(string fileName, double panelWidth = 0, double panelHeight = 0)
        {
            try
            {
                BitmapImage bitmapSource = new BitmapImage();
                bitmapSource.BeginInit();
                // OnLoad is needed here because the stream is disposed right after EndInit;
                // without it, the image would have no data left to decode later.
                bitmapSource.CacheOption = BitmapCacheOption.OnLoad;
                using (Stream stream = new MemoryStream(File.ReadAllBytes(fileName)))
                {
                    bitmapSource.StreamSource = stream;
                    // A value of 0 leaves that dimension unconstrained. With both at 0, the image
                    // decodes at its own size. If both are nonzero, the image is stretched to
                    // exactly that size, ignoring the aspect ratio.
                    bitmapSource.DecodePixelHeight = (int)panelHeight;
                    bitmapSource.DecodePixelWidth = (int)panelWidth;
                    bitmapSource.EndInit();
                }
                return bitmapSource;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 内存图片流,快速获取图片大小 并不会对图片流解码
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="imageWidth"></param>
        /// <param name="imageHeight"></param>
        private static void GetImageSize(string fileName, out int imageWidth, out int imageHeight)
        {
            using (Stream stream = new MemoryStream(File.ReadAllBytes(fileName)))
            {
                // DelayCreation with no caching reads only what is needed for the frame's pixel
                // size, without a full decode. The frame is read before the stream is disposed.
                BitmapFrame frame = BitmapFrame.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                imageWidth = frame.PixelWidth;
                imageHeight = frame.PixelHeight;
            }
        }

        /// <summary>
        /// 创建感兴趣区域缩略图
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="panelWidth"></param>
        /// <param name="panelHeight"></param>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static BitmapImage CreateRoiThumbnail(string fileName, double panelWidth, double panelHeight, Int32Rect rect)
        {
            try
            {
                BitmapImage bitmapSource = new BitmapImage();
                bitmapSource.BeginInit();
                // SourceRect crops in source pixel coordinates, and the decode size below then
                // applies to the cropped region. A rectangle outside the image makes EndInit
                // throw, so the method returns null.
                bitmapSource.SourceRect = rect;
                bitmapSource.CacheOption = BitmapCacheOption.OnLoad;
                using (Stream stream = new MemoryStream(File.ReadAllBytes(fileName)))
                {
                    bitmapSource.StreamSource = stream;
                    bitmapSource.DecodePixelHeight = (int)panelHeight;
                    bitmapSource.DecodePixelWidth = (int)panelWidth;
                    bitmapSource.EndInit();
                }
                return bitmapSource;
            }
            catch
            {
                return null;
            }
        }

        public void SaveGrayImage(string saveName)
        {
            // A missing or empty buffer is rejected before any bitmap is created.
            if (ImageBuffer == null || ImageBuffer.Length == 0)
                throw new Exception("保存图像：无图像数据");
            // The length must be exactly Width * Height. For example, 640x480 needs 307200 bytes;
            // row-padded or multi-byte pixel data fails here.
            if (!(Width * Height == ImageBuffer.Length))
                throw new Exception("保存图像：图像数据长度错误");

            Bitmap srcImage = null;
            try
            {
                srcImage = GetGrayBitmapFromGrayData(ImageBuffer, Width, Height);
                if (srcImage != null)
                {
                    srcImage.Save(saveName);
                }
            }
            catch (Exception ex)
            {
                // The finally block still disposes the bitmap before the exception leaves this
                // method.
                throw ex;
            }
            finally
            {
                if (srcImage != null)
                {
                    srcImage.Dispose();
                }
            }
        }

        /// <summary>
        /// Source rows are tightly packed, but GDI+ rows are padded to a multiple of 4 bytes.
        /// Copying row by row handles this: with width 10 and stride 12, each row copies 10 bytes
        /// and the pointer moves 12. rawValues must hold at least width * height bytes. The caller
        /// owns and must dispose the returned bitmap.
        /// </summary>
        public static Bitmap GetGrayBitmapFromGrayData(byte[] rawValues, int width, int height)
        {
            Bitmap bitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
            BitmapData bmpData = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
            int stride = bmpData.Stride;
            IntPtr ptr = bmpData.Scan0;
            int sourceRowStart = 0;
            for (int y = 0; y < height; y++)
            {
                Marshal.Copy(rawValues, sourceRowStart, ptr, width);
                sourceRowStart += width;
                ptr += stride;
            }
            bitmap.UnlockBits(bmpData);

            // Without the gray palette, an 8bpp indexed bitmap keeps its default color table and
            // the indices would not show as gray levels. The shared palette is reused instead of
            // being rebuilt for each call.
            bitmap.Palette = grayPalette; // 设置灰度颜色表

            return bitmap;
        }

        /// <summary>
        /// Gives the same result as GetGrayBitmapFromGrayData but works differently: it builds the
        /// whole padded scan buffer in managed memory, copies it in one step and builds a fresh
        /// gray palette each time.
        /// </summary>
        public static Bitmap ToGrayBitmap(byte[] rawValues,int width, int height)
        {
            Bitmap bitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
            BitmapData bmpData = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
            int stride = bmpData.Stride;
            // offset is the number of padding bytes skipped at the end of each row. With width 10
            // and stride 12, it is 2, and scanBytes is 12 * height.
            int offset = stride - width;
            IntPtr iptr = bmpData.Scan0;
            int scanBytes = stride * height;
            int posSrc = 0;
            int posScan = 0;
            byte[] pixelValues = new byte[scanBytes];
         
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    pixelValues[posScan++] = rawValues[posSrc++];
                }
                posScan += offset;
            }
            // All stride * height bytes are copied, so the padding bytes, left at zero in
            // pixelValues, are written too.
            System.Runtime.InteropServices.Marshal.Copy(pixelValues, 0, iptr, scanBytes);
            bitmap.UnlockBits(bmpData);

            ColorPalette palette;
            using (Bitmap bmp = new Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format8bppIndexed))
            {
                palette = bmp.Palette;
            }
            for (int i = 0; i < 256; i++)
            {
                palette.Entries[i] = System.Drawing.Color.FromArgb(i, i, i);
            }
            bitmap.Palette = palette; // 设置灰度颜色表

            return bitmap;

        }

    }
}
