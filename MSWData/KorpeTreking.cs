namespace MSWData.KorpeTreking
{
    /// <summary>
    /// A basket line is known by its basket, article and order.
    /// </summary>
    public interface IKorpeArtikliKey
    {
        short kpID { get; }
        int artID { get; }
        int? pID { get; }
    }

    public class KorpeTrekingItem
    {
        public KorpeArtikli kp { get; set; }
        public Artikli art { get; set; }
        public PorudzbineSignalling pr { get; set; }
    }
}
