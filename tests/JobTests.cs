/*
 * Tests label rendering by building JSON jobs for DrawingLabel.LabelRender from small element and
 * data fragments, and also drive DrawingBoard directly. The results are checked by which pixels
 * are inked, by the bounding box of that ink, and by reading barcodes back with ZXing. Render and
 * Text build the jobs; Ink, Dark and Extent measure the bitmaps; Decode reads barcodes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using ZXing;

namespace SoldaTro.Tests
{
    public class JobTests
    {
        /// <summary>
        /// Nearly fills a 200x60 label; the theory test swaps its 'et' value by plain string
        /// replacement of "code128".
        /// </summary>
        const string Code128 = "{'type':'barcode','l':5,'t':5,'a':0,'w':190,'h':50,'et':'code128'}";

        static List<Bitmap> Render(string elements, string data, int w = 200, int h = 60)
        {
            // 's' is a scale factor of 2, so a 200x60 label comes back as a 400x120 bitmap; 'd'
            // maps each element's index in 'e', as a string, to its values, and there is one
            // bitmap per data row.
            return DrawingLabel.LabelRender(JObject.Parse(
                "{'s':2,'w':" + w + ",'h':" + h + ",'e':[" + elements + "],'d':{" + data + "}}"));
        }

        static Bitmap Text(string extra, string value)
        {
            // Uses a 200x100 label, so after scaling the text box starts at (100,100), is 40
            // pixels high and runs to the right edge at 400.
            return Render("{'type':'text','l':50,'t':50,'a':0,'h':20,'fs':20" + extra + "}", "'0':['" + value + "']", 200, 100)[0];
        }

        // Every pixel that is not (nearly) white.
        static List<Point> Ink(Bitmap bmp)
        {
            var ink = new List<Point>();
            for (int y = 0; y < bmp.Height; y++)
                for (int x = 0; x < bmp.Width; x++)
                {
                    Color c = bmp.GetPixel(x, y);
                    // White sums to 765; the cutoff at 600 lets pure red or blue (sum 255) count
                    // as ink while white and very pale pixels do not.
                    if (c.R + c.G + c.B < 600) ink.Add(new Point(x, y));
                }
            return ink;
        }

        static int Dark(Bitmap bmp, int x, int y, int w, int h)
        {
            // Ink is rebuilt on every call; Rectangle.Contains excludes the right and bottom
            // edges, so (x,y,w,h) covers x to x+w-1.
            return Ink(bmp).Count(p => new Rectangle(x, y, w, h).Contains(p));
        }

        static Rectangle Extent(Bitmap bmp)
        {
            var ink = Ink(bmp);
            // Min on an empty list throws, so Extent only works on bitmaps that have some ink.
            int left = ink.Min(p => p.X), top = ink.Min(p => p.Y);
            return new Rectangle(left, top, ink.Max(p => p.X) - left + 1, ink.Max(p => p.Y) - top + 1);
        }

        static Result Decode(Bitmap bmp)
        {
            var reader = new BarcodeReader();
            reader.Options.TryHarder = true;
            // The reader only looks for the formats the tests expect, and TryHarder gives it more
            // chances to find them.
            reader.Options.PossibleFormats = new List<BarcodeFormat> {
                BarcodeFormat.EAN_13, BarcodeFormat.CODE_128, BarcodeFormat.CODABAR, BarcodeFormat.CODE_39,
                BarcodeFormat.DATA_MATRIX, BarcodeFormat.MSI, BarcodeFormat.PDF_417, BarcodeFormat.QR_CODE };
            return reader.Decode(bmp);
        }

        static Bitmap RedBlue()
        {
            var img = new Bitmap(40, 20);
            using (var g = Graphics.FromImage(img))
            {
                g.Clear(Color.Red);
                // Red on the left half and blue on the right, so the image's direction can still
                // be read after it is turned.
                g.FillRectangle(Brushes.Blue, 20, 0, 20, 20);
            }
            return img;
        }

        [Fact]
        public void LabelRender_gives_one_white_bitmap_per_row_at_scale()
        {
            var labels = Render(Code128, "'0':['ROW-A','ROW-B']");
            Assert.Equal(new[] { "ROW-A", "ROW-B" }, labels.Select(l => Decode(l).Text));
            foreach (var label in labels)
            {
                Assert.Equal(new Size(400, 120), label.Size);
                // The bottom-right corner lies outside the barcode, so it shows the white
                // background.
                Assert.Equal(Color.White.ToArgb(), label.GetPixel(399, 119).ToArgb());
            }
        }

        [Fact]
        public void Rows_follow_the_longest_column_and_short_empty_or_missing_columns_fill_in()
        {
            var labels = Render(
                "{'type':'barcode','l':0,'t':0,'a':0,'w':100,'h':30,'et':'code128'}," +
                "{'type':'barcode','l':100,'t':0,'a':0,'w':100,'h':30,'et':'code128'}," +
                "{'type':'text','l':0,'t':40,'a':0,'h':20,'fs':20}," +
                "{'type':'text','l':0,'t':40,'a':0,'h':20,'fs':20}," +
                "{'type':'barcode','l':0,'t':60,'a':0,'w':200,'h':30,'et':'code128'}",
                "'0':['A1','B2','C3'],'1':['X9'],'2':[],'4':'S5'", 200, 90);
            // Column '0' has three values, which sets the row count; column '1' has only X9, which
            // is still drawn on row 2, and the scalar '4':'S5' is used as a value for every row.
            Assert.Equal(3, labels.Count);
            Bitmap last = labels[2];
            Assert.Equal("C3", Decode(last.Clone(new Rectangle(0, 0, 200, 60), last.PixelFormat)).Text);
            Assert.Equal("X9", Decode(last.Clone(new Rectangle(200, 0, 200, 60), last.PixelFormat)).Text);
            Assert.Equal("S5", Decode(last.Clone(new Rectangle(0, 120, 400, 60), last.PixelFormat)).Text);
            // The text elements sit at t 40 with h 20, which is y 80 to 119 after scaling; no ink
            // from 70 down shows that an empty list ('2') and a missing key ('3') draw nothing.
            Assert.Equal(0, Dark(last, 0, 70, 400, 50));
        }

        [Fact]
        public void Text_element_draws_its_value_in_black_at_its_scaled_place()
        {
            Bitmap label = Text("", "Hello");
            Assert.Contains(Ink(label), p => label.GetPixel(p.X, p.Y).R < 60);
            Rectangle extent = Extent(label);
            Assert.InRange(extent.Left, 100, 110);
            Assert.InRange(extent.Top, 100, 110);
            // A text height of 13 to 15 pixels fits one line of "Hello" at font size 20.
            Assert.InRange(extent.Height, 13, 15);
        }

        [Fact]
        public void Text_takes_bold_italic_and_family_and_wraps_and_clips_in_its_box()
        {
            Bitmap regular = Text("", "Hello");
            Assert.True(Ink(Text(",'b':true", "Hello")).Count > Ink(regular).Count);
            Assert.NotEqual(Ink(regular), Ink(Text(",'it':true", "Hello")));
            Assert.NotEqual(Ink(regular), Ink(Text(",'ff':'DejaVu Serif'", "Hello")));
            // The box runs from (100,100) to the label's right edge, 40 pixels high.
            Bitmap wrapped = Text("", string.Join(" ", Enumerable.Repeat("wrap", 60)));
            // The second line of the box, y 120 to 139, gets ink only if the long text wraps.
            Assert.True(Dark(wrapped, 100, 120, 300, 20) > 0);
            // All ink falls inside the box, so text beyond its height is clipped.
            Assert.Equal(Ink(wrapped).Count, Dark(wrapped, 100, 100, 300, 40));
        }

        [Fact]
        public void Line_element_draws_a_black_line_of_its_scaled_length_and_thickness()
        {
            // The scaled line starts at x 20, is 60 long and 4 thick, and its top value 20 becomes
            // y 40.
            Bitmap label = Render("{'type':'line','l':10,'t':20,'a':0,'w':30,'s':4}", "'0':['']", 100, 60)[0];
            Assert.Equal(Color.Black.ToArgb(), label.GetPixel(50, 40).ToArgb());
            // The thickness straddles y 40 (rows 38 to 41), so 't' marks the line's centre, not
            // its top.
            Assert.Equal(new Rectangle(20, 38, 60, 4), Extent(label));
        }

        [Fact]
        public void Barcode_element_encodes_its_value()
        {
            Result result = Decode(Render(Code128, "'0':['SOLDA-42']")[0]);
            Assert.Equal(BarcodeFormat.CODE_128, result.BarcodeFormat);
            Assert.Equal("SOLDA-42", result.Text);
        }

        [Theory]
        [InlineData("EAN13", "4006381333931", BarcodeFormat.EAN_13)]
        [InlineData("Codabar", "4006381333931", BarcodeFormat.CODABAR)]
        [InlineData("CODE39", "4006381333931", BarcodeFormat.CODE_39)]
        [InlineData("DataMatrix", "4006381333931", BarcodeFormat.DATA_MATRIX)]
        [InlineData("MSI", "4006381333931", BarcodeFormat.MSI)]
        [InlineData("Pdf417", "4006381333931", BarcodeFormat.PDF_417)]
        [InlineData("QRCode", "4006381333931", BarcodeFormat.QR_CODE)]
        [InlineData("nosuch", "4006381333931", BarcodeFormat.QR_CODE)]
        [InlineData("ean13", "12", BarcodeFormat.EAN_13, "1234567890128")]
        [InlineData("code128", "中文", BarcodeFormat.CODE_128, "123456789012")]
        public void Barcode_format_names_in_any_case_unknown_as_qr_and_rejected_text_as_fallback(
            string et, string value, BarcodeFormat format, string decoded = null)
        {
            // Replacing "code128" changes only the barcode type; names are matched in any case,
            // and "nosuch" comes out as a QR code.
            Result result = Decode(Render(Code128.Replace("code128", et), "'0':['" + value + "']")[0]);
            Assert.Equal(format, result.BarcodeFormat);
            // When decoded is null the value itself is expected; "12" is not valid EAN-13 and
            // Chinese text is not valid Code 128, so the fallback values come back instead.
            Assert.Equal(decoded ?? value, result.Text);
        }

        [Fact]
        public void DrawImage_paints_the_image_into_its_box()
        {
            var board = new DrawingBoard(new Size(100, 60));
            // Board coordinates are in pixels with no scaling.
            board.drawImage(RedBlue(), new Point(10, 10), new Size(40, 20), 0);
            Bitmap bmp = board.getBitmap();
            Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(12, 20).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), bmp.GetPixel(48, 20).ToArgb());
            Assert.Equal(new Rectangle(10, 10, 40, 20), Extent(bmp));
        }

        [Fact]
        public void Images_lines_and_text_turn_about_their_own_centres()
        {
            var board = new DrawingBoard(new Size(100, 60));
            board.drawImage(RedBlue(), new Point(10, 10), new Size(40, 20), 90);
            Bitmap bmp = board.getBitmap();
            // The box centre is (30,20); turned by 90 degrees it becomes the 20x40 box at (20,0),
            // with red on top and blue below, so the turn is clockwise on screen.
            Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(30, 2).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), bmp.GetPixel(30, 38).ToArgb());
            Assert.Equal(new Rectangle(20, 0, 20, 40), Extent(bmp));

            Bitmap line = Render("{'type':'line','l':10,'t':20,'a':90,'w':30,'s':4}", "'0':['']", 100, 60)[0];
            // The unturned line covers (20,38,60,4) about the centre (50,40); turned, it becomes 4
            // wide and 60 high about the same point.
            Assert.Equal(new Rectangle(48, 10, 4, 60), Extent(line));

            Rectangle flat = Extent(Text("", "HelloWorld")), turned = Extent(Text(",'a':90", "HelloWorld"));
            // Turned text is as tall as the flat text is wide, give or take 3 pixels, and the
            // centres agree within 8.
            Assert.InRange(turned.Height, flat.Width - 3, flat.Width + 3);
            Assert.InRange(turned.Left + turned.Width / 2, flat.Left + flat.Width / 2 - 8, flat.Left + flat.Width / 2 + 8);
            Assert.InRange(turned.Top + turned.Height / 2, flat.Top + flat.Height / 2 - 8, flat.Top + flat.Height / 2 + 8);
        }

        [Fact]
        public void ExportBitmap_saves_the_board_as_milliseconds_bmp_in_the_working_directory()
        {
            var board = new DrawingBoard(new Size(40, 30));
            board.drawLine(new Point(0, 10), 40, 4, 0, DashStyle.Solid);
            // A fresh temporary directory makes the single saved file easy to find.
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            string old = Environment.CurrentDirectory;
            long before = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            try
            {
                // exportBitmap writes into the process's current directory, so it is switched here
                // and restored in finally even if the export throws.
                Environment.CurrentDirectory = dir;
                board.exportBitmap();
            }
            finally
            {
                Environment.CurrentDirectory = old;
            }
            long after = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            string file = Assert.Single(Directory.GetFiles(dir));
            Assert.Equal(".bmp", Path.GetExtension(file));
            // The file name is Unix time in milliseconds, taken between the two clock readings,
            // with one millisecond of slack.
            Assert.InRange(long.Parse(Path.GetFileNameWithoutExtension(file)), before, after + 1);
            using (var saved = new Bitmap(file))
            {
                Assert.Equal(Color.Black.ToArgb(), saved.GetPixel(20, 10).ToArgb());
                Assert.Equal(Color.White.ToArgb(), saved.GetPixel(20, 25).ToArgb());
            }
            // The using block has already disposed the loaded bitmap, which releases the file
            // before the directory is removed.
            Directory.Delete(dir, true);
        }

        [Fact]
        public void CleanBoard_gives_a_fresh_white_board_and_the_handed_out_bitmap_keeps_its_drawing()
        {
            var board = new DrawingBoard(new Size(40, 30));
            board.drawLine(new Point(0, 10), 40, 4, 0, DashStyle.Solid);
            Bitmap drawn = board.getBitmap();
            board.cleanBoard();
            Assert.Equal(Color.White.ToArgb(), board.getBitmap().GetPixel(20, 10).ToArgb());
            board.drawLine(new Point(0, 20), 40, 4, 0, DashStyle.Solid);
            // The bitmap handed out before cleanBoard keeps only the first line, rows 8 to 11, and
            // gets neither the clearing nor the later line.
            Assert.Equal(new Rectangle(0, 8, 40, 4), Extent(drawn));
            // After cleaning, the board shows only the new line at rows 18 to 21.
            Assert.Equal(new Rectangle(0, 18, 40, 4), Extent(board.getBitmap()));
        }
    }
}
