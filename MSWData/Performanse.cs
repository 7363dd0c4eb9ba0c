namespace MSWData.Performanse
{
    public enum PTipoviAktivnosti
    {
        Ulaganje_robe,
        Isporuka_robe,
        Popis_robe
    }

    public enum PTipoviTerminala
    {
        MTS,
        Stanica
    }

    /// <summary>
    /// One measure of a worker's activity (picks, mass, lines or documents) with its scoring. The
    /// rules match the formulas of the Excel export: poen = ispunjeno × koef_i, and poen_p =
    /// Ispunjeno % × koef_i_p. A rule that would divide by zero gives 0.
    /// </summary>
    public class PTuple
    {
        public string Naziv { get; set; }
        public string Opis { get; set; }
        public decimal ispunjeno { get; set; }
        public decimal zadato { get; set; }
        /// <summary>
        /// Seconds online.
        /// </summary>
        public long vreme { get; set; }
        public decimal koef_i { get; set; }
        public decimal koef_i_p { get; set; }

        public decimal vremeH => vreme / 3600m;

        public decimal isp_po_satu => vreme == 0 ? 0 : ispunjeno / vremeH;

        /// <summary>
        /// Done as a share of assigned, e.g. 0.85.
        /// </summary>
        public decimal ispunjeno_p => zadato == 0 ? 0 : ispunjeno / zadato;

        public decimal poen => ispunjeno * koef_i;

        public decimal poen_p => ispunjeno_p * 100 * koef_i_p;
    }

    /// <summary>
    /// One activity of one worker: up to four measures and the sum of their points, poen and
    /// poen_p, as the Excel export sums both point columns per activity.
    /// </summary>
    public class SkupPodataka
    {
        public PTipoviAktivnosti TipAktivnosti { get; set; }
        public PTipoviTerminala TipTerminala { get; set; }
        public string Naziv { get; set; }
        public string Opis { get; set; }
        public PTuple BrojPikova { get; set; }
        public PTuple Masa { get; set; }
        public PTuple BrojLinija { get; set; }
        public PTuple BrojDokumenata { get; set; }

        public decimal zbirPoena => Poeni(BrojPikova) + Poeni(Masa) + Poeni(BrojLinija) + Poeni(BrojDokumenata);

        private static decimal Poeni(PTuple t)
        {
            return t == null ? 0 : t.poen + t.poen_p;
        }
    }
}
