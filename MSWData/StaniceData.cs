using System.Collections.ObjectModel;
using System.Linq;
using MSWData.DataFactories;

namespace MSWData.StaniceData
{
    /// <summary>
    /// One station as the grid shows it.
    /// </summary>
    public class StanicaModel
    {
        public int stnID { get; set; }
        public string nazivStanice { get; set; }
        public string TipStanice { get; set; }
        public bool aktivna { get; set; }
    }

    /// <summary>
    /// The stations and what can be done to them. A station "has records" when activity log rows
    /// name it.
    /// </summary>
    public class StaniceData
    {
        public ObservableCollection<StanicaModel> lista { get; } = new ObservableCollection<StanicaModel>();

        /// <summary>
        /// Refills lista in place with every station, active or not.
        /// </summary>
        public void LoadStanice()
        {
            using (var ent = ModelFactory.getMSWModel())
            {
                var stanice = ent.Stanice.OrderBy(s => s.nazivStanice).ToList();
                lista.Clear();
                foreach (var s in stanice)
                {
                    lista.Add(new StanicaModel
                    {
                        stnID = s.stnID,
                        nazivStanice = s.nazivStanice,
                        TipStanice = s.tipStanice,
                        aktivna = s.aktivna
                    });
                }
            }
        }

        /// <summary>
        /// Renames the station only while it still has the old name.
        /// </summary>
        public void ChangeStationsName(int stnID, string stariNaziv, string noviNaziv)
        {
            using (var ent = ModelFactory.getMSWModel())
            {
                var stanica = ent.Stanice.Single(s => s.stnID == stnID && s.nazivStanice == stariNaziv);
                stanica.nazivStanice = noviNaziv;
                ent.SaveChanges();
            }
        }

        public bool CheckStationHasRecords(StanicaModel s)
        {
            using (var ent = ModelFactory.getMSWModel())
            {
                return ent.LogAktivnosti.Any(l => l.stnID == s.stnID);
            }
        }

        /// <summary>
        /// The first station's records move to the second, and the first station is deleted.
        /// </summary>
        public void MergeStations(StanicaModel nestaje, StanicaModel ostaje)
        {
            using (var ent = ModelFactory.getMSWModel())
            using (var tran = ent.Database.BeginTransaction())
            {
                foreach (var log in ent.LogAktivnosti.Where(l => l.stnID == nestaje.stnID))
                {
                    log.stnID = ostaje.stnID;
                }

                ent.Stanice.Remove(ent.Stanice.Single(s => s.stnID == nestaje.stnID));
                ent.SaveChanges();
                tran.Commit();
            }
        }

        public void DeactivateStation(StanicaModel s)
        {
            SetAktivna(s, false);
        }

        public void ActivateStation(StanicaModel s)
        {
            SetAktivna(s, true);
        }

        /// <summary>
        /// Deletes the station; its activity records stay, naming a station that no longer exists.
        /// </summary>
        public void RemoveStation(StanicaModel s)
        {
            using (var ent = ModelFactory.getMSWModel())
            {
                ent.Stanice.Remove(ent.Stanice.Single(st => st.stnID == s.stnID));
                ent.SaveChanges();
            }
        }

        private void SetAktivna(StanicaModel s, bool aktivna)
        {
            using (var ent = ModelFactory.getMSWModel())
            {
                ent.Stanice.Single(st => st.stnID == s.stnID).aktivna = aktivna;
                ent.SaveChanges();
            }
        }
    }
}
