/*
 * Edits one Korisnici record in a popup: a new record (parameterless constructor) or one loaded by
 * uID through this control's own KorisniciData. The record's KorisniciOvlascenja collection holds
 * its assigned privileges. DostupnePrivilegije lists all privileges minus the assigned ones and is
 * rebuilt whenever Korisnik is set or an assignment is added or removed. Confirming validates the
 * name, the login and, when password entry is active, the two password boxes. It then adds a new
 * record, saves through the same KorisniciData and raises ClosingSignal. After that signal the
 * host disposes this control, which disposes kd.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Media3D;
using BasicUtils.Interfaces;
using MSWData;
using System.Collections.ObjectModel;
using System.Runtime.Remoting.Messaging;
using MSWData.KorisniciValidation;

namespace SupervisorDashboards.Odrzavanje.Korisnici
{
    /// <summary>
    /// Interaction logic for KorisniciDetail.xaml
    /// </summary>
    /// 

    public partial class KorisniciDetail : UserControl, IDisposable, ISignalClosing
    {

        private bool disposedValue;
        /// <summary>
        /// Set by the constructor; when true, Potvrdi adds the record to kd before saving; when
        /// false, it relies on the record having come from kd.GetKorisnikByUID.
        /// </summary>
        public bool noviKorisnik;
        public event EventHandler ClosingSignal;

        #region Properties

        /// <summary>
        /// OnKorisnikChanged rebuilds the available list on every assignment of Korisnik, including
        /// the one each constructor makes.
        /// </summary>
        public static readonly DependencyProperty KorisnikProperty =
            DependencyProperty.Register("Korisnik", typeof(MSWData.Korisnici), typeof(KorisniciDetail),
                new PropertyMetadata(OnKorisnikChanged));

        public MSWData.Korisnici Korisnik
        {
            get => (MSWData.Korisnici)this.GetValue(KorisnikProperty);
            set => this.SetValue(KorisnikProperty, value);
        }

        public static readonly DependencyProperty DostupnePrivilegijeProperty =
            DependencyProperty.Register("DostupnePrivilegije", typeof(ObservableCollection<KorisniciPrivilegije>), typeof(KorisniciDetail));

        public ObservableCollection<KorisniciPrivilegije> DostupnePrivilegije
        {
            get => (ObservableCollection<KorisniciPrivilegije>)this.GetValue(DostupnePrivilegijeProperty);
            set => this.SetValue(DostupnePrivilegijeProperty, value);
        }

        public static readonly DependencyProperty DodelaEnabledProperty =
            DependencyProperty.Register("DodelaEnabled", typeof(bool), typeof(KorisniciDetail));

        public bool DodelaEnabled
        {
            get => (bool)this.GetValue(DodelaEnabledProperty);
            set => this.SetValue(DodelaEnabledProperty, value);
        }

        public static readonly DependencyProperty OpozivEnabledProperty =
            DependencyProperty.Register("OpozivEnabled", typeof(bool), typeof(KorisniciDetail));

        public bool OpozivEnabled
        {
            get => (bool)this.GetValue(OpozivEnabledProperty);
            set => this.SetValue(OpozivEnabledProperty, value);
        }

        public static readonly DependencyProperty PasswordSetActiveProperty =
            DependencyProperty.Register("PasswordSetActive", typeof(bool), typeof(KorisniciDetail));

        public bool PasswordSetActive
        {
            get => (bool)this.GetValue(PasswordSetActiveProperty);
            set => this.SetValue(PasswordSetActiveProperty, value);
        }

        public static readonly DependencyProperty StatusMessageProperty =
            DependencyProperty.Register("StatusMessage", typeof(string), typeof(KorisniciDetail));

        public string StatusMessage
        {
            get => (string)this.GetValue(StatusMessageProperty);
            set => this.SetValue(StatusMessageProperty, value);
        }

        #endregion Properties



        private KorisniciData kd;

        public KorisniciDetail()
        {
            noviKorisnik = true;
            InitializeComponent();

            // DostupnePrivilegije and kd are created before Korisnik is set, because that
            // assignment runs UcitajDostupnePrivilegije, which clears the collection and queries
            // kd.
            DostupnePrivilegije = new ObservableCollection<KorisniciPrivilegije>();
            kd = new KorisniciData();
            Korisnik = new MSWData.Korisnici();
            // Must follow InitializeComponent because it clears the password boxes declared in
            // XAML; a new record always starts with password entry active.
            ActivatePasswordEdit();
            StatusMessage = null;
        }

        public KorisniciDetail(int uID)
        {
            noviKorisnik = false;
            // Password entry stays off for an existing record until PasswordSet_OnClick turns it
            // on, so a save without that leaves the stored password untouched.
            PasswordSetActive = false;
            InitializeComponent();
            DostupnePrivilegije = new ObservableCollection<KorisniciPrivilegije>();
            kd = new KorisniciData();
            // If this returns null, UcitajDostupnePrivilegije skips the lookup and leaves
            // DostupnePrivilegije empty.
            Korisnik = kd.GetKorisnikByUID(uID);
            StatusMessage = null;
        }

        private static void OnKorisnikChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((KorisniciDetail)d).UcitajDostupnePrivilegije();
        }

        /// <summary>
        /// Example: if kd returns privileges A, B and C and the record holds B, the list becomes A
        /// and C. Assigned privileges are matched by privID through each assignment's
        /// KorisniciPrivilegije, not by object identity.
        /// </summary>
        private void UcitajDostupnePrivilegije()
        {
            DostupnePrivilegije.Clear();

            if (Korisnik != null)
            {
                foreach (KorisniciPrivilegije priv in kd.LoadDostupnePrivilegije())
                {
                    if (!Korisnik.KorisniciOvlascenja.Select(i => i.KorisniciPrivilegije.privID).Contains(priv.privID))
                        DostupnePrivilegije.Add(priv);
                }
            }


        }


        /// <summary>
        /// Skips privileges whose privID the record already holds, so assigning one twice only
        /// refreshes the lists. A new assignment is active and stamped with the current time.
        /// Nothing is stored until Potvrdi saves.
        /// </summary>
        private void Dodeli()
        {
            if (lb_dostupno.SelectedItem != null)
            {
                KorisniciPrivilegije priv = (KorisniciPrivilegije)lb_dostupno.SelectedItem;
                if (!Korisnik.KorisniciOvlascenja.Select(i => i.privID).Contains(priv.privID))
                {
                    Korisnik.KorisniciOvlascenja.Add(
                        new KorisniciOvlascenja
                            { KorisniciPrivilegije = priv, aktivan = true, tpostavljanja = DateTime.Now });
                }

                UcitajDostupnePrivilegije();
            }
        }

        /// <summary>
        /// Removes the assignment only from the record's in-memory collection; refreshing the lists
        /// makes that privilege selectable again.
        /// </summary>
        private void Opozovi()
        {
            if (lb_dodeljeno.SelectedItem != null)
            {
                KorisniciOvlascenja kOv = (KorisniciOvlascenja)lb_dodeljeno.SelectedItem;
                if (kOv != null)
                {
                    Korisnik.KorisniciOvlascenja.Remove(kOv);
                }

                UcitajDostupnePrivilegije();
            }
        }

        /// <summary>
        /// Raises ClosingSignal without calling SaveData.
        /// </summary>
        private void Otkazi()
        {
            ClosingSignal?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// The password is set only after validation passes and before the record is added and
        /// saved; ClosingSignal fires only after a successful save, so a failed save keeps the
        /// dialog open.
        /// </summary>
        private void Potvrdi()
        {
            if (ValidateData())
            {
                if (PasswordSetActive)
                {
                    Korisnik.SetPassword(txtp_lozinka1.Password);
                }

                if (noviKorisnik)
                {
                    kd.DodajKorisnika(Korisnik);
                }

                try
                {
                    kd.SaveData();
                }
                catch (Exception exc)
                {
                    // The dialog stays open with the message, so the user can correct and save again.
                    StatusMessage = $"Došlo je do problema prilikom čuvanja korisnika. \n\r{BasicUtils.ExceptionProcessing.ExtractMessage(exc)}";
                    return;
                }
               
                ClosingSignal?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Every validator runs before the result is decided, so one message lists all the problems
        /// found, not just the first.
        /// </summary>
        private bool ValidateData()
        {
            List<string> errs = new List<string>();

            GeneralValidator validator = new GeneralValidator {NazivPolja = "Ime"};
            if (!validator.Validate(Korisnik.ime))
            {
                errs.AddRange(validator.Errors);
            }

            validator = new GeneralValidator {NazivPolja = "Login"};
            if (!validator.Validate(Korisnik.login))
            {
                errs.AddRange(validator.Errors);
            }

            if (PasswordSetActive)
            {
                PasswordValidator passValidator = new PasswordValidator();
                if (!passValidator.Validate(txtp_lozinka1.Password, txtp_lozinka2.Password))
                {
                    errs.AddRange(passValidator.Errors);
                }
            }

            // Starting from null works because string concatenation treats null as empty; each
            // error line, the last included, ends with a newline, and with no errors the earlier
            // message is cleared.
            StatusMessage = null;
            foreach (string err in errs)
            {
                StatusMessage += err + "\n";
            }

            

            return errs.Count == 0;
        }

        private void ActivatePasswordEdit()
        {
            PasswordSetActive = true;
            txtp_lozinka1.Clear();
            txtp_lozinka2.Clear();
        }

        private void SetDodelaEnabled(bool enable)
        {
            DodelaEnabled = enable;
        }

        private void SetOpozivEnabled(bool enable)
        {
            OpozivEnabled = enable;
        }

        /// <summary>
        /// Errors from assigning or revoking are shown in StatusMessage instead of being thrown, so
        /// the dialog stays usable.
        /// </summary>
        private void Dodeli_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Dodeli();
            }
            catch (Exception exc)
            {
                StatusMessage = $"Došlo je do problema prilikom učitavanja privilegija. \n\r{exc.Message}";
            }
        }

        private void Opozovi_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Opozovi();
            }
            catch (Exception exc)
            {
                StatusMessage = $"Došlo je do problema prilikom učitavanja privilegija. \n\r{exc.Message}";
            }
        }

        private void Otkazi_Click(object sender, RoutedEventArgs e)
        {
            Otkazi();
        }

        private void Potvrdi_Click(object sender, RoutedEventArgs e)
        {
            Potvrdi();
        }

        private void PasswordSet_OnClick(object sender, RoutedEventArgs e)
        {
            ActivatePasswordEdit();
        }

        /// <summary>
        /// DodelaEnabled follows whether the sending list has any selected item;
        /// Dodeljeno_SelectionChanged does the same for OpozivEnabled.
        /// </summary>
        private void Dostupno_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetDodelaEnabled(((ListView)sender).SelectedItems.Count > 0);
        }

        private void Dodeljeno_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetOpozivEnabled(((ListView)sender).SelectedItems.Count > 0);
        }

        /// <summary>
        /// disposedValue turns repeated calls into no-ops, and kd is disposed and released only on
        /// the Dispose() path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    kd?.Dispose();
                    kd = null;
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
