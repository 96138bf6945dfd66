/*
 * Collects the report entries for one migration run and passes each appended entry to an optional
 * Callback as soon as it is stored.
 */
using System;
using System.Collections.Generic;

namespace BELRAVEL.Migration.Service.Entities
{
  public class Report
  {
    public Report(String migrateName, MigrationEntity entity)
    {
      this.MigrateName = migrateName;
      this.entity = entity;
      this.ReportItems = new List<ReportEntity>();
    }

    /// <summary>
    /// The column order matches ReportEntity.ToString: time, Type, Result, ItemName.
    /// </summary>
    public const String ReportHeader = "Time\tCategory\tStatus\tAction";

    public String MigrateName { get; private set; }

    public MigrationEntity entity { get; private set; }

    public List<ReportEntity> ReportItems { get; set; }

    public Action<ReportEntity> Callback { get; set; }

    /// <summary>
    /// The entry is stored before the callback runs, so a throwing callback still leaves it in
    /// ReportItems.
    /// </summary>
    public void Append(ReportEntity entity)
    {
      this.ReportItems.Add(entity);

      if (Callback != null)
      {
        Callback(entity);
      }
    }
  }
}
