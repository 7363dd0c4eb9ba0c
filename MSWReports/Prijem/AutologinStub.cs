/*
 * Prints one page per call: the user's name in bold Arial at the top left and, below it, a PDF417
 * image that encodes login and pass joined by a vertical bar. An empty printer name keeps the
 * system default printer. The barcode, font and document are disposed after Print returns, which
 * works because Print draws the page before returning.
 */
using System.Drawing;
using System.Drawing.Printing;
using MSWData;
using ZXing;
using ZXing.Common;

namespace MSWReports.Prijem
{
    /// <summary>
    /// Prints a user's autologin label: the name and the PDF417 code of login|pass.
    /// </summary>
    public class AutologinStub
    {
        public void Print(Korisnici korisnik, string printer)
        {
            var writer = new BarcodeWriter
            {
                Format = BarcodeFormat.PDF_417,
                Options = new EncodingOptions { Width = 360, Height = 120, PureBarcode = true, Margin = 2 }
            };

            using (var code = writer.Write(korisnik.login + "|" + korisnik.pass))
            using (var font = new Font("Arial", 12, FontStyle.Bold))
            using (var document = new PrintDocument())
            {
                if (!string.IsNullOrEmpty(printer))
                {
                    document.PrinterSettings.PrinterName = printer;
                }

                document.DocumentName = "Autologin " + korisnik.login;
                document.PrintPage += (s, e) =>
                {
                    e.Graphics.DrawString(korisnik.ime, font, Brushes.Black, 10, 10);
                    e.Graphics.DrawImage(code, 10, 40);
                };
                document.Print();
            }
        }
    }
}
