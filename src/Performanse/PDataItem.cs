/*
 * Holds one operator's performance figures for data-bound views: a flat set of decimal metrics
 * grouped under the prefixes US, UMOk, UMMo, UMVi, ISTN, ISMo and POMo, plus an identifier, the
 * operator name, a coefficient dictionary and two totals. No group value is computed from another.
 * Each metric property stores exactly what callers assign and then raises PropertyChanged. The
 * only derived value is PoenaPoSatu, recomputed on every read from TotalPoena and TotalVremena, so
 * those two setters announce it as changed as well. Callers fill an item by assigning properties
 * in any order, and no call sequence is required.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SupervisorDashboards.Performanse {
    /// <summary>
    /// Implements INotifyPropertyChanged so a bound view learns whenever a setter runs. Setters do
    /// not compare the new value with the old one before notifying. Assigning the value a property
    /// already holds still raises the event, and filling every metric raises one event per
    /// assignment.
    /// </summary>
    public class PDataItem : INotifyPropertyChanged {
        #region polja
        /// <summary>
        /// Nullable, so an item can exist before it has an identifier; the uID setter stores and
        /// notifies on null the same way as on any number.
        /// </summary>
        private short? _uID;
        /// <summary>
        /// Stored exactly as assigned, with no trimming, validation or null check on the way in.
        /// </summary>
        private string _operater;
        /// <summary>
        /// Holds the very dictionary reference passed to the Koeficijenti setter. Later Add or
        /// Remove calls on that dictionary change what this item exposes without raising
        /// PropertyChanged; only assigning a dictionary through the property notifies.
        /// </summary>
        private Dictionary<short, Koeficijent> _koeficijenti;

        /// <summary>
        /// US, UMOk, UMMo and UMVi share one layout of fourteen fields: ispunjeno, poSatu and poen
        /// for each of brojPikova, tezina, brojDokumenata and brojLinija, plus vremeTotalH and
        /// zbirPoena. Every decimal field starts at 0m, so a metric that is never assigned reads as
        /// zero rather than as missing; this holds for every group below too.
        /// </summary>
        private decimal _usBrojPikovaIspunjeno, _usBrojDokumenataIspunjeno, _usBrojPikovaPoSatu, _usTezinaPoSatu, _usBrojDokumenataPoSatu, _usBrojLinijaPoSatu;
        private decimal _usBrojPikovaPoen, _usTezinaPoen, _usBrojDokumenataPoen, _usBrojLinijaPoen, _usVremeTotalH, _usBrojLinijaIspunjeno, _usTezinaIspunjeno, _usZbirPoena;

        /// <summary>
        /// UMOk copy of the fourteen-field layout, under the _umok prefix. Adding a metric to any
        /// group means adding the field, the property and its notification together, since nothing
        /// enumerates the groups generically.
        /// </summary>
        private decimal _umokBrojPikovaIspunjeno, _umokBrojDokumenataIspunjeno, _umokBrojPikovaPoSatu, _umokTezinaPoSatu, _umokBrojDokumenataPoSatu, _umokBrojLinijaPoSatu;
        private decimal _umokBrojPikovaPoen, _umokTezinaPoen, _umokBrojDokumenataPoen, _umokBrojLinijaPoen, _umokVremeTotalH, _umokBrojLinijaIspunjeno, _umokTezinaIspunjeno, _umokZbirPoena;

        /// <summary>
        /// UMMo copy of the same fourteen fields, under the _ummo prefix; no field here is shared
        /// with or copied from another group.
        /// </summary>
        private decimal _ummoBrojPikovaIspunjeno, _ummoBrojDokumenataIspunjeno, _ummoBrojPikovaPoSatu, _ummoTezinaPoSatu, _ummoBrojDokumenataPoSatu, _ummoBrojLinijaPoSatu;
        private decimal _ummoBrojPikovaPoen, _ummoTezinaPoen, _ummoBrojDokumenataPoen, _ummoBrojLinijaPoen, _ummoVremeTotalH, _ummoBrojLinijaIspunjeno, _ummoTezinaIspunjeno, _ummoZbirPoena;

        /// <summary>
        /// UMVi copy of the same fourteen fields, under the _umvi prefix.
        /// </summary>
        private decimal _umviBrojPikovaIspunjeno, _umviBrojDokumenataIspunjeno, _umviBrojPikovaPoSatu, _umviTezinaPoSatu, _umviBrojDokumenataPoSatu, _umviBrojLinijaPoSatu;
        private decimal _umviBrojPikovaPoen, _umviTezinaPoen, _umviBrojDokumenataPoen, _umviBrojLinijaPoen, _umviVremeTotalH, _umviBrojLinijaIspunjeno, _umviTezinaIspunjeno, _umviZbirPoena;

        /// <summary>
        /// ISTN extends the layout with zadato for the four measures, followed by ispunjeno. With
        /// the ispProc, poSatu, poen, poen_p, vremeTotalH and zbirPoena fields on the next lines,
        /// the group has twenty-six fields in all.
        /// </summary>
        private decimal _istnBrojLinijaZadato, _istnTezinaZadato, _istnBrojPikovaZadato, _istnBrojDokumenataZadato, _istnBrojPikovaIspunjeno, _istnBrojDokumenataIspunjeno;
        private decimal _istnBrojLinijaIspunjeno, _istnTezinaIspunjeno, _istnBrojPikovaIspProc, _istnBrojDokumenataIspProc, _istnBrojLinijaIspProc, _istnTezinaIspProc, _istnBrojPikovaPoSatu, _istnTezinaPoSatu, _istnBrojDokumenataPoSatu, _istnBrojLinijaPoSatu;
        /// <summary>
        /// poen and poen_p are separate fields for each measure; writing one never changes the
        /// other.
        /// </summary>
        private decimal _istnBrojPikovaPoen, _istnTezinaPoen, _istnBrojDokumenataPoen, _istnBrojLinijaPoen, _istnBrojPikovaPoen_p, _istnTezinaPoen_p, _istnBrojDokumenataPoen_p, _istnBrojLinijaPoen_p;
        /// <summary>
        /// Ends the ISTN group; like its peers, these two are not linked to TotalVremena or
        /// TotalPoena.
        /// </summary>
        private decimal _istnVremeTotalH, _istnZbirPoena;

        /// <summary>
        /// ISMo has the same twenty-six-field layout as ISTN, under the _ismo prefix.
        /// </summary>
        private decimal _ismoBrojLinijaZadato, _ismoTezinaZadato, _ismoBrojPikovaZadato, _ismoBrojDokumenataZadato, _ismoBrojPikovaIspunjeno, _ismoBrojDokumenataIspunjeno;
        private decimal _ismoBrojLinijaIspunjeno, _ismoTezinaIspunjeno, _ismoBrojPikovaIspProc, _ismoBrojDokumenataIspProc, _ismoBrojLinijaIspProc, _ismoTezinaIspProc, _ismoBrojPikovaPoSatu, _ismoTezinaPoSatu, _ismoBrojDokumenataPoSatu, _ismoBrojLinijaPoSatu;
        private decimal _ismoBrojPikovaPoen, _ismoTezinaPoen, _ismoBrojDokumenataPoen, _ismoBrojLinijaPoen, _ismoBrojPikovaPoen_p, _ismoTezinaPoen_p, _ismoBrojDokumenataPoen_p, _ismoBrojLinijaPoen_p;
        private decimal _ismoVremeTotalH, _ismoZbirPoena;

        /// <summary>
        /// This group's fields carry the _pom prefix while its properties are named POMo_. It
        /// tracks only brojPikova and tezina, so it has eight fields rather than fourteen.
        /// </summary>
        private decimal _pomBrojPikovaIspunjeno, _pomBrojPikovaPoSatu, _pomBrojPikovaPoen;
        private decimal _pomTezinaIspunjeno, _pomTezinaPoSatu, _pomTezinaPoen;
        private decimal _pomVremeTotalH, _pomZbirPoena;
        
        /// <summary>
        /// The only two inputs of the computed PoenaPoSatu; no group metric is read into them here.
        /// </summary>
        private decimal _totalVremena, _totalPoena;

        #endregion
        #region properties

        //Universal
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Like every setter that calls OnPropertyChanged() with no argument, this one raises the
        /// event with a null property name. Under the documented INotifyPropertyChanged convention,
        /// a null or empty name means all properties may have changed, so listeners re-read the
        /// whole item rather than only uID.
        /// </summary>
        public short? uID { get => _uID; set { _uID = value; OnPropertyChanged(); } }
        /// <summary>
        /// The property name starts with a lower-case letter, so bindings and reflection lookups
        /// must use exactly operater.
        /// </summary>
        public string operater { get => _operater; set { _operater = value; OnPropertyChanged(); } }
        /// <summary>
        /// Replacing the whole dictionary is the only way to signal coefficient changes to
        /// listeners; editing entries in place goes unannounced.
        /// </summary>
        public Dictionary<short, Koeficijent> Koeficijenti { get => _koeficijenti; set { _koeficijenti = value; OnPropertyChanged(); } }

        //Osnovne metrike
        public decimal US_brojPikova_ispunjeno
        {
            // Every metric property from here on follows one pattern. The getter returns its own
            // backing field unchanged, and the setter stores the value with no range check.
            // Negative, zero or fractional values pass through as given.
            get => _usBrojPikovaIspunjeno;
            set
            {
                _usBrojPikovaIspunjeno = value;
                // Raised after the field is written, so a listener that reads the property from
                // its handler already sees the new value.
                OnPropertyChanged();
            }
        }

        public decimal US_tezina_ispunjeno
        {
            get => _usTezinaIspunjeno;
            set
            {
                _usTezinaIspunjeno = value;
                OnPropertyChanged();
            }
        }

        public decimal US_brojDokumenata_ispunjeno
        {
            get => _usBrojDokumenataIspunjeno;
            set
            {
                _usBrojDokumenataIspunjeno = value;
                OnPropertyChanged();
            }
        }
        public decimal US_brojLinija_ispunjeno
        {
            get => _usBrojLinijaIspunjeno;
            set
            {
                _usBrojLinijaIspunjeno = value;
                OnPropertyChanged();
            }
        }

        public decimal US_brojPikova_poSatu
        {
            get => _usBrojPikovaPoSatu;
            set
            {
                _usBrojPikovaPoSatu = value;
                OnPropertyChanged();
            }
        }

        public decimal US_tezina_poSatu
        {
            get => _usTezinaPoSatu;
            set
            {
                _usTezinaPoSatu = value;
                OnPropertyChanged();
            }
        }

        public decimal US_brojDokumenata_poSatu
        {
            get => _usBrojDokumenataPoSatu;
            set
            {
                _usBrojDokumenataPoSatu = value;
                OnPropertyChanged();
            }
        }

        public decimal US_brojLinija_poSatu
        {
            get => _usBrojLinijaPoSatu;
            set
            {
                _usBrojLinijaPoSatu = value;
                OnPropertyChanged();
            }
        }

        public decimal US_brojPikova_poen
        {
            get => _usBrojPikovaPoen;
            set
            {
                _usBrojPikovaPoen = value;
                OnPropertyChanged();
            }
        }

        public decimal US_tezina_poen
        {
            get => _usTezinaPoen;
            set
            {
                _usTezinaPoen = value;
                OnPropertyChanged();
            }
        }

        public decimal US_brojDokumenata_poen
        {
            get => _usBrojDokumenataPoen;
            set
            {
                _usBrojDokumenataPoen = value;
                OnPropertyChanged();
            }
        }

        public decimal US_brojLinija_poen
        {
            get => _usBrojLinijaPoen;
            set
            {
                _usBrojLinijaPoen = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Stored independently of the US poSatu values. Changing it does not rescale any
        /// US_..._poSatu figure, and it is not TotalVremena, which is what PoenaPoSatu divides by.
        /// </summary>
        public decimal US_vremeTotal_H
        {
            get => _usVremeTotalH;
            set
            {
                _usVremeTotalH = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Not summed from the four US_..._poen properties; the assigned value is kept as is. After
        /// changing a poen component, a caller must also set this sum if the two are to agree. It
        /// does not feed TotalPoena either.
        /// </summary>
        public decimal US_zbir_poena
        {
            get => _usZbirPoena;
            set
            {
                _usZbirPoena = value;
                OnPropertyChanged();
            }
        }

        //UMOk
        public decimal UMOk_brojPikova_ispunjeno
        {
            // Same fourteen-property pattern as the US group, each property reading and writing
            // its own _umok field, with no value shared with US.
            get => _umokBrojPikovaIspunjeno;
            set
            {
                _umokBrojPikovaIspunjeno = value;
                OnPropertyChanged();
            }
        }

        public decimal UMOk_tezina_ispunjeno
        {
            get => _umokTezinaIspunjeno;
            set
            {
                _umokTezinaIspunjeno = value;
                OnPropertyChanged();
            }
        }

        public decimal UMOk_brojDokumenata_ispunjeno
        {
            get => _umokBrojDokumenataIspunjeno;
            set
            {
                _umokBrojDokumenataIspunjeno = value;
                OnPropertyChanged();
            }
        }
        public decimal UMOk_brojLinija_ispunjeno
        {
            get => _umokBrojLinijaIspunjeno;
            set
            {
                _umokBrojLinijaIspunjeno = value;
                OnPropertyChanged();
            }
        }

        public decimal UMOk_brojPikova_poSatu
        {
            get => _umokBrojPikovaPoSatu;
            set
            {
                _umokBrojPikovaPoSatu = value;
                OnPropertyChanged();
            }
        }

        public decimal UMOk_tezina_poSatu
        {
            get => _umokTezinaPoSatu;
            set
            {
                _umokTezinaPoSatu = value;
                OnPropertyChanged();
            }
        }

        public decimal UMOk_brojDokumenata_poSatu
        {
            get => _umokBrojDokumenataPoSatu;
            set
            {
                _umokBrojDokumenataPoSatu = value;
                OnPropertyChanged();
            }
        }

        public decimal UMOk_brojLinija_poSatu
        {
            get => _umokBrojLinijaPoSatu;
            set
            {
                _umokBrojLinijaPoSatu = value;
                OnPropertyChanged();
            }
        }

        public decimal UMOk_brojPikova_poen
        {
            get => _umokBrojPikovaPoen;
            set
            {
                _umokBrojPikovaPoen = value;
                OnPropertyChanged();
            }
        }

        public decimal UMOk_tezina_poen
        {
            get => _umokTezinaPoen;
            set
            {
                _umokTezinaPoen = value;
                OnPropertyChanged();
            }
        }

        public decimal UMOk_brojDokumenata_poen
        {
            get => _umokBrojDokumenataPoen;
            set
            {
                _umokBrojDokumenataPoen = value;
                OnPropertyChanged();
            }
        }

        public decimal UMOk_brojLinija_poen
        {
            get => _umokBrojLinijaPoen;
            set
            {
                _umokBrojLinijaPoen = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Like the US time value, this is not used by PoenaPoSatu and does not affect the UMOk
        /// poSatu figures.
        /// </summary>
        public decimal UMOk_vremeTotal_H
        {
            get => _umokVremeTotalH;
            set
            {
                _umokVremeTotalH = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Kept as assigned, not recomputed from the UMOk poen properties.
        /// </summary>
        public decimal UMOk_zbir_poena
        {
            get => _umokZbirPoena;
            set
            {
                _umokZbirPoena = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// UMMo repeats the fourteen-property pattern over the _ummo fields.
        /// </summary>
        public decimal UMMo_brojPikova_ispunjeno
        {
            get => _ummoBrojPikovaIspunjeno;
            set
            {
                _ummoBrojPikovaIspunjeno = value;
                OnPropertyChanged();
            }
        }

        public decimal UMMo_tezina_ispunjeno
        {
            get => _ummoTezinaIspunjeno;
            set
            {
                _ummoTezinaIspunjeno = value;
                OnPropertyChanged();
            }
        }

        public decimal UMMo_brojDokumenata_ispunjeno
        {
            get => _ummoBrojDokumenataIspunjeno;
            set
            {
                _ummoBrojDokumenataIspunjeno = value;
                OnPropertyChanged();
            }
        }
        public decimal UMMo_brojLinija_ispunjeno
        {
            get => _ummoBrojLinijaIspunjeno;
            set
            {
                _ummoBrojLinijaIspunjeno = value;
                OnPropertyChanged();
            }
        }

        public decimal UMMo_brojPikova_poSatu
        {
            get => _ummoBrojPikovaPoSatu;
            set
            {
                _ummoBrojPikovaPoSatu = value;
                OnPropertyChanged();
            }
        }

        public decimal UMMo_tezina_poSatu
        {
            get => _ummoTezinaPoSatu;
            set
            {
                _ummoTezinaPoSatu = value;
                OnPropertyChanged();
            }
        }

        public decimal UMMo_brojDokumenata_poSatu
        {
            get => _ummoBrojDokumenataPoSatu;
            set
            {
                _ummoBrojDokumenataPoSatu = value;
                OnPropertyChanged();
            }
        }

        public decimal UMMo_brojLinija_poSatu
        {
            get => _ummoBrojLinijaPoSatu;
            set
            {
                _ummoBrojLinijaPoSatu = value;
                OnPropertyChanged();
            }
        }

        public decimal UMMo_brojPikova_poen
        {
            get => _ummoBrojPikovaPoen;
            set
            {
                _ummoBrojPikovaPoen = value;
                OnPropertyChanged();
            }
        }

        public decimal UMMo_tezina_poen
        {
            get => _ummoTezinaPoen;
            set
            {
                _ummoTezinaPoen = value;
                OnPropertyChanged();
            }
        }

        public decimal UMMo_brojDokumenata_poen
        {
            get => _ummoBrojDokumenataPoen;
            set
            {
                _ummoBrojDokumenataPoen = value;
                OnPropertyChanged();
            }
        }

        public decimal UMMo_brojLinija_poen
        {
            get => _ummoBrojLinijaPoen;
            set
            {
                _ummoBrojLinijaPoen = value;
                OnPropertyChanged();
            }
        }
        public decimal UMMo_vremeTotal_H
        {
            get => _ummoVremeTotalH;
            set
            {
                _ummoVremeTotalH = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// UMMo sum, stored as given and independent of the UMMo poen values.
        /// </summary>
        public decimal UMMo_zbir_poena
        {
            get => _ummoZbirPoena;
            set
            {
                _ummoZbirPoena = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// UMVi repeats the fourteen-property pattern over the _umvi fields.
        /// </summary>
        public decimal UMVi_brojPikova_ispunjeno
        {
            get => _umviBrojPikovaIspunjeno;
            set
            {
                _umviBrojPikovaIspunjeno = value;
                OnPropertyChanged();
            }
        }

        public decimal UMVi_tezina_ispunjeno
        {
            get => _umviTezinaIspunjeno;
            set
            {
                _umviTezinaIspunjeno = value;
                OnPropertyChanged();
            }
        }

        public decimal UMVi_brojDokumenata_ispunjeno
        {
            get => _umviBrojDokumenataIspunjeno;
            set
            {
                _umviBrojDokumenataIspunjeno = value;
                OnPropertyChanged();
            }
        }
        public decimal UMVi_brojLinija_ispunjeno
        {
            get => _umviBrojLinijaIspunjeno;
            set
            {
                _umviBrojLinijaIspunjeno = value;
                OnPropertyChanged();
            }
        }

        public decimal UMVi_brojPikova_poSatu
        {
            get => _umviBrojPikovaPoSatu;
            set
            {
                _umviBrojPikovaPoSatu = value;
                OnPropertyChanged();
            }
        }

        public decimal UMVi_tezina_poSatu
        {
            get => _umviTezinaPoSatu;
            set
            {
                _umviTezinaPoSatu = value;
                OnPropertyChanged();
            }
        }

        public decimal UMVi_brojDokumenata_poSatu
        {
            get => _umviBrojDokumenataPoSatu;
            set
            {
                _umviBrojDokumenataPoSatu = value;
                OnPropertyChanged();
            }
        }

        public decimal UMVi_brojLinija_poSatu
        {
            get => _umviBrojLinijaPoSatu;
            set
            {
                _umviBrojLinijaPoSatu = value;
                OnPropertyChanged();
            }
        }

        public decimal UMVi_brojPikova_poen
        {
            get => _umviBrojPikovaPoen;
            set
            {
                _umviBrojPikovaPoen = value;
                OnPropertyChanged();
            }
        }

        public decimal UMVi_tezina_poen
        {
            get => _umviTezinaPoen;
            set
            {
                _umviTezinaPoen = value;
                OnPropertyChanged();
            }
        }

        public decimal UMVi_brojDokumenata_poen
        {
            get => _umviBrojDokumenataPoen;
            set
            {
                _umviBrojDokumenataPoen = value;
                OnPropertyChanged();
            }
        }

        public decimal UMVi_brojLinija_poen
        {
            get => _umviBrojLinijaPoen;
            set
            {
                _umviBrojLinijaPoen = value;
                OnPropertyChanged();
            }
        }
        public decimal UMVi_vremeTotal_H
        {
            get => _umviVremeTotalH;
            set
            {
                _umviVremeTotalH = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// UMVi sum, stored as given and independent of the UMVi poen values.
        /// </summary>
        public decimal UMVi_zbir_poena
        {
            get => _umviZbirPoena;
            set
            {
                _umviZbirPoena = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// ISTN group: zadato, ispunjeno, ispProc, poSatu, poen and poen_p for each of the four
        /// measures, plus vremeTotal_H and zbir_poena, twenty-six properties each backed by its own
        /// _istn field.
        /// </summary>
        public decimal ISTN_brojPikova_zadato
        {
            get => _istnBrojPikovaZadato;
            set
            {
                _istnBrojPikovaZadato = value;
                OnPropertyChanged();
            }
        }

        public decimal ISTN_tezina_zadato
        {
            get => _istnTezinaZadato;
            set
            {
                _istnTezinaZadato = value;
                OnPropertyChanged();
            }
        }

        public decimal ISTN_brojDokumenata_zadato
        {
            get => _istnBrojDokumenataZadato;
            set
            {
                _istnBrojDokumenataZadato = value;
                OnPropertyChanged();
            }
        }

        public decimal ISTN_brojLinija_zadato
        {
            get => _istnBrojLinijaZadato;
            set
            {
                _istnBrojLinijaZadato = value;
                OnPropertyChanged();
            }
        }

        public decimal ISTN_brojPikova_ispunjeno
        {
            get => _istnBrojPikovaIspunjeno;
            set
            {
                _istnBrojPikovaIspunjeno = value;
                OnPropertyChanged();
            }
        }

        public decimal ISTN_tezina_ispunjeno
        {
            get => _istnTezinaIspunjeno;
            set
            {
                _istnTezinaIspunjeno = value;
                OnPropertyChanged();
            }
        }

        public decimal ISTN_brojDokumenata_ispunjeno
        {
            get => _istnBrojDokumenataIspunjeno;
            set
            {
                _istnBrojDokumenataIspunjeno = value;
                OnPropertyChanged();
            }
        }
        public decimal ISTN_brojLinija_ispunjeno
        {
            get => _istnBrojLinijaIspunjeno;
            set
            {
                _istnBrojLinijaIspunjeno = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Assigned directly and never computed from ISTN_brojPikova_ispunjeno and
        /// ISTN_brojPikova_zadato in this class. A zadato of zero therefore causes no division
        /// here. If either input changes, the caller must reassign this value for the three to stay
        /// consistent.
        /// </summary>
        public decimal ISTN_brojPikova_ispProc
        {
            get => _istnBrojPikovaIspProc;
            set
            {
                _istnBrojPikovaIspProc = value;
                OnPropertyChanged();
            }
        }

        public decimal ISTN_tezina_ispProc
        {
            get => _istnTezinaIspProc;
            set
            {
                _istnTezinaIspProc = value;
                OnPropertyChanged();
            }
        }

        public decimal ISTN_brojDokumenata_ispProc
        {
            get => _istnBrojDokumenataIspProc;
            set
            {
                _istnBrojDokumenataIspProc = value;
                OnPropertyChanged();
            }
        }
        public decimal ISTN_brojLinija_ispProc
        {
            get => _istnBrojLinijaIspProc;
            set
            {
                _istnBrojLinijaIspProc = value;
                OnPropertyChanged();
            }
        }

        public decimal ISTN_brojPikova_poSatu
        {
            get => _istnBrojPikovaPoSatu;
            set
            {
                _istnBrojPikovaPoSatu = value;
                OnPropertyChanged();
            }
        }

        public decimal ISTN_tezina_poSatu
        {
            get => _istnTezinaPoSatu;
            set
            {
                _istnTezinaPoSatu = value;
                OnPropertyChanged();
            }
        }

        public decimal ISTN_brojDokumenata_poSatu
        {
            get => _istnBrojDokumenataPoSatu;
            set
            {
                _istnBrojDokumenataPoSatu = value;
                OnPropertyChanged();
            }
        }

        public decimal ISTN_brojLinija_poSatu
        {
            get => _istnBrojLinijaPoSatu;
            set
            {
                _istnBrojLinijaPoSatu = value;
                OnPropertyChanged();
            }
        }

        public decimal ISTN_brojPikova_poen
        {
            get => _istnBrojPikovaPoen;
            set
            {
                _istnBrojPikovaPoen = value;
                OnPropertyChanged();
            }
        }

        public decimal ISTN_tezina_poen
        {
            get => _istnTezinaPoen;
            set
            {
                _istnTezinaPoen = value;
                OnPropertyChanged();
            }
        }

        public decimal ISTN_brojDokumenata_poen
        {
            get => _istnBrojDokumenataPoen;
            set
            {
                _istnBrojDokumenataPoen = value;
                OnPropertyChanged();
            }
        }

        public decimal ISTN_brojLinija_poen
        {
            get => _istnBrojLinijaPoen;
            set
            {
                _istnBrojLinijaPoen = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Separate from ISTN_brojPikova_poen. Setting either leaves the other and ISTN_zbir_poena
        /// untouched.
        /// </summary>
        public decimal ISTN_brojPikova_poen_p
        {
            get => _istnBrojPikovaPoen_p;
            set
            {
                _istnBrojPikovaPoen_p = value;
                OnPropertyChanged();
            }
        }

        public decimal ISTN_tezina_poen_p
        {
            get => _istnTezinaPoen_p;
            set
            {
                _istnTezinaPoen_p = value;
                OnPropertyChanged();
            }
        }

        public decimal ISTN_brojDokumenata_poen_p
        {
            get => _istnBrojDokumenataPoen_p;
            set
            {
                _istnBrojDokumenataPoen_p = value;
                OnPropertyChanged();
            }
        }

        public decimal ISTN_brojLinija_poen_p
        {
            get => _istnBrojLinijaPoen_p;
            set
            {
                _istnBrojLinijaPoen_p = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Stored as given; the ISTN poSatu values are not derived from it here.
        /// </summary>
        public decimal ISTN_vremeTotal_H
        {
            get => _istnVremeTotalH;
            set
            {
                _istnVremeTotalH = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Not summed from the poen or poen_p properties of the group; whatever the caller assigns
        /// is what views show.
        /// </summary>
        public decimal ISTN_zbir_poena
        {
            get => _istnZbirPoena;
            set
            {
                _istnZbirPoena = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// ISMo group, the same twenty-six properties as ISTN, backed by the _ismo fields.
        /// </summary>
        public decimal ISMo_brojPikova_zadato
        {
            get => _ismoBrojPikovaZadato;
            set
            {
                _ismoBrojPikovaZadato = value;
                OnPropertyChanged();
            }
        }

        public decimal ISMo_tezina_zadato
        {
            get => _ismoTezinaZadato;
            set
            {
                _ismoTezinaZadato = value;
                OnPropertyChanged();
            }
        }

        public decimal ISMo_brojDokumenata_zadato
        {
            get => _ismoBrojDokumenataZadato;
            set
            {
                _ismoBrojDokumenataZadato = value;
                OnPropertyChanged();
            }
        }

        public decimal ISMo_brojLinija_zadato
        {
            get => _ismoBrojLinijaZadato;
            set
            {
                _ismoBrojLinijaZadato = value;
                OnPropertyChanged();
            }
        }

        public decimal ISMo_brojPikova_ispunjeno
        {
            get => _ismoBrojPikovaIspunjeno;
            set
            {
                _ismoBrojPikovaIspunjeno = value;
                OnPropertyChanged();
            }
        }

        public decimal ISMo_tezina_ispunjeno
        {
            get => _ismoTezinaIspunjeno;
            set
            {
                _ismoTezinaIspunjeno = value;
                OnPropertyChanged();
            }
        }

        public decimal ISMo_brojDokumenata_ispunjeno
        {
            get => _ismoBrojDokumenataIspunjeno;
            set
            {
                _ismoBrojDokumenataIspunjeno = value;
                OnPropertyChanged();
            }
        }

        public decimal ISMo_brojLinija_ispunjeno
        {
            get => _ismoBrojLinijaIspunjeno;
            set
            {
                _ismoBrojLinijaIspunjeno = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// As in ISTN, this is a stored value, not a quotient of ISMo_brojPikova_ispunjeno by
        /// ISMo_brojPikova_zadato.
        /// </summary>
        public decimal ISMo_brojPikova_ispProc
        {
            get => _ismoBrojPikovaIspProc;
            set
            {
                _ismoBrojPikovaIspProc = value;
                OnPropertyChanged();
            }
        }

        public decimal ISMo_tezina_ispProc
        {
            get => _ismoTezinaIspProc;
            set
            {
                _ismoTezinaIspProc = value;
                OnPropertyChanged();
            }
        }

        public decimal ISMo_brojDokumenata_ispProc
        {
            get => _ismoBrojDokumenataIspProc;
            set
            {
                _ismoBrojDokumenataIspProc = value;
                OnPropertyChanged();
            }
        }

        public decimal ISMo_brojLinija_ispProc
        {
            get => _ismoBrojLinijaIspProc;
            set
            {
                _ismoBrojLinijaIspProc = value;
                OnPropertyChanged();
            }
        }

        public decimal ISMo_brojPikova_poSatu
        {
            get => _ismoBrojPikovaPoSatu;
            set
            {
                _ismoBrojPikovaPoSatu = value;
                OnPropertyChanged();
            }
        }

        public decimal ISMo_tezina_poSatu
        {
            get => _ismoTezinaPoSatu;
            set
            {
                _ismoTezinaPoSatu = value;
                OnPropertyChanged();
            }
        }

        public decimal ISMo_brojDokumenata_poSatu
        {
            get => _ismoBrojDokumenataPoSatu;
            set
            {
                _ismoBrojDokumenataPoSatu = value;
                OnPropertyChanged();
            }
        }

        public decimal ISMo_brojLinija_poSatu
        {
            get => _ismoBrojLinijaPoSatu;
            set
            {
                _ismoBrojLinijaPoSatu = value;
                OnPropertyChanged();
            }
        }

        public decimal ISMo_brojPikova_poen
        {
            get => _ismoBrojPikovaPoen;
            set
            {
                _ismoBrojPikovaPoen = value;
                OnPropertyChanged();
            }
        }

        public decimal ISMo_tezina_poen
        {
            get => _ismoTezinaPoen;
            set
            {
                _ismoTezinaPoen = value;
                OnPropertyChanged();
            }
        }

        public decimal ISMo_brojDokumenata_poen
        {
            get => _ismoBrojDokumenataPoen;
            set
            {
                _ismoBrojDokumenataPoen = value;
                OnPropertyChanged();
            }
        }

        public decimal ISMo_brojLinija_poen
        {
            get => _ismoBrojLinijaPoen;
            set
            {
                _ismoBrojLinijaPoen = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Independent of ISMo_brojPikova_poen; both must be assigned separately.
        /// </summary>
        public decimal ISMo_brojPikova_poen_p
        {
            get => _ismoBrojPikovaPoen_p;
            set
            {
                _ismoBrojPikovaPoen_p = value;
                OnPropertyChanged();
            }
        }

        public decimal ISMo_tezina_poen_p
        {
            get => _ismoTezinaPoen_p;
            set
            {
                _ismoTezinaPoen_p = value;
                OnPropertyChanged();
            }
        }

        public decimal ISMo_brojDokumenata_poen_p
        {
            get => _ismoBrojDokumenataPoen_p;
            set
            {
                _ismoBrojDokumenataPoen_p = value;
                OnPropertyChanged();
            }
        }

        public decimal ISMo_brojLinija_poen_p
        {
            get => _ismoBrojLinijaPoen_p;
            set
            {
                _ismoBrojLinijaPoen_p = value;
                OnPropertyChanged();
            }
        }
        public decimal ISMo_vremeTotal_H
        {
            get => _ismoVremeTotalH;
            set
            {
                _ismoVremeTotalH = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// ISMo sum, kept exactly as assigned.
        /// </summary>
        public decimal ISMo_zbir_poena
        {
            get => _ismoZbirPoena;
            set
            {
                _ismoZbirPoena = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// POMo exposes only brojPikova and tezina metrics. Bindings that expect brojDokumenata or
        /// brojLinija under the POMo_ prefix find no such property.
        /// </summary>
        public decimal POMo_brojPikova_ispunjeno
        {
            get => _pomBrojPikovaIspunjeno;
            set
            {
                _pomBrojPikovaIspunjeno = value;
                OnPropertyChanged();
            }
        }

        public decimal POMo_tezina_ispunjeno
        {
            get => _pomTezinaIspunjeno;
            set
            {
                _pomTezinaIspunjeno = value;
                OnPropertyChanged();
            }
        }

        public decimal POMo_brojPikova_poSatu
        {
            get => _pomBrojPikovaPoSatu;
            set
            {
                _pomBrojPikovaPoSatu = value;
                OnPropertyChanged();
            }
        }

        public decimal POMo_tezina_poSatu
        {
            get => _pomTezinaPoSatu;
            set
            {
                _pomTezinaPoSatu = value;
                OnPropertyChanged();
            }
        }

        public decimal POMo_brojPikova_poen
        {
            get => _pomBrojPikovaPoen;
            set
            {
                _pomBrojPikovaPoen = value;
                OnPropertyChanged();
            }
        }

        public decimal POMo_tezina_poen
        {
            get => _pomTezinaPoen;
            set
            {
                _pomTezinaPoen = value;
                OnPropertyChanged();
            }
        }
        public decimal POMo_vremeTotal_H
        {
            get => _pomVremeTotalH;
            set
            {
                _pomVremeTotalH = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// POMo sum, not computed from POMo_brojPikova_poen and POMo_tezina_poen.
        /// </summary>
        public decimal POMo_zbir_poena
        {
            get => _pomZbirPoena;
            set
            {
                _pomZbirPoena = value;
                OnPropertyChanged();
            }
        }

        //Pomoćne metrike
        public decimal TotalPoena
        {
            // Unlike the metric setters, this setter passes property names explicitly. It names
            // PoenaPoSatu too, because that property has no field or setter of its own and would
            // otherwise never be announced when its input changes.
            get => _totalPoena;
            set
            {
                _totalPoena = value;
                OnPropertyChanged("TotalPoena");
                // Both events fire after the new total is stored, so a listener that handles the
                // PoenaPoSatu notification already computes with the updated TotalPoena.
                OnPropertyChanged("PoenaPoSatu");
            }
        }
        public decimal TotalVremena
        {
            get => _totalVremena;
            set
            {
                // Example: with TotalPoena at 120, changing this from 0 to 8 raises both events,
                // and PoenaPoSatu then reads 15 instead of 0.
                _totalVremena = value;
                OnPropertyChanged("TotalVremena");
                OnPropertyChanged("PoenaPoSatu");
            }
        }
        /// <summary>
        /// Read-only and recomputed on every get, with no caching. Its value is always current with
        /// the two totals, and it can only be announced through their setters.
        /// </summary>
        public decimal PoenaPoSatu
        {
            get
            {
                // Stays 0 whenever either total is zero, so an item with no points or no recorded
                // time shows zero rather than throwing.
                var rez = 0m;
                // Turns any exception from the division into 0. One case is OverflowException when
                // the quotient exceeds the decimal range, for example a TotalPoena of 10^26 over a
                // TotalVremena of 0.001.
                try
                {
                    // Zero points give 0 without dividing, the same result the division would give
                    // for any nonzero time, e.g. 0 over 8 is 0.
                    if (TotalPoena != 0m)
                    {
                        // Prevents DivideByZeroException. With 50 points and 0 hours, the result
                        // is 0 rather than an error.
                        if (TotalVremena != 0m)
                        {
                            // Decimal division with no rounding applied here. 120 over 8 gives 15,
                            // and 100 over 3 gives about 33.33, carried to decimal's full
                            // precision. Negative totals are allowed, so -30 over 6 gives -5.
                            rez = TotalPoena / TotalVremena;
                        }
                    }
                }
                catch (Exception) { rez = 0m; }

                // Returns either the quotient or the 0 default; no path returns anything else.
                return rez;
            }
        }

        #endregion

        /// <summary>
        /// The name defaults to null. Only TotalPoena and TotalVremena supply one, so every other
        /// setter sends the all-properties notification.
        /// </summary>
        private void OnPropertyChanged(string propName = null)
        {
            // Raises the event only when at least one handler is subscribed. With no subscribers,
            // nothing happens, so setting properties on an unbound item is harmless. The item
            // passes itself as sender so a shared handler can tell which operator changed.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}
