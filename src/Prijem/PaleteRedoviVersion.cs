/*
 * Snapshot of the highest row version and the row count for three sets of rows. Two snapshots are
 * equal only when all six values match, so a change in any count or version makes them differ.
 */
namespace SupervisorDashboards.Prijem
{
  using System.Data.Entity;
  using System.Windows;
  using System.Windows.Controls;
  using MSWData;
  using MSWData.DataFactories;
  using BasicUtils;

  public class PaleteRedoviVersion
  {
    public SQLRowVersion PS_MaxV { get; set; }
    public SQLRowVersion PA_MaxV { get; set; }
    public SQLRowVersion PT_MaxV { get; set; }

    public int PS_Count { get; set; }
    public int PA_Count { get; set; }
    public int PT_Count { get; set; }

    public override bool Equals(object obj)
    {

      // A null argument or an object of another type gives false.
      if (!(obj is PaleteRedoviVersion))
      {
        return false;
      }

      PaleteRedoviVersion o = (PaleteRedoviVersion)obj;

      return o.PS_Count == this.PS_Count && o.PA_Count == this.PA_Count && o.PT_Count == this.PT_Count
        && o.PS_MaxV == this.PS_MaxV && o.PA_MaxV == this.PA_MaxV && o.PT_MaxV == this.PT_MaxV;

    }
  }
}
