/*
 * Edits customer records. Loading fills three observable collections (customers, language codes,
 * declaration types) from a fresh database model, and the grid binds to them. An edited cell flags
 * its row dirty and raises ChangesPending. Saving copies the four editable fields of dirty rows
 * onto the database entities and commits, either for every dirty row or for one row from its
 * button. Cancel simply reloads, and load and save failures are reported through StatusMessage
 * instead of being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using MSWData.DataFactories;
using MSWData;
using BasicUtils;
using System.Collections.ObjectModel;

namespace SupervisorDashboards.Odrzavanje.Kupci
{
	/// <summary>
	/// Interaction logic for KupciCTL.xaml
	/// </summary>
	public partial class KupciCTL : UserControl
	{

		/// <summary>
		/// Registered as dependency properties so the XAML can bind to the collections, the status
		/// text and the pending flag.
		/// </summary>
		public static readonly DependencyProperty KupciListProperty =
			DependencyProperty.Register("KupciList", typeof(ObservableCollection<KupciModel>), typeof(KupciCTL));

		public static readonly DependencyProperty DeklaracijeTipoviProperty =
			DependencyProperty.Register("DeklaracijeTipovi", typeof(ObservableCollection<DeklaracijeTipovi>), typeof(KupciCTL));

		public static readonly DependencyProperty KodoviJezikaProperty =
			DependencyProperty.Register("KodoviJezika", typeof(ObservableCollection<KodoviJezika>), typeof(KupciCTL));

		public static readonly DependencyProperty StatusMessageProperty =
			DependencyProperty.Register("StatusMessage", typeof(String), typeof(KupciCTL));

		public static readonly DependencyProperty ChangesPendingProperty =
			DependencyProperty.Register("ChangesPending", typeof(Boolean), typeof(KupciCTL));

		public ObservableCollection<KupciModel> KupciList
        {
			get { return (ObservableCollection<KupciModel>)GetValue(KupciListProperty); }
            set { SetValue(KupciListProperty, value); }
        }
		
		public ObservableCollection<DeklaracijeTipovi> DeklaracijeTipovi
        {
			get { return (ObservableCollection<DeklaracijeTipovi>)GetValue(DeklaracijeTipoviProperty); }
            set { SetValue(DeklaracijeTipoviProperty, value); }
        }
		
		public ObservableCollection<KodoviJezika> KodoviJezika
        {
			get { return (ObservableCollection<KodoviJezika>)GetValue(KodoviJezikaProperty); }
            set { SetValue(KodoviJezikaProperty, value); }
        }

		public String StatusMessage
        {
			get { return (String)GetValue(StatusMessageProperty); }
			set { SetValue(StatusMessageProperty, value); }
		}

		public Boolean ChangesPending
        {
			get { return (Boolean)GetValue(ChangesPendingProperty); }
			set { SetValue(ChangesPendingProperty, value); }
		}

		/// <summary>
		/// The collections are created before InitializeComponent so the bindings set up there find
		/// existing instances. LoadData later clears and refills these same instances and never
		/// replaces them.
		/// </summary>
		public KupciCTL()
		{
			KupciList = new ObservableCollection<KupciModel>();
			KodoviJezika = new ObservableCollection<KodoviJezika>();
			DeklaracijeTipovi = new ObservableCollection<DeklaracijeTipovi>();

			InitializeComponent();
		}

		private void KupciCTL_OnLoaded(Object sender, RoutedEventArgs e)
        {
			LoadData();
        }
		
		/// <summary>
		/// Runs on load and on cancel. Every collection is cleared first, so a failure part-way
		/// leaves them empty or partly filled.
		/// </summary>
		private void LoadData()
        {
            try
            {
                KupciList.Clear();
                KodoviJezika.Clear();
                DeklaracijeTipovi.Clear();
                using (MSWEntities mswMdl = ModelFactory.getMSWModel())
                {
                    // The queries are materialized inside the using block, before the model is
                    // disposed. Customers are sorted by name, languages by code and declaration
                    // types by name.
                    var kupci = mswMdl.Kupci.OrderBy(i => i.imeKupca).ToList();

                    var kodoviJezika = mswMdl.KodoviJezika.OrderBy(i => i.kodJezika).ToList();
					
					mswMdl.DeklaracijeTipovi.OrderBy(i => i.naziv).ToList().ForEach(el => { DeklaracijeTipovi.Add(el); });
                    kodoviJezika.ForEach(el => { KodoviJezika.Add(el); });

                    // Each entity becomes a KupciModel through an explicit cast, and KupciModel
                    // carries the isDataDirty flag that saving relies on.
                    kupci.ForEach(el => { KupciList.Add((KupciModel)el); });
                }

				// This line is reached only after a successful load, so a freshly loaded list
				// never reports pending changes; on failure the previous value stays.
				ChangesPending = false;
            }
            catch (Exception ex)
            {
                StatusMessage = "Došlo je do problema prilikom učitavanja podataka iz baze. "
                    + ExceptionProcessing.ExtractMessage(ex);
            }
        }

		private void SaveData()
        {
            try
            {
				// Only dirty rows are keyed by kupacID. Two rows with the same ID make
				// ToDictionary throw, and then nothing is saved and the error goes to the status
				// message.
				Dictionary<Int32, KupciModel> lkup = KupciList.Where(i => i.isDataDirty).ToDictionary(i => i.kupacID, i => i);

				using (MSWEntities mswMdl = ModelFactory.getMSWModel())
                {
                    KupciModel kp = null;

                    if (lkup.Any())
                    {
                        // The key set acts as a filter, so only database records that match a
                        // dirty row are loaded and updated. A dirty row with no matching record is
                        // not written.
                        foreach (var item in mswMdl.Kupci.Where(i => lkup.Keys.Contains(i.kupacID)))
                        {
                            kp = lkup[item.kupacID];

							item.deklTipID = kp.deklTipID;
							item.imeKupca = kp.imeKupca;
							item.kodJID = kp.kodJID;
							item.lockUpdates = kp.lockUpdates;
                        }

                        mswMdl.SaveChanges();
                    }
                }

                // The flags are cleared only after SaveChanges returns. If it throws, the catch
                // skips this line and every row stays dirty for a retry.
                lkup?.Values.ToList().ForEach(el => { el.isDataDirty = false; });

				ChangesPending = KupciList.Any(i => i.isDataDirty);
            }
            catch (Exception ex)
            {
                StatusMessage = "Došlo je do problema prilikom čuvanja podataka u bazu. "
                    + ExceptionProcessing.ExtractMessage(ex);
            }
        }

        /// <summary>
        /// Single-row save used by the per-row button. It writes the same four fields as the bulk
        /// save, for one customer looked up by ID.
        /// </summary>
        private void SaveData(KupciModel kupac)
        {
            try
            {
                using (MSWEntities mswMdl = ModelFactory.getMSWModel())
                {
                    var kp = mswMdl.Kupci.Where(i => i.kupacID == kupac.kupacID).FirstOrDefault();
                    // With no matching record nothing is written, yet the row is still marked
                    // clean below.
                    if (kp != null)
                    {
						kp.deklTipID = kupac.deklTipID;
						kp.imeKupca = kupac.imeKupca;
						kp.kodJID = kupac.kodJID;
						kp.lockUpdates = kupac.lockUpdates;
						
						mswMdl.SaveChanges();
                    }
                }

                kupac.isDataDirty = false;
				ChangesPending = KupciList.Any(i => i.isDataDirty);
            }
            catch (Exception ex)
            {
                StatusMessage = "Došlo je do problema prilikom čuvanja podataka u bazu. "
                    + ExceptionProcessing.ExtractMessage(ex);
            }
        }

        /// <summary>
        /// Called after a binding writes a cell value back to its item. It assumes the grid's
        /// current item is a KupciModel and marks that row for the next save.
        /// </summary>
        private void ProcessCellChanged()
        {
            ((KupciModel)dgv_main.CurrentItem).isDataDirty = true;
            
			ChangesPending = true;
        }

        #region Static routed commands 
        #endregion Static routed commands

        #region Event Handlers

        private void Dgv_main_OnSourceUpdated(Object sender, DataTransferEventArgs e)
        {
            ProcessCellChanged();
        }

        /// <summary>
        /// Cancel discards unsaved edits by reloading everything from the database.
        /// </summary>
        private void Otkazi_OnClick(Object sender, RoutedEventArgs e)
        {
            LoadData();
        }

        private void Sacuvaj_OnClick(Object sender, RoutedEventArgs e)
        {
            SaveData();
        }

        /// <summary>
        /// The clicked button's Tag must hold the row's KupciModel; a failed cast is caught here
        /// and shown in the status message.
        /// </summary>
        private void SacuvajItemOnClick(Object sender, RoutedEventArgs e)
        {
            try
            {
                SaveData((KupciModel)((Button)sender).Tag);
            }
            catch (Exception ex)
            {
                StatusMessage = ExceptionProcessing.ExtractMessage(ex);
            }
        }
        #endregion Event Handlers
    }
}
