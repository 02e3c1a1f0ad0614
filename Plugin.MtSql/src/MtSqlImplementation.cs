using System;
using System.IO;

using SQLite;

namespace Plugin.MtSql
{
  /// <summary>
  /// Android implementation for CrossMtSql
  /// </summary>
  public class MtSqlImplementation : IMtSql
  {
    /// <summary>
    /// Gets the SQLlite database path.
    /// </summary>
    /// <returns>The database path.</returns>
    /// <param name="dbName">Database name.</param>
    private string GetDatabasePath(string dbName)
    {
      // On Xamarin.Android, Personal maps to the app's private files directory.
      return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), dbName);
    }

    /// <summary>
    /// Gets the connection to a SQLLite database. If the database doesn´t exist, create automatically.
    /// </summary>
    /// <returns>The connection to a SQLLite database.</returns>
    /// <param name="dbName">Database name.</param>
    public SQLiteConnection GetConnection(string dbName = "database.db3")
    {
      // Create opens or makes the file, and FullMutex serializes access so one connection can be
      // shared across threads. The final true stores DateTime values as ticks, so CreatedAt and
      // UpdatedAt keep full precision but no time zone.
      return new SQLiteConnection(GetDatabasePath(dbName),
        SQLiteOpenFlags.Create |
        SQLiteOpenFlags.ReadWrite |
        SQLiteOpenFlags.FullMutex,
        true
      );
    }

    /// <summary>
    /// Gets the connection to a SQLLite database. If the database doesn´t exist, create automatically.
    /// </summary>
    /// <param name="dbName">Database name.</param>
    public SQLiteConnection GetConnection(string dbName, string dbPath)
    {
      // Path.Combine ignores dbPath when dbName is an absolute path.
      return new SQLiteConnection(Path.Combine(dbPath, dbName),
        SQLiteOpenFlags.Create |
        SQLiteOpenFlags.ReadWrite |
        SQLiteOpenFlags.FullMutex,
        true
      );
    }

    /// <summary>
    /// Gets the connection as an asynchronous operation
    /// </summary>
    /// <returns>The connection async.</returns>
    /// <param name="dbName">Database name.</param>
    public SQLiteAsyncConnection GetConnectionAsync(string dbName = "database.db3")
    {
      // Uses the same flags and tick storage as the synchronous connection, so both read the same
      // DateTime encoding from one file.
      return new SQLiteAsyncConnection(GetDatabasePath(dbName),
        SQLiteOpenFlags.Create |
        SQLiteOpenFlags.ReadWrite |
        SQLiteOpenFlags.FullMutex,
        true
      );
    }

    /// <summary>
    /// Gets the asynchronous connection as an asynchronous operation
    /// </summary>
    /// <returns>The connection async.</returns>
    public SQLiteAsyncConnection GetConnectionAsync(string dbName, string dbPath)
    {
      return new SQLiteAsyncConnection(Path.Combine(dbPath, dbName),
        SQLiteOpenFlags.Create |
        SQLiteOpenFlags.ReadWrite |
        SQLiteOpenFlags.FullMutex,
        true
      );
    }

    /// <summary>
    /// Gets the database as a readable stream. It`s your responsibility to 
    /// close and dispose that stream!
    /// </summary>
    /// <returns>The database as stream.</returns>
    public Stream GetDatabaseAsStream(string dbName = "database.db3")
    {
      // Returns null both when the file is absent and when opening fails, so callers must check
      // before reading and dispose the stream.
      try
      {
        var fileSQLite = GetDatabasePath(dbName);

        if (File.Exists(fileSQLite))
          return File.OpenRead(fileSQLite);

      }
      catch (Exception ex)
      {
        Console.WriteLine(ex);
        return null;
      }
      return null;
    }
  }
}
