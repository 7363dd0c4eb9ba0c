/*
 * Shows a PDF_417 barcode that encodes a record's login and pass joined by "|", and can print that
 * record through AutologinStub on Preferences.labelPrinter. The uID given to the constructor is
 * used when the control loads: LoadBarkod fetches the record through a short-lived KorisniciData,
 * renders the code into a PNG-based BitmapSource for binding and puts ime into Korisnik. The Close
 * button raises ClosingSignal so the host popup can close and dispose this control. Errors are
 * reported in StatusMessage rather than thrown.
 */
using MSWBasicUtils;
using MSWData;
using MSWReports.Prijem;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;


namespace SupervisorDashboards.Odrzavanje.Korisnici
{
    /// <summary>
    /// Interaction logic for KorisnikBarkod.xaml
    /// </summary>
    public partial class KorisnikBarkod : UserControl, BasicUtils.Interfaces.ISignalClosing, IDisposable
    {
        #region Public Events

        public event EventHandler ClosingSignal;

        #endregion Public Events


        #region Properties 
        public string Korisnik
        {
            get => (string)this.GetValue(KorisnikProperty);
            set => this.SetValue(KorisnikProperty, value);
        }

        public string StatusMessage
        {
            get => (string)this.GetValue(StatusMessageProperty);
            set => this.SetValue(StatusMessageProperty, value);
        }


        public BitmapSource BarcodeImage
        {
            get => (BitmapSource)this.GetValue(BarcodeImageProperty);
            set => this.SetValue(BarcodeImageProperty, value);
        }



        public static DependencyProperty KorisnikProperty =
            DependencyProperty.Register("Korisnik", typeof(string), typeof(KorisnikBarkod));
        public static DependencyProperty StatusMessageProperty =
            DependencyProperty.Register("StatusMessage", typeof(string), typeof(KorisnikBarkod));
        public static DependencyProperty BarcodeImageProperty =
            DependencyProperty.Register("BarcodeImage", typeof(BitmapSource), typeof(KorisnikBarkod));

        #endregion Properties

        #region Private Fields

        /// <summary>
        /// Null when the parameterless constructor is used, in which case LoadBarkod does nothing.
        /// </summary>
        private int? uID;

        #endregion Private Fields


        #region Public Constructors

        public KorisnikBarkod()
        {
            InitializeComponent();
        }

        public KorisnikBarkod(int uID)
        {
            InitializeComponent();
            this.uID = uID;
        }

        #endregion Public Constructors

        #region Private Methods

        private void PrintBarkod()
        {
            try
            {
                // Fetches the record again instead of reusing the one loaded for display, and
                // disposes the KorisniciData when printing returns or throws.
                using (KorisniciData kd = new KorisniciData())
                {
                    MSWData.Korisnici korisnik = kd.GetKorisnikByUID(this.uID.GetValueOrDefault());
                    AutologinStub stub = new AutologinStub();
                    stub.Print(korisnik, Preferences.labelPrinter);
                }
            }
            catch (Exception exc)
            {
                StatusMessage = $"Ne mogu da odštampam kod. {exc.Message}";
            }
        }

        /// <summary>
        /// Example: login "u1" and pass "p9" are encoded as "u1|p9". With no record found, the
        /// image and Korisnik are left unset and only StatusMessage changes.
        /// </summary>
        public void LoadBarkod()
        {
            try
            {
                if (this.uID != null)
                {
                    using (KorisniciData kd = new KorisniciData())
                    {
                        var usr = kd.GetKorisnikByUID((int) this.uID);

                        if (usr != null)
                        {
                            BarCodeCreator bcc = new BarCodeCreator(usr.login + "|" + usr.pass);
                            bcc.Format = ZXing.BarcodeFormat.PDF_417;
                            // PureBarcode makes ZXing render only the bar pattern, without the
                            // encoded text printed under it.
                            bcc.PureBarcode = true;
                            this.BarcodeImage = bcc.RenderToBitmapSource(ImageFormat.Png);
                            Korisnik = usr.ime;
                        }
                        else
                        {
                            StatusMessage = "Nije uspelo generisanje barkoda - korisnik nije pronađen u bazi podataka.";
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                StatusMessage = "Nije uspelo učitavanje barkoda. " + exc.Message;
            }
            
        }

        private void OnSignalClose()
        {
            ClosingSignal?.Invoke(this, new EventArgs());
        }



        #endregion Private Methods

        private void Close_OnClick(object sender, RoutedEventArgs e)
        {
            OnSignalClose();
        }

        private void Print_OnClick(object sender, RoutedEventArgs e)
        {
            PrintBarkod();
        }

        private void KorisnikBarkod_OnLoaded(object sender, RoutedEventArgs e)
        {
            LoadBarkod();
        }

        #region Dispose

        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
                    disposedValue = true;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion Dispose
    }
}
