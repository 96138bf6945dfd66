/*
 * Runs a migration as a sequence of IStep classes named in a semicolon-separated Configuration
 * string, and all of them write to one Report. The static constructor indexes every IStep class in
 * the loaded assemblies by its simple name. Do resolves each name, creates an instance with its
 * parameterless constructor and runs the steps in order.
 */
using BELRAVEL.Migration.Service.Entities;
using BELRAVEL.Migration.Service.Steps;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;

namespace BELRAVEL.Migration.Service.Migrate
{
  internal abstract class BaseMigrate
  {
    public abstract String MigrateName { get; }
    public abstract String Configuration { get; }

    public static Dictionary<String, Type> Types { get; private set; }

    static BaseMigrate()
    {
      // Two IStep classes with the same simple name make ToDictionary throw, so type
      // initialization fails.
      BaseMigrate.Types = AppDomain.CurrentDomain.GetAssemblies()
       .SelectMany(a => a.GetTypes().Where(o => typeof(IStep).IsAssignableFrom(o) && o.IsClass))
        .ToDictionary(o => o.Name, o => o);
    }

    public Report Report { get; private set; }
    public MigrationEntity Entity { get; private set; }

    public BaseMigrate(MigrationEntity entity, Action<ReportEntity> callback)
    {
      this.Entity = entity;
      this.Report = new Report(this.MigrateName, entity) { Callback = callback };
    }
    
    public virtual void Do()
    {
      // For example, "StepA; StepB;" gives StepA and StepB. The whole array is built first, so an
      // unknown name throws before any step runs.
      var configItems = Configuration.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
      var steps = configItems.Select(o =>
        {
          Type iStepType;
          if (!BaseMigrate.Types.TryGetValue(o.Trim(), out iStepType))
          {
            throw new NotImplementedException(String.Format(
              "The type [{0}] must be implemented and integrated on [{1}]", o, typeof(IStep)));
          }
          return (IStep)Activator.CreateInstance(iStepType);
        }).ToArray();

      Array.ForEach(steps, o => o.Do(this.Entity, this.Report));
    }
  }
}
