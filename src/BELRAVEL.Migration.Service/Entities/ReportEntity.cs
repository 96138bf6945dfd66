/*
 * Holds one report line whose time is fixed at construction. ToString writes it tab-separated in
 * the column order of Report.ReportHeader.
 */
using System;

namespace BELRAVEL.Migration.Service.Entities
{
  public class ReportEntity
  {
    public ReportEntity()
    {
      this.DateTime = System.DateTime.Now;
    }

    public DateTime DateTime { get; private set; }

    public String Type { get; set; }
    public String ItemName { get; set; }
    public String Result { get; set; }

    public override string ToString()
    {
      return String.Format("{0}\t{1}\t{2}\t{3}",
        this.DateTime.ToLocalTime(), Type, Result, ItemName);
    }
  }
}
