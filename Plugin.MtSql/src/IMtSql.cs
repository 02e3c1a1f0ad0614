using System.IO;

using SQLite;


namespace Plugin.MtSql
{
  /// <summary>
  /// Interface for MtSql
  /// </summary>
  public interface IMtSql
  {
    /// <summary>
    /// Gets the SQLite database as a Conection object.
    /// </summary>
    /// <returns>The connection.</returns>
    /// <param name="dbName">The SQLite database to open the conexion.</param>
    SQLiteConnection GetConnection(string dbName = "database.db3");

    /// <summary>
    /// Gets the SQLite database as a Conection object.
    /// </summary>
    /// <returns>The connection.</returns>
    /// <param name="dbName">The SQLite database to open the conexion.</param>
    SQLiteConnection GetConnection(string dbName, string path);

    /// <summary>
    /// Gets the SQLite database as a Conection object to work with async 
    /// operations.
    /// </summary>
    /// <returns>The connection.</returns>
    /// <param name="dbName">The SQLite database to open the conexion.</param>
    SQLiteAsyncConnection GetConnectionAsync(string dbName = "database.db3");

    /// <summary>
    /// Gets the SQLite database as a Conection object to work with async 
    /// operations.
    /// </summary>
    /// <returns>The connection.</returns>
    /// <param name="dbName">The SQLite database to open the conexion.</param>
    SQLiteAsyncConnection GetConnectionAsync(string dbName, string path);

    /// <summary>
    /// Gets the database as a readable stream. It`s your responsibility to 
    /// close and dispose that stream!
    /// </summary>
    /// <returns>The database as stream.</returns>
    Stream GetDatabaseAsStream(string dbName = "database.db3");
  }
}
