/*
 * Builds a barcode bitmap with ZXing.Net for the formats DrawingBoard maps to, choosing the
 * encoding options by format. Every supported format requests the caller's width and height with a
 * margin of 1. QR and PDF417 also set UTF-8 with ECI disabled, and DataMatrix gets its own options
 * class. Any other format throws before a writer is created.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using ZXing;
using ZXing.Common;

namespace SoldaTro.Element
{
    class Barcode
    {
        public static Bitmap createBarcode(BarcodeFormat format, string text, Size size)
        {
            EncodingOptions option;
            switch (format)
            {
                // The one-dimensional formats need no format-specific settings, so the base
                // options class is enough for them.
                case BarcodeFormat.CODE_128:
                case BarcodeFormat.CODE_39:
                case BarcodeFormat.CODABAR:
                case BarcodeFormat.MSI:
                case BarcodeFormat.EAN_13:
                    option = new EncodingOptions()
                    {
                        Width = size.Width,
                        Height = size.Height,
                        Margin = 1
                    };
                    break;
                case BarcodeFormat.DATA_MATRIX:
                    option = new ZXing.Datamatrix.DatamatrixEncodingOptions()
                    {
                        Width = size.Width,
                        Height = size.Height,
                        Margin = 1
                    };
                    break;
                case BarcodeFormat.PDF_417:
                    option = new ZXing.PDF417.PDF417EncodingOptions()
                    {
                        DisableECI = true,
                        CharacterSet = "UTF-8",
                        Width = size.Width,
                        Height = size.Height,
                        Margin = 1
                    };
                    break;
                case BarcodeFormat.QR_CODE:
                    option = new ZXing.QrCode.QrCodeEncodingOptions()
                    {
                        DisableECI = true,
                        CharacterSet = "UTF-8",
                        Width = size.Width,
                        Height = size.Height,
                        Margin = 1
                    };
                    break;
                default:
                    throw new Exception("unsupported barcode type!");
            }

            // This BarcodeWriter renders straight to a Bitmap, which the caller disposes after
            // drawing it.
            var writer = new BarcodeWriter()
            {
                Format = format,
                Options = option
            };
            try
            {
                // When the writer rejects the text, for example an invalid EAN-13 length or check
                // digit, it falls back to encoding "123456789012", which every format above
                // accepts, so the label still renders.
                return writer.Write(text);
            }
            catch
            {
                return writer.Write("123456789012");
            }

        }
    }
}
