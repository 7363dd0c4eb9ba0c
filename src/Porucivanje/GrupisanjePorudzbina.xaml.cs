/*
 * Hosts the control where a supervisor picks one group name for a set of orders handed in by the
 * parent. The constructor copies the orders into ListaRedova and caches every group name from the
 * database, sorted by name, before the XAML is built. As the user types in the group box, each key
 * release looks up the first cached name that starts with the typed text and shows it as a hint,
 * and Enter copies that hint into NazivGrupe. The Odustani and Sacuvaj buttons only raise events,
 * so the parent reads NazivGrupe and does the actual work.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MSWData;
using MSWData.DataFactories;

namespace SupervisorDashboards.Porucivanje
{
	public partial class GrupisanjePorudzbina : UserControl
	{
        //ovakav model sluzi za binding u TextBox preko DependencyProperty
		#region  TextBox polja za binding
        public static readonly DependencyProperty NazivGrupeProperty = DependencyProperty.Register("NazivGrupe", typeof (string), typeof (GrupisanjePorudzbina));
		public string NazivGrupe
		{
			get { return (string) GetValue(NazivGrupeProperty); }
			set { SetValue(NazivGrupeProperty, value); }
		}

		public static readonly DependencyProperty GroupHintProperty = DependencyProperty.Register("GroupHint", typeof(string), typeof(GrupisanjePorudzbina));
		public string GroupHint
		{
			get { return (string) GetValue(GroupHintProperty); }
			set { SetValue(GroupHintProperty, value); }
		}
		#endregion

        /// <summary>
        /// Holds the orders shown in the control, filled only by LoadData.
        /// </summary>
        public static readonly DependencyProperty ListaRedovaProperty = DependencyProperty.Register("ListaRedova", typeof(ObservableCollection<PorudzbinaModel>), typeof(GrupisanjePorudzbina));
		public ObservableCollection<PorudzbinaModel> ListaRedova
		{
			get { return (ObservableCollection<PorudzbinaModel>) GetValue(ListaRedovaProperty); }
			set { SetValue(ListaRedovaProperty, value); }
		}

		/// <summary>
		/// Group names read once in LoadData, in database order by name, and used for every hint
		/// lookup.
		/// </summary>
		private List<string> groupCache;

        //objavljivanje eventa
        public event EventHandler Odustani;
		public event EventHandler Sacuvaj;

		/// <summary>
		/// LoadData runs before InitializeComponent, so the bound properties already hold rows and
		/// a group name when the XAML first reads them.
		/// </summary>
		public GrupisanjePorudzbina(List<PorudzbinaModel> lista)
		{
			LoadData(lista);
			InitializeComponent();
		}

		/// <summary>
		/// Returns whether the key was consumed, which the KeyUp handler copies into e.Handled.
		/// </summary>
		private bool CheckOrApplyHint(TextBox txtbox, Key key)
		{
			string txt = txtbox.Text;
			// The match ignores case and takes the first in sort order, so with "ab" typed and
			// cache ["Abc", "abd"], the hint is "Abc"; an empty box matches the first cached name.
			var hint = groupCache.FirstOrDefault(i => i.ToLower().StartsWith(txt.ToLower()));

            if (key == Key.Return || key == Key.Enter)
            {
                // With no match, Enter keeps the typed text and the current hint, but is still
                // reported as handled.
                if (hint != null) { GroupHint = null; NazivGrupe = hint; }
                return true;
            }

            // Any other key replaces the hint, clearing it to null when nothing matches.
            GroupHint = hint;
            return false;
		}

		private void LoadData(List<PorudzbinaModel> lista)
		{	
			// On the first call from the constructor the property has no value yet, so a
			// collection is created; a repeat call reuses and empties it.
			if (ListaRedova == null)
			{
				ListaRedova = new ObservableCollection<PorudzbinaModel>();
			}
			else
			{
                ListaRedova.Clear();
			}

			foreach (var r in lista)
			{
				ListaRedova.Add(r);
			}

            // The context is disposed right after the query, so only the name list stays in
            // memory.
            using(var dbmodel = ModelFactory.getMSWModel())
            {
                var q = dbmodel.PorudzbineGrupe.OrderBy(pg => pg.naziv).Select(pg => pg.naziv);
                groupCache = q.ToList();
            }

            //provera da li je naziv grupe vec izabran za svaki red koji je prebacen
			foreach (var r in ListaRedova)
			{
				// Keeps the first non-null group name met in row order; rows with no group leave
				// NazivGrupe null and the next row is tried.
				if (NazivGrupe == null)
				{
					NazivGrupe = r.pgrupaNaziv;
				}
			}
		}

		/// <summary>
		/// Emptying both values lets the user type a new name from scratch.
		/// </summary>
		private void ClearGroupField()
		{
			NazivGrupe = null;
			GroupHint = null;
		}
		
		private void OdustaniClick(object sender, RoutedEventArgs e) { OnOdustani(); }
		
        //dugme za menjanje grupe
        private void PrimeniClick(object sender, RoutedEventArgs e) { OnSacuvaj(); }
		
		//pokrece event Odustani sa nase kontrole. Ovaj event osluskuje parent user kontrola.
        private void OnOdustani() { Odustani?.Invoke(this, new EventArgs()); }

		//pokrece event Sacuvaj sa nase kontrole. Ovaj event osluskuje parent user kontrola.
        private void OnSacuvaj() { Sacuvaj?.Invoke(this, new EventArgs()); }

		/// <summary>
		/// The sender is cast to TextBox, so this handler must be attached only to a TextBox.
		/// </summary>
		private void UIElement_OnKeyUp(object sender, KeyEventArgs e) { e.Handled = CheckOrApplyHint((TextBox) sender, e.Key); }
		private void Btn_clear_OnClick(object sender, RoutedEventArgs e) { ClearGroupField(); }
	}
}
