/*
 * Writes grayscale inspection images to disk, either as plain 8-bit grayscale files or as 24-bit
 * color copies with result shapes drawn over them. Pixel data comes from ImageData.ImageBuffer or,
 * when that is null, from a named shared memory block read by GetImageBufferByFileName and cached
 * back into the ImageData. The public save methods queue the work on a static TaskFactory and
 * return at once. The worker methods check the path and buffer, build a Bitmap, draw, save, and
 * report any exception through ErrorEvent instead of throwing. One gray palette, built in the
 * static constructor, is shared by every grayscale bitmap made here.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using WinMedia = System.Windows.Media;
using GateWay.Localization;

namespace GateWay.Data.Common
{
    public class ImageSaveHelper
    {
        /// <summary>
        /// Built once in the static constructor and assigned to every bitmap from
        /// GetGrayBitmapFromGrayData, so that index i shows as the gray level (i, i, i).
        /// </summary>
        private static ColorPalette grayPalette;

        /// <summary>
        /// Every asynchronous save is queued here. The scheduler is built with the argument 1, and
        /// all save requests go through this one static factory.
        /// </summary>
        private static readonly TaskFactory factory = new TaskFactory(new GateWay.Util.LimitedConcurrencyLevelTaskScheduler(1));
        /// <summary>
        /// Both save workers raise this with a null sender and the caught exception. The save
        /// methods catch every exception themselves, so this event is the only way a caller learns
        /// that a background save failed.
        /// </summary>
        public static event EventHandler<ErrorEventArgs> ErrorEvent;

        //初始化方法
        static ImageSaveHelper()
        {
            
            using (Bitmap bmp = new Bitmap(1, 1, PixelFormat.Format8bppIndexed))
            {
                grayPalette = bmp.Palette;
            }
            for (int i = 0; i < 256; i++)
            {
                grayPalette.Entries[i] = System.Drawing.Color.FromArgb(i, i, i);
            }

        }

        /// <summary>
        /// Clears every subscribed handler at once, not just one. After this call, save failures go
        /// unreported until a new handler is attached.
        /// </summary>
        public static void SetEventEmpty()
        {
            if (ErrorEvent != null)
            {
                ErrorEvent = null;
            }
        }

        public static bool bUpdateFinish
        {
            get;set;
        }


        /// <summary>
        /// 在线程池中，保存原始图像
        /// </summary>
        /// <param name="saveName"></param>
        /// <param name="imageData"></param>
        public static void SaveRawImage(string saveName, ImageData imageData)
        {
            // The returned Task is discarded, so the caller cannot wait on it. The path and image
            // travel as an anonymous object that the private worker reads back through dynamic, so
            // the member names saveName and imageData must match on both sides.
            factory.StartNew(SaveRawImage, new { saveName, imageData }, TaskCreationOptions.PreferFairness);

        }
        /// <summary>
        /// Runs the same worker on the calling thread. Errors still go only to ErrorEvent; this
        /// method does not throw.
        /// </summary>
        public static void SaveRawImageSyn(string saveName, ImageData imageData)
        {
            SaveRawImage(new { saveName, imageData });
        }

        /// <summary>
        /// 保存原始图像的线程实现。
        /// </summary>
        /// <param name="o"></param>
        private static void SaveRawImage(object o)
        {
            // The dynamic member lookups fail at run time if the state object lacks saveName or
            // imageData. Those reads sit outside the try block, so such a failure is not sent to
            // ErrorEvent.
            string saveName = ((dynamic)o).saveName;
            ImageData imageData = ((dynamic)o).imageData;
            Bitmap img = null;
            try
            {
                // A path rejected by RegexCheckHelper.ImagePathCheck becomes an exception here.
                // That exception is reported through ErrorEvent, and no file is written.
                if (!RegexCheckHelper.ImagePathCheck(saveName)) throw new Exception("存图路径错误");

                // 检验图片数据，判断是否可以保存图像
                if (imageData.ImageBuffer == null && !string.IsNullOrEmpty(imageData.MemoryAddress))
                {
                    // Writes the loaded buffer into the caller's ImageData, so a later save of the
                    // same object skips the shared memory read. On a failed read the method
                    // returns null, which the next check turns into the "no data" error.
                    imageData.ImageBuffer = GetImageBufferByFileName(imageData.MemoryAddress, imageData.Width, imageData.Height, imageData.PixelFormat);
                }

                if (imageData.ImageBuffer == null || imageData.ImageBuffer.Length == 0) throw new Exception("保存图像：无图像数据");

                // Requires exactly one byte per pixel. For example, 640x480 needs 307200 bytes, so
                // a 3-channel buffer of 921600 bytes is rejected here even though
                // GetImageBufferByFileName accepts it for non-Gray8 formats.
                if (imageData.Width * imageData.Height != imageData.ImageBuffer.Length) throw new Exception("保存图像：图像数据长度错误");

                img = GetGrayBitmapFromGrayData(imageData.ImageBuffer, imageData.Width, imageData.Height);
                if (img != null)
                {
                    img.Save(saveName);

                }
            }
            catch (Exception ex)
            {
                ErrorEvent?.Invoke(null, new ErrorEventArgs(ex));

            }
            finally
            {
                // The finally block disposes the bitmap on both the success and the error path,
                // because Bitmap holds unmanaged GDI+ memory.
                if (img != null)
                {
                    img.Dispose();
                }
            }

        }

        /// <summary>
        /// Builds an indexed 8-bit bitmap from row-major gray bytes with no row padding. The caller
        /// must supply at least width*height bytes, or the copy runs past the end of rawValues.
        /// </summary>
        public static Bitmap GetGrayBitmapFromGrayData(byte[] rawValues, int width, int height)
        {
            Bitmap bmp = new Bitmap(width, height, PixelFormat.Format8bppIndexed);
            BitmapData bmd = bmp.LockBits(
                new System.Drawing.Rectangle(0, 0, width, height),
                ImageLockMode.WriteOnly,
                PixelFormat.Format8bppIndexed
            );

            // GDI+ rows are padded to a multiple of 4 bytes, so Stride can exceed width. For
            // example, width 10 gives stride 12, which is why each row is copied on its own
            // instead of in one block.
            int stride = bmd.Stride;
            IntPtr ptr = bmd.Scan0;

            int num = 0;
            for (int i = 0; i < height; i++)
            {
                // Copies exactly width source bytes into the row, then moves the source offset by
                // width and the destination pointer by stride. This drops the padding on the
                // destination side only.
                System.Runtime.InteropServices.Marshal.Copy(rawValues, num, ptr, width);
                num += width;
                ptr += stride;
            }

            bmp.UnlockBits(bmd);
            // The palette is set after UnlockBits. A new 8bpp bitmap's palette is not this gray
            // ramp, so without this line the saved pixels would show the wrong colors.
            bmp.Palette = grayPalette;

            return bmp;
        }
        /// <summary>
        /// Turns one gray byte per pixel into a 24-bit bitmap so that colored shapes can be drawn
        /// on it.
        /// </summary>
        private static Bitmap Get24RgbBitmap(byte[] imageBuffer, int width, int height)
        {
            // Each gray value is repeated into B, G and R. For example, the bytes [10, 200] become
            // [10,10,10, 200,200,200], so the image still looks gray.
            byte[] rgbBuffer = new byte[imageBuffer.Length * 3];
            for (int i = 0; i < imageBuffer.Length; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    rgbBuffer[3 * i + j] = imageBuffer[i];
                }
            }
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            BitmapData bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            int stride = bitmapData.Stride;
            IntPtr scan0 = bitmapData.Scan0;
            int num = 0;
            for (int i = 0; i < height; i++)
            {
                // Each row holds 3*width bytes of pixel data, and the destination moves by the
                // padded stride. Width 5 gives 15 data bytes per row and a stride of 16.
                System.Runtime.InteropServices.Marshal.Copy(rgbBuffer, num, scan0, 3 * width);
                num += 3 * width;
                scan0 = scan0 + stride;
            }
            bitmap.UnlockBits(bitmapData);
            return bitmap;
        }

        /// <summary>
        /// 在线程池中，保存ROI图像
        /// </summary>
        /// <param name="imageData"></param>
        /// <param name="shapesSource"></param>
        /// <param name="controlImage"></param>
        public static void SaveRoiImage(string saveName, ImageData imageData, List<object> shapesSource, System.Drawing.Image controlImage)
        {
            // Queued on the same factory as raw saves, under the same dynamic-state contract. The
            // worker takes ownership of controlImage and disposes it.
            factory.StartNew(SaveRoiImage, new { saveName, imageData, shapesSource, controlImage }, TaskCreationOptions.PreferFairness);

        }


        /// <summary>
        /// 保存ROI的图像，并且保存到路径中
        /// </summary>
        private static void SaveRoiImage(object o)
        {
            // Reads the four values back from the anonymous state object. Their names must match
            // those used in the public SaveRoiImage.
            string saveName = ((dynamic)o).saveName;

            ImageData imageData = ((dynamic)o).imageData;
            List<object> shapesSource = ((dynamic)o).shapesSource;
            System.Drawing.Image controlImage = ((dynamic)o).controlImage;

            Bitmap img = null;
            Bitmap roiImg = null;
            Graphics g = null;
            Graphics gRoi = null;

            try
            {
                if (!RegexCheckHelper.ImagePathCheck(saveName)) throw new Exception("存图路径错误");

                // 检验图片数据，判断是否可以保存图像
                if (imageData.ImageBuffer == null && !string.IsNullOrEmpty(imageData.MemoryAddress))
                {
                    imageData.ImageBuffer = GetImageBufferByFileName(imageData.MemoryAddress, imageData.Width, imageData.Height, imageData.PixelFormat);
                }

                if (imageData.ImageBuffer == null || imageData.ImageBuffer.Length == 0) throw new Exception("保存图像：无图像数据");

                if (imageData.Width * imageData.Height != imageData.ImageBuffer.Length) throw new Exception("保存图像：图像数据长度错误");

                // Uses the 24-bit bitmap, not the indexed one, because GDI+ cannot create a
                // Graphics on an indexed-format bitmap and the overlays need color.
                img = Get24RgbBitmap(imageData.ImageBuffer, imageData.Width, imageData.Height);
                g = Graphics.FromImage(img);


                // shapesSource is a list of lists. The type of each inner list's first element
                // decides how the whole inner list is drawn, and every element is then cast to
                // that type. Empty inner lists and items that are not List<object> are skipped.
                if (shapesSource != null)
                {
                    foreach (var item in shapesSource)
                    {
                        if (item is List<object>)
                        {
                            if ((item as List<object>).Count > 0)
                            {
                                Type type = (item as List<object>)[0].GetType();
                                if (type == typeof(Data.ShapeDefine.Text))  //绘制文本
                                {
                                    // lastY is shared by all Text elements of this one inner list.
                                    // Each text is pushed down by the total height of the texts
                                    // drawn before it, so the labels stack instead of overlapping.
                                    float lastY = 0f;
                                    foreach (var element in item as List<object>)
                                    {
                                        DrawText(g, img, element as Data.ShapeDefine.Text, ref lastY);
                                    }
                                }
                                else if (type == typeof(Data.ShapeDefine.Circle))  //绘制圆形
                                {
                                    foreach (var element in item as List<object>)
                                    {
                                        DrawCircle(g, element as Data.ShapeDefine.Circle);
                                    }

                                }
                                else if (type == typeof(Data.ShapeDefine.Line))    //绘制线段
                                {
                                    foreach (var element in item as List<object>)
                                    {
                                        DrawLine(g, element as Data.ShapeDefine.Line);
                                    }

                                }
                                else if (type == typeof(Data.ShapeDefine.Rect))    //绘制矩形
                                {
                                    foreach (var element in item as List<object>)
                                    {
                                        DrawRect(g, img, element as Data.ShapeDefine.Rect);
                                    }

                                }
                                else if (type == typeof(Data.ShapeDefine.Point))    //绘制点
                                {
                                    foreach (var element in item as List<object>)
                                    {
                                        Data.ShapeDefine.Point point = element as Data.ShapeDefine.Point;
                                        // The shift binds tighter than & and |, so the value is
                                        // the RGB of Color with an alpha from Opacity. Opacity 0.5
                                        // gives alpha 127 (0x7F). Opacity 0 gives alpha 0, which
                                        // GetColorFromInt draws fully opaque.
                                        int color = point.Color & 0x00FFFFFF | (int)(point.Opacity * 255) << 24;
                                        DrawPoint(g, point.CenterX, point.CenterY, color);
                                    }

                                }
                                else if (type == typeof(Data.ShapeDefine.Outlinepoint))   //绘制外延点：Visionpro的外延点或者神经网络轮廓，这里默认是匹配的外延点（目前是传进来了大集合）
                                {
                                    // Collects the raw point buffers, with their colors and
                                    // opacities, from every Outlinepoint that has data.
                                    // DrawOutLinePoint then paints them in one pass. ngColors
                                    // stays empty here, so that path always uses its default NG
                                    // color.
                                    List<byte[]> buffers = new List<byte[]>();
                                    List<int> okColors = new List<int>();
                                    List<int> ngColors = new List<int>();
                                    List<float> opacities = new List<float>();

                                    foreach (var element in item as List<object>)
                                    {
                                        int okColor = (element as Data.ShapeDefine.Shape).ColorA;
                                        float opacity = (element as Data.ShapeDefine.Shape).OpacityA;

                                        Data.ShapeDefine.Outlinepoint outlinePoint = element as Data.ShapeDefine.Outlinepoint;
                                        if (outlinePoint.OutLineInfo != null)
                                        {
                                            // OutLineInfo is expected to hold a byte array of
                                            // packed IMVS_PATMATCH_POINT_INFO records. If it is
                                            // not a byte array, the 'as' cast adds null, which
                                            // DrawOutLinePoint skips.
                                            buffers.Add(outlinePoint.OutLineInfo as byte[]);
                                            okColors.Add(okColor);
                                            opacities.Add(opacity);
                                        }
                                    }
                                    DrawOutLinePoint(img, buffers, okColors, ngColors, opacities);
                                }
                                else if (type == typeof(Data.ShapeDefine.SimpleRect))   //搜索工具中的矩形区域
                                {
                                    // Elements that do not implement IRect become null in the
                                    // converted list.
                                    List<GatwWay.Interface.IRect> rects = (item as List<object>).ConvertAll(x => x as GatwWay.Interface.IRect);
                                    DrawSimpleRect(g, rects);
                                }
                                else if (type == typeof(Data.ShapeDefine.MicroPoint))  //绘制微点：开发软件的噪点去除后的微点   这里传的是一个个的点
                                {
                                    // Each micro point sets one pixel directly on the bitmap, with
                                    // no pen or anti-aliasing. A center outside the image makes
                                    // SetPixel throw, which ends the whole save through the catch.
                                    for (int i = 0, nLen = (item as List<object>).Count; i < nLen; i++)
                                    {
                                        Data.ShapeDefine.MicroPoint microPoint = (item as List<object>)[i] as Data.ShapeDefine.MicroPoint;
                                        int color = microPoint.Color & 0x00FFFFFF | (int)(microPoint.Opacity * 255) << 24;
                                        using (SolidBrush brush = GetColorFromInt(color))
                                        {
                                            img.SetPixel((int)microPoint.CenterX, (int)microPoint.CenterY, brush.Color);
                                        }

                                    }
                                }
                                else if (type == typeof(Data.ShapeDefine.Coordinate))//坐标系
                                {

                                    foreach (var element in item as List<object>)
                                    {
                                        Data.ShapeDefine.Coordinate coordinate = (element as Data.ShapeDefine.Coordinate);
                                        // Draws two arrows from the same origin, one along the X
                                        // direction vector and one along the Y direction vector,
                                        // both in the coordinate's color.
                                        DrawAxis("X", g, img, coordinate.CenterX, coordinate.CenterY, coordinate.CoorDXVecX, coordinate.CoorDXVecY, coordinate.Color);
                                        DrawAxis("Y", g, img, coordinate.CenterX, coordinate.CenterY, coordinate.CoorDYVecX, coordinate.CoorDYVecY, coordinate.Color);

                                    }
                                }
                                else if (type == typeof(Data.ShapeDefine.Path))//路径
                                {
                                    // The whole inner list is passed on, because DrawPath joins
                                    // each point to the next one in list order.
                                    DrawPath(g, img, item);


                                }

                            }
                        }
                    }
                }

                // The control image is scaled to the inspection image's width and appended below
                // it on a white canvas. For example, an image 1000 wide with a 500x200 control
                // image gives scale = 2 and a canvas 1000 x (height + 400).
                if (controlImage != null)
                {
                    //尺寸矫正
                    float scale = (float)(imageData.Width) / controlImage.Width;
                    // The canvas keeps the inspection image's width and grows in height only. The
                    // inspection image is drawn unscaled at the top.
                    int canvasWidth = imageData.Width;
                    int canvasHeight = imageData.Height + (int)(controlImage.Height * scale);
                    roiImg = new Bitmap(canvasWidth, canvasHeight);
                    gRoi = Graphics.FromImage(roiImg);
                    gRoi.FillRectangle(System.Drawing.Brushes.White, new System.Drawing.Rectangle(0, 0, canvasWidth, canvasHeight));
                    gRoi.DrawImage(img, 0, 0, img.Width, img.Height);
                    // The control image is drawn at width imageData.Width and height
                    // controlImage.Height*scale, which keeps its aspect ratio.
                    gRoi.DrawImage(controlImage, 0, img.Height, imageData.Width, controlImage.Height * scale);

                    // img and controlImage are disposed before roiImg is saved, since roiImg
                    // already holds their pixels. The finally block disposes them again.
                    img.Dispose();
                    controlImage.Dispose();
                    roiImg.Save(saveName);
                }
                else
                {
                    img.Save(saveName);
                }

            }
            catch (Exception ex)
            {
                ErrorEvent?.Invoke(null, new ErrorEventArgs(ex));

            }
            finally
            {
                // Runs on every path, so a non-null controlImage is always disposed by this
                // method. The caller must not use it after calling SaveRoiImage.
                if (controlImage != null) controlImage.Dispose();
                if (img != null) img.Dispose();
                if (roiImg != null) roiImg.Dispose();
                if (g != null) g.Dispose();
                if (gRoi != null) gRoi.Dispose();

            }
        }

        /// <summary>
        /// Draws an arrow from the center along the given direction, then writes content at the
        /// arrow tip in a 7-point bold font.
        /// </summary>
        private static void DrawAxis(string content, Graphics g, Bitmap image, float centerX, float centerY, float vectorX, float vectorY, int color)
        {
            System.Drawing.Brush penBrush = GetColorFromInt(color);
            Pen pen = new Pen(penBrush);
            Vector direction = new Vector(vectorX,  vectorY);
            // A zero vector gives NaN components after Normalize, and the method then draws
            // nothing for that axis.
            direction.Normalize();
            if (double.IsNaN(direction.X) || double.IsNaN(direction.Y))
                return;
            // The arrow length is 5% of the image width, whatever the vector's length. A
            // 1000-pixel-wide image gives 50-pixel arrows.
            float arrowLength = (float)(image.Width * 0.05);
            System.Windows.Point tip = new System.Windows.Point(centerX, centerY) + direction * arrowLength;
  
            System.Drawing.Drawing2D.CustomLineCap cap = new System.Drawing.Drawing2D.AdjustableArrowCap( 10, 10, false);
            pen.CustomEndCap = cap;
            g.DrawLine(pen, centerX, centerY, (float)tip.X, (float)tip.Y);

            float textHeight = 7f;

            float x = (float)tip.X;
            float y = (float)tip.Y;
            // The layout box is 47 units wide per character and 47 high. "X" gets a 47x47 box
            // placed with its top-left corner at the tip.
            float layoutWidth = content.Length * (textHeight+40);
            float layoutHeight = textHeight + 40;
            RectangleF textLayoutRectangle = new RectangleF(x, y, layoutWidth, layoutHeight);

            Font font = new Font("微软雅黑", textHeight, System.Drawing.FontStyle.Bold);
            System.Drawing.Brush brush = GetColorFromInt(color);
            g.DrawString(content, font, brush, textLayoutRectangle);
            brush.Dispose();
            font.Dispose();
            cap.Dispose();
            pen.Dispose();
            penBrush.Dispose();
        }



        /// <summary>
        /// Draws a cross at every path point, plus an arrow toward the next point for all but the
        /// last one.
        /// </summary>
        private static void DrawPath(Graphics g, Bitmap image, object shapes)
        {
            // With t = 0.8, each arrow covers the middle 60% of the gap between two points. From
            // (0,0) to (100,0), the arrow runs from (20,0) to (80,0), so it does not hide the
            // crosses at either end.
            float t = 0.8f;
            int shapesLen =(shapes as List<object>).Count;
            for (int i = 0; i < shapesLen; i++)
            {
                 Data.ShapeDefine.Path path = (shapes as List<object>)[i] as Data.ShapeDefine.Path;
                float x = path.CenterX;
                float y = path.CenterY;
                bool hasNext = i + 1 < shapesLen;
                if (hasNext)
                {
                    Data.ShapeDefine.Path nextPath = (shapes as List<object>)[i + 1] as Data.ShapeDefine.Path;

                    
                        double mx = nextPath.CenterX - x;
                        double my = nextPath.CenterY - y;

                        // The segment takes its RGB from the next point's color and its alpha from
                        // the current point's opacity.
                        DrawLineSegment(g, x + (1 - t) * mx, y + (1 - t) * my, x + mx * t, y + t * my, nextPath.Color, null, true, path.Opacity, true);
                 
                }

                // Builds ARGB the same way as the Point case: alpha from Opacity, RGB from Color.
                int color = ((int)(path.Opacity * 255) << 24);
                color = path.Color & 0x00FFFFFF | color;
                DrawPoint(g, x, y, color);
            }
        }


        private static void DrawLineSegment(Graphics g, double fStartX, double fStartY, double fEndX, double fEndY, int nColor, string tips, bool withArrow, double opacity, bool singleDir = false)
        {
            // Adding 0.5 moves both ends by half a pixel before drawing, so a coordinate such as
            // 10.0 is drawn at 10.5.
            float x1 = (float)(fStartX + 0.5);
            float y1 = (float)(fStartY + 0.5);
            float x2 = (float)(fEndX + 0.5);
            float y2 = (float)(fEndY + 0.5);
            // Keeps the RGB of nColor and takes the alpha from opacity, as the crosses do.
            System.Drawing.SolidBrush brush = GetColorFromInt(nColor & 0x00FFFFFF | (int)(opacity * 255) << 24);
            System.Drawing.Pen pen = new System.Drawing.Pen(brush);
            if (withArrow)
            {
                // The final argument makes the arrowhead filled, with a width and height of 10 in
                // units of the pen width.
                System.Drawing.Drawing2D.CustomLineCap cap = new System.Drawing.Drawing2D.AdjustableArrowCap( 10, 10, true);
                // The pen keeps its own copy of the cap.
                pen.CustomEndCap = cap;
                cap.Dispose();
            }
            g.DrawLine(pen, x1, y1, x2, y2);
            pen.Dispose();
            brush.Dispose();
        }
        /// <summary>
        /// Draws each rectangle as a rotated outline in a fixed blue 1-pixel pen, ignoring any
        /// color the shapes carry.
        /// </summary>
        private static void DrawSimpleRect(Graphics g, List<GatwWay.Interface.IRect> shapeList)
        {
            if (shapeList != null && shapeList.Count > 0)
            {
                foreach (var rectItem in shapeList)
                {
                    // 先创造矩形的矩阵
                    //角坐标
                    int x = (int)rectItem.CenterX;
                    // The center and size are cut to integers, and cw / 2 uses integer division. A
                    // width of 5 centered at 10 gives a left edge at 8 and a right edge at 13.
                    int y = (int)rectItem.CenterY;
                    int cw = (int)rectItem.Width;
                    int ch = (int)rectItem.Height;

                    System.Windows.Point ltp = new System.Windows.Point(x - cw / 2, y - ch / 2);
                    System.Windows.Point rtp = new System.Windows.Point(ltp.X + cw, ltp.Y);
                    System.Windows.Point rdp = new System.Windows.Point(rtp.X, ltp.Y + ch);
                    System.Windows.Point ldp = new System.Windows.Point(ltp.X, rdp.Y);

                    //角度
                    WinMedia.RotateTransform rTransform = new WinMedia.RotateTransform();
                    rTransform.Angle = rectItem.Angle;
                    // Turns the corners about the rectangle's center, not the image origin.
                    rTransform.CenterX = x;
                    rTransform.CenterY = y;
                    // Angle is in degrees. An angle of 0 skips the transform, and the axis-aligned
                    // corners are used as they are.
                    if (rTransform.Angle != 0)
                    {
                        ltp = rTransform.Transform(ltp);
                        rtp = rTransform.Transform(rtp);
                        rdp = rTransform.Transform(rdp);
                        ldp = rTransform.Transform(ldp);
                    }

                    System.Drawing.Point[] ps = new System.Drawing.Point[4];
                    // The rotated corners are cut to integer pixel positions. Their order
                    // (top-left, top-right, bottom-right, bottom-left) keeps the polygon from
                    // crossing itself.
                    ps[0] = new System.Drawing.Point((int)ltp.X, (int)ltp.Y);
                    ps[1] = new System.Drawing.Point((int)rtp.X, (int)rtp.Y);
                    ps[2] = new System.Drawing.Point((int)rdp.X, (int)rdp.Y);
                    ps[3] = new System.Drawing.Point((int)ldp.X, (int)ldp.Y);
                    g.DrawPolygon(System.Drawing.Pens.Blue, ps);
                }


            }

        }


        /// <summary>
        /// Paints each outline point as a single pixel whose color depends on its score. Each
        /// buffer is read as packed IMVS_PATMATCH_POINT_INFO records through an unsafe pointer.
        /// </summary>
        private static unsafe void DrawOutLinePoint(Bitmap image,
            List<byte[]> buffers, List<int> okColors, List<int> ngColors, List<float> opacities)
        {
            int defaultOkColor = 0xFF00;
            int defaultNgColor = 0xFFFF00;
            float defaultOpacity = 1f;
            if (buffers != null)
            {
                // Gives the record size used to count the points. The struct holds three floats
                // and an int, which is 16 bytes.
                int size = System.Runtime.InteropServices.Marshal.SizeOf(typeof(IMVS_PATMATCH_POINT_INFO));
                for (int k = 0; k < buffers.Count; k++)
                {

                    // When a per-buffer list is shorter than the buffer list, the defaults are
                    // used: green for OK, defaultNgColor, and full opacity. The RGB parts are
                    // masked so that only the alpha from opacity applies.
                    int okRgb = okColors.Count > k ? okColors[k] & 0x00FFFFFF : defaultOkColor;
                    int ngRgb = ngColors.Count > k ? ngColors[k] & 0x00FFFFFF : defaultNgColor;
                    float opacity = opacities.Count > k ? opacities[k] : defaultOpacity;
                    // Opacity 1 gives alpha 255, so the colors are opaque. Opacity 0 gives alpha
                    // 0, which GetColorFromInt also treats as opaque.
                    int alpha = (int)(opacity * 255) << 24;

                    int okColor = alpha | okRgb;
                    int ngColor = alpha | ngRgb;
                    // Used for any score other than exactly 0 or 1 after truncation.
                    int middleColor = alpha | 0xff0000; //弄成红色了

                    byte[] item = buffers[k];


                    if (item == null)
                    {
                        continue;
                    }

                    int len = item.Length;

                    fixed (byte* polyPtr = item)
                    {
                        ImageSaveHelper.IMVS_PATMATCH_POINT_INFO* point = (ImageSaveHelper.IMVS_PATMATCH_POINT_INFO*)polyPtr;
                        // Bytes left over after the last full record are ignored. A 100-byte
                        // buffer holds 6 points, and its last 4 bytes are not read.
                        int count = len / size;
                        int pointColor;
                        int* pPointColor = &pointColor;

                        for (int i = 0; i < count; i++)
                        {
                            int x = (int)point->MatchOutlineX;
                            // Points outside the image are skipped without drawing, because
                            // SetPixel throws outside the bitmap. The pointer still moves on, so
                            // the next record lines up.
                            if (x < 0 || x >= image.Width) { point++; continue; }
                            int y = (int)point->MatchOutlineY;
                            if (y < 0 || y >= image.Height) { point++; continue; }

                            // The float score is truncated before the switch. A score of 0.7
                            // becomes 0 and gets the OK color, and 1.9 becomes 1 and gets the NG
                            // color.
                            switch ((int)point->MatchOutlineScore)
                            {
                                case 0:
                                    *pPointColor = okColor;
                                    break;
                                case 1:
                                    *pPointColor = ngColor;
                                    break;
                                default:
                                    *pPointColor = middleColor;
                                    break;
                            }

                            point++;
                            using (SolidBrush brush = GetColorFromInt(*pPointColor))
                            {
                                image.SetPixel(x, y, brush.Color);
                            }


                        }

                    }
                }
            }
        }

        /// <summary>
        /// Draws a 7-pixel cross, 3 pixels to each side of the truncated center.
        /// </summary>
        private static void DrawPoint(Graphics g, float centerX, float centerY, int color)
        {
            using (SolidBrush brush = GetColorFromInt(color))
            using (Pen pen = new Pen(brush))
            {
                g.DrawLine(pen, new System.Drawing.Point((int)centerX, (int)centerY - 3), new System.Drawing.Point((int)centerX, (int)centerY + 3));
                g.DrawLine(pen, new System.Drawing.Point((int)centerX - 3, (int)centerY), new System.Drawing.Point((int)centerX + 3, (int)centerY));
            }
        }

        /// <summary>
        /// 矩形
        /// </summary>
        /// <param name="g"></param>
        /// <param name="image"></param>
        /// <param name="rect"></param>
        private static void DrawRect(Graphics g, Bitmap image, GateWay.Data.ShapeDefine.Rect rect)
        {
            // Rectangles with a width or height below 1E-06 are skipped. Negative sizes are also
            // below that limit, so they are skipped too.
            if (rect.Width < 1E-06 || rect.Height < 1E-06) return;
            Pen pen = new Pen(GetColorFromInt(rect.Color));
            float x = rect.CenterX - (rect.Width / 2);
            float y = rect.CenterY - (rect.Height / 2);
            // The corner and size are cut to integers before rotation, so the outline can shift by
            // up to a pixel from the float rectangle.
            Rectangle sharprect = new Rectangle((int)x, (int)y, (int)rect.Width, (int)rect.Height);
            PointF[] lpfs = null;
            Rect2Pointfs(sharprect, rect.Angle, out lpfs);
            g.DrawPolygon(pen, lpfs);

        }

        /// <summary>
        /// Returns the four corners of rect rotated by angle degrees about its integer center.
        /// </summary>
        private static void Rect2Pointfs(Rectangle rect, float angle, out PointF[] lpfs)
        {
            //生成一个GraphicsPath 对象
            using (System.Drawing.Drawing2D.GraphicsPath gp = new System.Drawing.Drawing2D.GraphicsPath())
            {
                //绕中点旋转
                // 坐标点
                System.Drawing.Point center = new System.Drawing.Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);

                //给这个GraphicsPath添加一个矩形
                gp.AddRectangle(rect);

                double ra = angle * (Math.PI / 180.0);
                float cosAngle = (float)Math.Cos(ra);
                float sinAngle = (float)Math.Sin(ra);
                float dsinAngle = -(float)Math.Sin(ra);
                float dcosAngle = (float)Math.Cos(ra);
                // These offsets make the matrix rotate about the center instead of the origin. At
                // 90°, the point (cx+1, cy) maps to (cx, cy+1), and the center maps to itself.
                float dx = (float)(center.X * (1 - Math.Cos(ra)) + center.Y * Math.Sin(ra));
                float dy = (float)(center.Y * (1 - Math.Cos(ra)) - center.X * Math.Sin(ra));

                //对当前的GraphicsPath应用旋转变换
                gp.Transform(new System.Drawing.Drawing2D.Matrix(cosAngle, sinAngle, dsinAngle, dcosAngle, dx, dy));

                //获取当前GraphicsPath上的所有点，也就是旋转之后的矩形的四个点
                lpfs = gp.PathPoints;
            }

        }


        /// <summary>
        /// The line width comes from StrokeThickness. The dash pattern is measured in multiples of
        /// that width, so dashes and gaps each span one pen width.
        /// </summary>
        private static void DrawLine(Graphics g, GateWay.Data.ShapeDefine.Line line)
        {
            System.Drawing.SolidBrush brush = GetColorFromInt(line.Color);
            System.Drawing.Pen pen = new Pen(brush, line.StrokeThickness);
            if (line.IsDashed)
            {
                pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Custom;  //先设置虚线样式  
                pen.DashPattern = new float[] { 1F, 1F };  //设置1点实线，1个点的间隔  
            }
            g.DrawLine(pen, line.StartLineX, line.StartLineY, line.EndLineX, line.EndLineY);
            pen.Dispose();
            brush.Dispose();
        }

        /// <summary>
        /// MajorRadius sets the horizontal half-axis and MinorRadius the vertical one. A center of
        /// (50,50) with radii 20 and 10 gives the box (30,40,40,20).
        /// </summary>
        private static void DrawCircle(Graphics g, GateWay.Data.ShapeDefine.Circle circle)
        {
            Pen pen = new Pen(GetColorFromInt(circle.Color));
            float x = circle.CenterX - circle.MajorRadius;
            float y = circle.CenterY - circle.MinorRadius;
            g.DrawEllipse(pen, x, y, circle.MajorRadius * 2, circle.MinorRadius * 2);
        }

        /// <summary>
        /// Draws one text element below the texts already stacked in lastY, and adds this text's
        /// height to lastY.
        /// </summary>
        private static void DrawText(Graphics g, Bitmap image, GateWay.Data.ShapeDefine.Text text, ref float lastY)
        {
            // A text is skipped only when its anchor lies beyond the right or bottom edge. Text at
            // negative positions is still drawn.
            if (text.PositionX > image.Width || text.PositionY > image.Height)
                return;
            // Compares against the localized module-error text, or against the literal when the
            // lookup returns null. A matching text is not drawn and does not advance lastY.
            if (text.Content == (AppLocalizationService.GetLang("Lang_ModuleErr") ?? "模块执行异常"))
            {
                //特殊处理，切换算法时，当缺陷区域大于1时，运行及文字显示为"模块执行异常"，此问题出现在旧算法
                return;
            }
            string content = text.Content;
            // The font size is the larger of 1% of the image width and FontSize, and is reset to
            // 10 if the result falls outside 10–1000. Width 2000 with FontSize 12 gives 20. Width
            // 800 with FontSize 0 gives 8, which becomes 10.
            float textHeight = image.Width * 0.01f;
            if (text.FontSize > textHeight)
            {
                textHeight = text.FontSize;
            }
            if (textHeight < 10 || textHeight > 1000)
            {
                textHeight = 10;
            }
            Font font = new Font("微软雅黑", textHeight);
            // The measured size both bounds the layout box and sets how far the next text in the
            // list moves down.
            SizeF size = g.MeasureString(content, font);

            float x = text.PositionX;
            float y = text.PositionY + lastY;
            float layoutWidth = size.Width;
            float layoutHeight = size.Height;
            lastY = lastY + layoutHeight;
            RectangleF textLayoutRectangle = new RectangleF(x, y, layoutWidth, layoutHeight);

            System.Drawing.Brush brush = GetColorFromInt(text.Color);
            g.DrawString(content, font, brush, textLayoutRectangle);
            brush.Dispose();
            font.Dispose();
        }

        /// <summary>
        /// Turns a packed ARGB int into a brush that the caller must dispose. Alpha 0 is treated as
        /// opaque, so 0x00FF0000 gives opaque red while 0x80FF0000 gives half-transparent red.
        /// </summary>
        private static System.Drawing.SolidBrush GetColorFromInt(int nColor)
        {
            // For alphas of 0x80 and above the int is negative, and >> sign-extends. The & 0xFF
            // mask keeps each extracted channel within 0–255 for Convert.ToByte.
            if (Convert.ToByte(nColor >> 24 & 0xFF) == 0)
            {
                return new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(Convert.ToByte(255), Convert.ToByte((nColor >> 16) & 0xFF),
                   Convert.ToByte((nColor >> 8) & 0xFF), Convert.ToByte(nColor & 0xFF)));
            }
            else
            {
                return new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(Convert.ToByte(nColor >> 24 & 0xFF), Convert.ToByte((nColor >> 16) & 0xFF),
                    Convert.ToByte((nColor >> 8) & 0xFF), Convert.ToByte(nColor & 0xFF)));
            }

        }

        /// <summary>
        /// 通过共享内存读取灰度图像
        /// 区分长度超过2GB的情况，提取长度（第一个int型占用4个字节，异常负值也要视为共享内存错误）
        /// </summary>
        /// <param name="fileName">共享内存地址名称</param>
        /// <param name="nWidth">灰度图像宽度</param>
        /// <param name="nHeight">灰度图像高度</param>
        /// <param name="pixelFormat">图像像素格式</param>
        /// <returns>返回图像</returns>
        public static byte[] GetImageBufferByFileName(string fileName, int nWidth, int nHeight, WinMedia.PixelFormat pixelFormat)
        {
            // The pixels start after a 16-byte header, whose first 4 bytes hold the pixel byte
            // count.
            int headerLength = sizeof(int) * 4;
            IntPtr mapView = IntPtr.Zero;
            IntPtr handlePointer = IntPtr.Zero;
            byte[] imageBuffer = null;
            try
            {
                //读取长度
                byte[] lengthBuffer = new byte[4];
                // The first mapping covers only the 4-byte length field. The full view is mapped
                // later, once the size is known.
                UInt32 viewLength = (UInt32)lengthBuffer.Length;
                handlePointer = GateWay.Util.MemoryHelper.OpenFileMapping(4, false, fileName);
                if (handlePointer == IntPtr.Zero)
                {
                    throw new Exception();
                }
                mapView = GateWay.Util.MemoryHelper.MapViewOfFile(handlePointer, 4, 0, 0, (IntPtr)viewLength);
                if (mapView == IntPtr.Zero)
                {
                    throw new Exception();
                }
                System.Runtime.InteropServices.Marshal.Copy(mapView, lengthBuffer, 0, lengthBuffer.Length);
                if (mapView != IntPtr.Zero)
                {
                    GateWay.Util.MemoryHelper.UnmapViewOfFile(mapView);
                    mapView = IntPtr.Zero;
                }
                //check length
                int imageBufferSize = BitConverter.ToInt32(lengthBuffer, 0);
                // A negative length and a length that does not match the given size both make the
                // read fail. Gray8 needs width*height bytes, and any other format needs
                // width*height*3. For example, 640x480 Gray8 needs 307200 bytes.
                if (imageBufferSize < 0) throw new Exception();
                if (pixelFormat == WinMedia.PixelFormats.Gray8)
                {
                    if (imageBufferSize != nWidth * nHeight) throw new Exception();
                }
                else
                {
                    if (imageBufferSize != nWidth * nHeight * 3) throw new Exception();
                }

                //读取buffer
                viewLength = (UInt32)(imageBufferSize + headerLength);
                // The second view covers the header plus the pixels. For the 307200-byte example
                // that is 307216 bytes, and the copy starts 16 bytes in.
                mapView = GateWay.Util.MemoryHelper.MapViewOfFile(handlePointer, 4, 0, 0, (IntPtr)viewLength);
                if (mapView == IntPtr.Zero)
                {
                    throw new Exception();
                }
                imageBuffer = GateWay.Util.ExternalCallHelper.IntPtr2Bytes(mapView + headerLength, imageBufferSize);
            }
            catch (System.Exception)
            {
                // Every failure, from opening the mapping to copying, ends as a null result
                // instead of an exception. Callers treat null as "no image data".
                imageBuffer = null;
            }
            finally
            {
                // Releases any view and handle still open on every path, including after an
                // exception between the two mappings.
                if (mapView != System.IntPtr.Zero)
                    GateWay.Util.MemoryHelper.UnmapViewOfFile(mapView);
                if (handlePointer != System.IntPtr.Zero)
                    GateWay.Util.MemoryHelper.CloseHandle(handlePointer);
            }
            return imageBuffer;
        }

        /// <summary>
        /// Describes one record in the outline point buffers that DrawOutLinePoint reads by
        /// pointer. The field order and sizes (three floats and an int, 16 bytes) must match the
        /// producer's byte layout, or every point after the first is misread.
        /// </summary>
        public struct IMVS_PATMATCH_POINT_INFO
        {
            /// float
            public float MatchOutlineX;
            /// float
            public float MatchOutlineY;
            /// float
            public float MatchOutlineScore;
            /// int
            public int MatchOutlineIndex;
        }
    }
}
