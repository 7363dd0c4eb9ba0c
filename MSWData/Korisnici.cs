namespace MSWData
{
    public partial class Korisnici
    {
        /// <summary>
        /// The autologin barcode carries login|pass, so the password is kept as given.
        /// </summary>
        public void SetPassword(string password)
        {
            pass = password;
        }
    }
}
