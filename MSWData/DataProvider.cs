namespace MSWData
{
    public static class DataProvider
    {
        /// <summary>
        /// The session of the user the program runs as; the start sets it before any screen opens.
        /// </summary>
        public static Session Session { get; set; }
    }

    public class Session
    {
        public Korisnici User { get; set; }
    }
}
