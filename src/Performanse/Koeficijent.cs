namespace SupervisorDashboards.Performanse
{
    /// <summary>
    /// One scoring coefficient; a class, so the panel's two-way binding edits the instance KList holds.
    /// </summary>
    public class Koeficijent
    {
        public short index { get; set; }
        public decimal value { get; set; }
    }
}
