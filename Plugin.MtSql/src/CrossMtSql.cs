using System;

namespace Plugin.MtSql
{
  /// <summary>
  /// Cross platform MtSql Sqlite implementations
  /// </summary>
  public static class CrossMtSql
  {
    private static MtSqlHelper _helper;

    /// <summary>
    /// PublicationOnly lets concurrent first calls each run the factory, keeping the first result;
    /// a factory exception is not cached and is retried on the next access.
    /// </summary>
    static Lazy<IMtSql> implementation = new Lazy<IMtSql>(() => CreateMtSql(), System.Threading.LazyThreadSafetyMode.PublicationOnly);
    /// <summary>
    /// Gets if the plugin is supported on the current platform.
    /// </summary>
    public static bool IsSupported => implementation.Value == null ? false : true;

    /// <summary>
    /// Current plugin implementation to use
    /// </summary>
    public static IMtSql Current
    {
      // With the factory shown this never throws; the check keeps Current from handing out null.
      get
      {
        var ret = implementation.Value;
        if (ret == null)
        {
          throw NotImplementedInReferenceAssembly();
        }
        return ret;
      }
    }

    /// <summary>
    /// This is a helper class that will let you do connection and 
    /// basics CRUD operations in 
    /// sqlite without need to import the sqlite binaries into your project.
    /// </summary>
    public static MtSqlHelper Helper => _helper ?? (_helper = new MtSqlHelper());

    static IMtSql CreateMtSql()
    {
      return new MtSqlImplementation();
    }

    internal static Exception NotImplementedInReferenceAssembly()
    {
      return new NotImplementedException("This functionality is not implemented in the portable version of this assembly.  You should reference the NuGet package from your main application project in order to reference the platform-specific implementation.");
    }
  }
}
