/*
 * Tests user storage through KorisniciData and the two field validators. Each data test first
 * inserts privileges 1 and 2. It then adds user marko with the chosen privileges through the same
 * KorisniciData that loaded them, and reopens the data in new contexts to check what reached the
 * database.
 */
using System;
using System.Linq;
using MSWData;
using MSWData.KorisniciValidation;
using Xunit;

namespace SupervisorDashboards.Tests
{
    public class KorisniciTests : Baza
    {
        private static void UnesiPrivilegije()
        {
            using (var ent = Model())
            {
                ent.KorisniciPrivilegije.Add(new KorisniciPrivilegije { privID = 1, naziv = "Prijem" });
                ent.KorisniciPrivilegije.Add(new KorisniciPrivilegije { privID = 2, naziv = "Isporuka" });
                ent.SaveChanges();
            }
        }

        private static short DodajKorisnikaSaPrivilegijama(params short[] privilegije)
        {
            using (var kd = new KorisniciData())
            {
                var korisnik = new Korisnici { ime = "Marko", login = "marko" };
                // Only privileges whose privID is among the arguments are attached; IDs that are
                // not present are skipped.
                foreach (var priv in kd.LoadDostupnePrivilegije().Where(p => privilegije.Contains(p.privID)))
                {
                    korisnik.KorisniciOvlascenja.Add(new KorisniciOvlascenja
                        { KorisniciPrivilegije = priv, aktivan = true, tpostavljanja = DateTime.Now });
                }
                korisnik.SetPassword("tajna");
                kd.DodajKorisnika(korisnik);
                kd.SaveData();
                // uID is filled in by the save, because the key is an identity column.
                return korisnik.uID;
            }
        }

        [Fact]
        public void NoviKorisnikSeCuvaSaPrivilegijom()
        {
            UnesiPrivilegije();
            var uID = DodajKorisnikaSaPrivilegijama(2);

            using (var kd = new KorisniciData())
            {
                var korisnik = kd.GetKorisnikByUID(uID);
                Assert.Equal("marko", korisnik.login);
                Assert.Equal("tajna", korisnik.pass);
                // Only the requested privilege 2, named Isporuka, is attached.
                Assert.Equal(new[] { "Isporuka" }, korisnik.KorisniciOvlascenja.Select(o => o.KorisniciPrivilegije.naziv));

                kd.LoadKorisnici();
                Assert.Equal(new[] { "Marko" }, kd.Lista.Select(k => k.ime));
            }
        }

        [Fact]
        public void OpozvanaPrivilegijaSeBriseNaCuvanju()
        {
            UnesiPrivilegije();
            var uID = DodajKorisnikaSaPrivilegijama(1, 2);

            using (var kd = new KorisniciData())
            {
                var korisnik = kd.GetKorisnikByUID(uID);
                // Revoking is only a removal from the collection; the save must turn it into a
                // delete of that row.
                korisnik.KorisniciOvlascenja.Remove(korisnik.KorisniciOvlascenja.Single(o => o.privID == 1));
                kd.SaveData();
            }

            using (var ent = Model())
            {
                Assert.Equal(new short[] { 2 }, ent.KorisniciOvlascenja.Select(o => o.privID).ToArray());
                // Both privilege rows remain, so revoking deleted the assignment and not the
                // privilege itself.
                Assert.Equal(2, ent.KorisniciPrivilegije.Count());
            }
        }

        [Fact]
        public void ObrisanKorisnikNestajeSaPrivilegijama()
        {
            UnesiPrivilegije();
            DodajKorisnikaSaPrivilegijama(1, 2);

            using (var kd = new KorisniciData())
            {
                kd.LoadKorisnici();
                kd.ObrisiKorisnika(kd.Lista.Single());
                kd.LoadKorisnici();
                Assert.Empty(kd.Lista);
            }

            using (var ent = Model())
            {
                Assert.Empty(ent.Korisnici);
                // Deleting the user also leaves no assignment rows behind.
                Assert.Empty(ent.KorisniciOvlascenja);
            }
        }

        [Fact]
        public void ObaveznoPoljeNeSmeBitiPrazno()
        {
            var v = new GeneralValidator { NazivPolja = "Ime" };

            Assert.False(v.Validate(null));
            Assert.Equal(new[] { "Polje Ime je obavezno." }, v.Errors);
            // Whitespace alone counts as empty.
            Assert.False(v.Validate("   "));
            Assert.True(v.Validate("Marko"));
            // A passing call clears the errors left by the failed call before it.
            Assert.Empty(v.Errors);
        }

        [Fact]
        public void LozinkaSeUnosiDvaPutaIsto()
        {
            var v = new PasswordValidator();

            Assert.False(v.Validate("tajna", ""));
            // An empty repeat gives exactly one error.
            Assert.Single(v.Errors);
            Assert.False(v.Validate("tajna", "tajno"));
            Assert.Equal(new[] { "Ponovljena lozinka se ne slaže sa lozinkom." }, v.Errors);
            Assert.True(v.Validate("tajna", "tajna"));
            Assert.Empty(v.Errors);
        }
    }
}
