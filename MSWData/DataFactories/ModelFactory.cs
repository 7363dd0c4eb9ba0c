using System.Collections.Generic;
using System.Linq;
using MSWData.KorpeTreking;

namespace MSWData.DataFactories
{
    public static class ModelFactory
    {
        public static MSWEntities getMSWModel()
        {
            return new MSWEntities(Preferences.connectionString);
        }

        /// <summary>
        /// One item per basket line, with its article and its order's signalling row; art and pr
        /// are null when the line's article or order is missing.
        /// </summary>
        public static IEnumerable<KorpeTrekingItem> getKorpeTrekingModel(List<KorpeArtikli> korpeArtikli,
            List<Artikli> artikli, List<PorudzbineSignalling> porudzbine)
        {
            var art = artikli.GroupBy(a => a.artID).ToDictionary(g => g.Key, g => g.First());
            var pr = porudzbine.GroupBy(p => p.pID).ToDictionary(g => g.Key, g => g.First());

            return korpeArtikli.Select(kp => new KorpeTrekingItem
            {
                kp = kp,
                art = art.TryGetValue(kp.artID, out var a) ? a : null,
                pr = kp.pID.HasValue && pr.TryGetValue(kp.pID.Value, out var p) ? p : null
            });
        }
    }
}
