/*
 * Declares a read-only doID key that items can expose, matching the DirektnoOdvajanje key.
 */
namespace MSWData.Prijem
{
    public interface IDirektnoOdvajanjeKey
    {
        int doID { get; }
    }
}
