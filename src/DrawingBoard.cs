/*
 * Keeps one white in-memory bitmap and its Graphics, and draws black text, lines, barcodes and
 * images onto it. Each drawing is rotated about its own center by setting the graphics transform,
 * drawing at the origin and then resetting the transform. Callers read the finished image with
 * getBitmap, and cleanBoard then swaps in a fresh blank bitmap of the same size so the one already
 * handed out is left as it is. Pens, brushes and textures are created in each call and disposed at
 * the end of it.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using SoldaTro.Element;

namespace SoldaTro
{
    /// <summary>
    /// 内存绘图
    /// </summary>
    public class DrawingBoard
    {
        private Graphics graphics; // 内存画图
        private Bitmap board; // 内存画板
        private Pen pen; // 笔
        private SolidBrush brush; // 实心画笔
        private TextureBrush textureBrush;
        public DrawingBoard(Size size)
        {
            board = new Bitmap(size.Width, size.Height); // 内存画板，设置大小
            graphics = Graphics.FromImage(board); // 启动画动
            // A new Bitmap starts transparent; clearing it to white gives every label an opaque
            // background, and cleanBoard repeats this step.
            graphics.Clear(Color.White); // 背景色
        }
        /// <summary>
        /// 清理画板
        /// </summary>
        public void cleanBoard()
        {
            // The old Graphics is disposed but the old Bitmap is not, because a caller that took
            // it from getBitmap still holds it; creating a new Bitmap next means later drawing
            // cannot change that image.
            this.graphics.Dispose();
            this.board = new Bitmap(board.Width, board.Height);
            this.graphics = Graphics.FromImage(board);
            graphics.Clear(Color.White);
        }
        /// <summary>
        /// 绘制条码
        /// </summary>
        public void drawBarcode(string text, string format, Point location, Size size, int angle)
        {
            ZXing.BarcodeFormat f = ZXing.BarcodeFormat.QR_CODE;
            // Matching ignores case, so "EAN13" and "ean13" both select EAN_13; any name not
            // listed falls back to the QR_CODE default set above.
            switch (format.ToLower())
            {
                case "ean13":
                    f = ZXing.BarcodeFormat.EAN_13;
                    break;
                case "code128":
                    f = ZXing.BarcodeFormat.CODE_128;
                    break;
                case "codabar":
                    f = ZXing.BarcodeFormat.CODABAR;
                    break;
                case "code39":
                    f = ZXing.BarcodeFormat.CODE_39;
                    break;
                case "datamatrix":
                    f = ZXing.BarcodeFormat.DATA_MATRIX;
                    break;
                case "msi":
                    f = ZXing.BarcodeFormat.MSI;
                    break;
                case "pdf417":
                    f = ZXing.BarcodeFormat.PDF_417;
                    break;
                case "qrcode":
                    f = ZXing.BarcodeFormat.QR_CODE;
                    break;
                default:
                    break;
            }
            // The barcode is requested at the target size and disposed right after drawImage has
            // painted it onto the board.
            using (Bitmap barcode = Barcode.createBarcode(f, text, size))
            {
                this.drawImage(barcode, location, size, angle);
            }
        }

        /// <summary>
        /// 绘制图片
        /// </summary>
        public void drawImage(Image img, Point location, Size size, int angle)
        {
            this.textureBrush = new TextureBrush(img);
            Rectangle rect = new Rectangle(
                new Point(0, 0),
                size
                );
            // The rotation pivot is the center of the target rectangle: for location (10,20) and
            // size 100x50 the origin moves to (60,45), is rotated, then moves back by (-50,-25),
            // so the rectangle at (0,0) lands on the requested spot.
            graphics.TranslateTransform(location.X + size.Width / 2, location.Y + size.Height / 2);
            graphics.RotateTransform(angle);
            graphics.TranslateTransform(-size.Width / 2, -size.Height / 2);
            // The texture brush follows the transformed origin, so the image starts at the
            // rectangle's top-left corner, and an image smaller than size is repeated to fill the
            // rectangle.
            graphics.FillRectangle(this.textureBrush, rect);
            // Transforms accumulate on the Graphics; without this reset the next draw call would
            // be shifted and rotated by this one.
            graphics.ResetTransform();
            textureBrush.Dispose();
        }

        /// <summary>
        /// 绘制直线
        /// </summary>
        public void drawLine(Point startPoint, float width, int strokeWidth, int angle, DashStyle dashStyle)
        {
            this.pen = new Pen(Color.Black, strokeWidth);
            pen.DashStyle = dashStyle;
            // The line rotates about its midpoint, with startPoint.Y as its center line: width 100
            // from (10,20) at angle 90 gives a vertical line from (60,-30) to (60,70).
            graphics.TranslateTransform(startPoint.X + width / 2, startPoint.Y);
            graphics.RotateTransform(angle);
            graphics.TranslateTransform(-width / 2, 0);
            graphics.DrawLine(pen, 0f, 0f, width, 0f);
            graphics.ResetTransform();
            pen.Dispose();
        }

        /// <summary>
        /// 绘制字符串
        /// </summary>
        public void drawText(string text, Point location, Size size, Font font, int angle)
        {
            Rectangle rect = new Rectangle(
              new Point(0, 0),
              size
              );
            this.brush = new SolidBrush(Color.Black);
            // The pivot comes from the measured string size rather than from size, so the text
            // turns about the middle of the string itself while still being laid out and wrapped
            // inside rect.
            SizeF sizeF = graphics.MeasureString(text, font);
            graphics.TranslateTransform(location.X + sizeF.Width / 2, location.Y + sizeF.Height / 2);
            graphics.RotateTransform(angle);
            graphics.TranslateTransform(-sizeF.Width / 2, -sizeF.Height / 2);
            graphics.DrawString(text, font, brush, rect);
            graphics.ResetTransform();
            this.brush.Dispose();

        }

        /// <summary>
        /// 导出图片
        /// </summary>
        public void exportBitmap()
        {
            // The file is named by milliseconds since the Unix epoch in UTC and saved relative to
            // the current working directory.
            TimeSpan span = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            board.Save(Convert.ToInt64(span.TotalMilliseconds).ToString() + ".bmp", ImageFormat.Bmp);
        }

        /// <summary>
        /// Returns the live bitmap, not a copy, so any drawing done after this call changes the
        /// returned image until cleanBoard replaces it.
        /// </summary>
        public Bitmap getBitmap()
        {
            return this.board;
        }
    }
}
