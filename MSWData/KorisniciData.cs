using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MSWData.DataFactories;

namespace MSWData
{
    /// <summary>
    /// Users and their privileges through one context for the object's lifetime, so that a user
    /// read here can be edited and saved here.
    /// </summary>
    public class KorisniciData : IDisposable
    {
        private MSWEntities context = ModelFactory.getMSWModel();

        public ObservableCollection<Korisnici> Lista { get; } = new ObservableCollection<Korisnici>();

        /// <summary>
        /// Refills Lista in place, sorted by name, with the users as they are in the database.
        /// </summary>
        public void LoadKorisnici()
        {
            var korisnici = context.Korisnici.OrderBy(k => k.ime).ToList();
            foreach (var k in korisnici)
            {
                context.Entry(k).Reload();
            }

            Lista.Clear();
            korisnici.ForEach(Lista.Add);
        }

        /// <summary>
        /// The tracked user, or null when there is none with that uID.
        /// </summary>
        public Korisnici GetKorisnikByUID(int uID)
        {
            return context.Korisnici.FirstOrDefault(k => k.uID == uID);
        }

        public IEnumerable<KorisniciPrivilegije> LoadDostupnePrivilegije()
        {
            return context.KorisniciPrivilegije.OrderBy(p => p.naziv).ToList();
        }

        public void DodajKorisnika(Korisnici korisnik)
        {
            context.Korisnici.Add(korisnik);
        }

        /// <summary>
        /// Deletes the user together with its privileges.
        /// </summary>
        public void ObrisiKorisnika(Korisnici korisnik)
        {
            context.KorisniciOvlascenja.RemoveRange(korisnik.KorisniciOvlascenja.ToList());
            context.Korisnici.Remove(korisnik);
            context.SaveChanges();
        }

        public void SaveData()
        {
            context.SaveChanges();
        }

        public void Dispose()
        {
            context?.Dispose();
            context = null;
        }
    }
}
