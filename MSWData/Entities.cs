/*
 * Maps the warehouse database tables to EF6 entity classes: baskets, articles, orders and their
 * groups, customers, users and privileges, stations, the activity log, receipts, pallets and
 * direct allocations. Keys marked DatabaseGeneratedOption.None are assigned by the caller. Other
 * keys marked [Key] are identity columns that the database fills on insert. The byte[] version
 * properties marked [Timestamp] are rowversion columns that EF puts in the WHERE clause of every
 * update and delete, so if another session changed the row in the meantime, SaveChanges throws
 * instead of overwriting it. Navigation properties are virtual so EF can load them lazily.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MSWData
{
    /// <summary>
    /// One article line in a basket. The tests read a line's order number from the
    /// PorudzbineSignalling row with the same pID, so a pID with no such row, such as 99, yields no
    /// order, and a null pID means the line has no order at all.
    /// </summary>
    public class KorpeArtikli
    {
        [Key]
        public int kpaID { get; set; }
        public short kpID { get; set; }
        public int artID { get; set; }
        public int? pID { get; set; }
        public decimal? kolicina { get; set; }
        public DateTime? vreme { get; set; }
        /// <summary>
        /// Besides guarding updates, the highest version across all lines is read to tell whether
        /// the baskets changed since the last look.
        /// </summary>
        [Timestamp]
        public byte[] version { get; set; }
    }

    public class Artikli
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int artID { get; set; }
        public string artikal { get; set; }
        public string opis { get; set; }
    }

    public class PorudzbineSignalling
    {
        /// <summary>
        /// pID is both the key and the link to PorudzbineHederi, so a signalling row can only be
        /// saved for an existing header.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int pID { get; set; }
        public string brojPorudzbine { get; set; }
        public int orgjedID { get; set; }
        public byte stID { get; set; }
    }

    public class PorudzbineHederi
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int pID { get; set; }
        /// <summary>
        /// Optional link to PorudzbineGrupe, tied to PorudzbineGrupe.PorudzbineHederi by the
        /// matching pgrupaID name; null leaves the header outside any group.
        /// </summary>
        public int? pgrupaID { get; set; }
        public string brojporudzbine { get; set; }
        /// <summary>
        /// The optional side of the one-to-one set up in MSWEntities.OnModelCreating; it is null
        /// while the header has no signalling row.
        /// </summary>
        public virtual PorudzbineSignalling PorudzbineSignalling { get; set; }
    }

    public class PorudzbineGrupe
    {
        public PorudzbineGrupe()
        {
            // Starts empty so headers can be added to a new group before it is saved.
            PorudzbineHederi = new HashSet<PorudzbineHederi>();
        }

        [Key]
        public int pgrupaID { get; set; }
        public string naziv { get; set; }
        public DateTime? vreme { get; set; }
        public virtual ICollection<PorudzbineHederi> PorudzbineHederi { get; set; }
    }

    public class PorudzbineRazmena
    {
        [Key]
        public int paID { get; set; }
        public int pID { get; set; }
        public int brReda { get; set; }
        public int artID { get; set; }
        public short jmID { get; set; }
        public decimal trazeno { get; set; }
        public decimal odvojeno { get; set; }
        public decimal barkodStanje { get; set; }
        public decimal odstampano { get; set; }
        public DateTime? tlastchange { get; set; }
        public DateTime? tlastprint { get; set; }
        [Timestamp]
        public byte[] version { get; set; }
    }

    public class BarKodovi
    {
        [Key]
        public int barkodID { get; set; }
        public string barkod { get; set; }
    }

    public class Kupci
    {
        [Key]
        public int kupacID { get; set; }
        public string brojKupca { get; set; }
        public string imeKupca { get; set; }
        public short? kodJID { get; set; }
        /// <summary>
        /// Links to DeklaracijeTipovi by name; null, as for a customer added without a type, leaves
        /// DeklaracijeTipovi null and the declaration name and description null in KupciModel.
        /// </summary>
        public short? deklTipID { get; set; }
        public bool lockUpdates { get; set; }
        public virtual DeklaracijeTipovi DeklaracijeTipovi { get; set; }
    }

    public class DeklaracijeTipovi
    {
        [Key]
        public short deklTipID { get; set; }
        public string naziv { get; set; }
        public string opis { get; set; }
    }

    public class KodoviJezika
    {
        [Key]
        public short kodJID { get; set; }
        public string kodJezika { get; set; }
    }

    public partial class Korisnici
    {
        public Korisnici()
        {
            // Observable, so the view of the assigned privileges shows an added or revoked one at once.
            KorisniciOvlascenja = new ObservableCollection<KorisniciOvlascenja>();
        }

        /// <summary>
        /// An identity key of type short; after SaveChanges EF writes the new value back into the
        /// object, which is how the tests get a new user's uID.
        /// </summary>
        [Key]
        public short uID { get; set; }
        public string ime { get; set; }
        public string login { get; set; }
        public string pass { get; set; }
        public int OrgJedinice { get; set; }
        public virtual ICollection<KorisniciOvlascenja> KorisniciOvlascenja { get; set; }
    }

    /// <summary>
    /// The key holds the user's uID, so a privilege removed from Korisnici.KorisniciOvlascenja is
    /// deleted on save.
    /// </summary>
    public class KorisniciOvlascenja
    {
        /// <summary>
        /// Together with privID this forms the key set in MSWEntities.OnModelCreating, so a user
        /// holds each privilege at most once.
        /// </summary>
        public short uID { get; set; }
        public short privID { get; set; }
        public bool aktivan { get; set; }
        public DateTime tpostavljanja { get; set; }
        /// <summary>
        /// Tied to privID by name; the tests assign only this navigation and let EF take privID
        /// from it on save.
        /// </summary>
        public virtual KorisniciPrivilegije KorisniciPrivilegije { get; set; }
    }

    public class KorisniciPrivilegije
    {
        /// <summary>
        /// Privilege IDs are fixed values given by the caller, as the tests insert 1 and 2.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public short privID { get; set; }
        public string naziv { get; set; }
    }

    public class Koeficijenti
    {
        /// <summary>
        /// The coefficient number itself is the key and is given by the caller, so each koeficijent
        /// has at most one vrednost.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public short koeficijent { get; set; }
        public decimal vrednost { get; set; }
    }

    public class Stanice
    {
        [Key]
        public int stnID { get; set; }
        public string nazivStanice { get; set; }
        /// <summary>
        /// STN za čekersku stanicu, MTS za mobilni terminal.
        /// </summary>
        public string tipStanice { get; set; }
        public bool aktivna { get; set; }
    }

    /// <summary>
    /// One row per piece of work a worker did at a station or on a mobile terminal; tkraj is null
    /// while the work runs.
    /// </summary>
    public class LogAktivnosti
    {
        [Key]
        public long logID { get; set; }
        public short uID { get; set; }
        public int stnID { get; set; }
        public string modul { get; set; }
        public string dokument { get; set; }
        /// <summary>
        /// zadato and zadatoMasa sit beside the achieved kolicina and masa; the reports sum only
        /// kolicina and masa.
        /// </summary>
        public decimal zadato { get; set; }
        public decimal kolicina { get; set; }
        public decimal zadatoMasa { get; set; }
        public decimal masa { get; set; }
        public DateTime tpocetak { get; set; }
        public DateTime? tkraj { get; set; }
    }

    public class PrijemiDobavljaci
    {
        [Key]
        public int priDobID { get; set; }
        public string brojIsporukeDob { get; set; }
        public DateTime vreme { get; set; }
        [Timestamp]
        public byte[] version { get; set; }
    }

    public class PrijemiHederi
    {
        [Key]
        public int prID { get; set; }
        public int? priDobID { get; set; }
        public string brojPrijema { get; set; }
        [Timestamp]
        public byte[] version { get; set; }
    }

    public class PrijemiSignalling
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int prID { get; set; }
        public short stID { get; set; }
        [Timestamp]
        public byte[] version { get; set; }
    }

    public class PrijemiRedovi
    {
        [Key]
        public int praID { get; set; }
        public int prID { get; set; }
        public int brReda { get; set; }
        public int artID { get; set; }
        public decimal potrebno { get; set; }
        public decimal primljeno { get; set; }
        [Timestamp]
        public byte[] version { get; set; }
    }

    public class Palete
    {
        /// <summary>
        /// Palete holds PaleteArtikli, which hold PaleteSkidanja; each collection starts empty and
        /// is linked by the plID and plArtID names.
        /// </summary>
        public Palete()
        {
            PaleteArtikli = new HashSet<PaleteArtikli>();
        }

        [Key]
        public int plID { get; set; }
        public int priDobID { get; set; }
        public string loadNumber { get; set; }
        public string palletReference { get; set; }
        public DateTime vreme { get; set; }
        [Timestamp]
        public byte[] version { get; set; }
        public virtual ICollection<PaleteArtikli> PaleteArtikli { get; set; }
    }

    public class PaleteArtikli
    {
        public PaleteArtikli()
        {
            PaleteSkidanja = new HashSet<PaleteSkidanja>();
        }

        [Key]
        public int plArtID { get; set; }
        public int plID { get; set; }
        public int artID { get; set; }
        public decimal potrebno { get; set; }
        public DateTime vreme { get; set; }
        [Timestamp]
        public byte[] version { get; set; }
        public virtual ICollection<PaleteSkidanja> PaleteSkidanja { get; set; }
    }

    /// <summary>
    /// One take-off (unloading) of an article from a pallet.
    /// </summary>
    public class PaleteSkidanja
    {
        [Key]
        public int psID { get; set; }
        public int plArtID { get; set; }
        public decimal kolicina { get; set; }
        public DateTime vreme { get; set; }
        [Timestamp]
        public byte[] version { get; set; }
    }

    public class DirektnoOdvajanje
    {
        [Key]
        public int doID { get; set; }
        public int artID { get; set; }
        public int kupacID { get; set; }
        public decimal kolicina { get; set; }
        public int? priDobID { get; set; }
        public DateTime? vreme { get; set; }
    }
}
