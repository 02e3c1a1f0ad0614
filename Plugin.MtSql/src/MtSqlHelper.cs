using System;
using System.Collections.Generic;
using System.Linq.Expressions;

using SQLite;

using Plugin.MtSql.Models;

namespace Plugin.MtSql
{
  /// <summary>
  /// This is a helper class that will let you do connection and 
  /// basics CRUD operations in
  /// sqlite without need to import the sqlite binaries into your project. 
  /// </summary>
  public class MtSqlHelper
  {
    /// <summary>
    /// Null until Initialize runs, and every other member dereferences it, so calling them first
    /// throws NullReferenceException.
    /// </summary>
    public SQLiteConnection Conn;

    /// <summary>
    /// Initializes a connection to the Database.
    /// </summary>
    /// <param name="dbName">
    /// A default database {database.db3} 
    /// will be created or you can specify your database.
    /// </param>
    public void Initialize(string dbName = "database.db3")
    {
      // Each call closes the earlier connection and replaces Conn with a newly opened one.
      Conn?.Close();
      Conn = CrossMtSql.Current.GetConnection(dbName);
    }

    /// <summary>
    /// Initializes a connection to the Database.
    /// </summary>
    /// <param name="path">The new DB path to create the db in.</param>
    /// <param name="dbName">
    /// A default database {database.db3} 
    /// will be created or you can specify your database.
    /// </param>
    public void Initialize(string dbName, string path)
    {
      Conn?.Close();
      Conn = CrossMtSql.Current.GetConnection(dbName, path);
    }

    /// <summary>
    /// Saves the object to the database. If it already exists, 
    /// the object id will serve as a reference and the object 
    /// will be updated, otherwise it will be created
    /// </summary>
    /// <returns>The id of the element</returns>
    /// <param name="item">Item to save.</param>
    public string Save<TType>(TType item)
      where TType : BaseModel, new()
    {
      // The lookup by Id decides between insert and update, so a record whose Id is set but not
      // yet stored is inserted under that Id.
      if (Conn.Table<TType>()
        .FirstOrDefault(x => x.Id == item.Id) == null)
      {
        // Only new records without an Id get a GUID; an Id supplied by the caller is kept.
        if (string.IsNullOrEmpty(item.Id))
        {
          item.Id = Guid.NewGuid().ToString();
        }

        // Both stamps come from separate DateTime.Now reads in local time, so they can differ
        // slightly.
        item.CreatedAt = DateTime.Now;
        item.UpdatedAt = DateTime.Now;

        Conn.Insert(item);
        return item.Id;
      }

      // CreatedAt is not touched here, and Update writes back whatever value the passed object
      // carries.
      item.UpdatedAt = DateTime.Now;
      Conn.Update(item);
      return item.Id;
    }

    /// <summary>
    /// Creates the table.
    /// </summary>
    public void CreateTable<TType>()
    {
      Conn.CreateTable<TType>();
    }

    /// <summary>
    /// Inserts the item to the database.
    /// </summary>
    /// <returns>The item key.</returns>
    /// <param name="item">Generic type of object to Save.</param>
    public int Insert<TType>(TType item)
    {
      return Conn.Insert(item);
    }

    /// <summary>
    /// Inserts a list of items to the database
    /// </summary>
    /// <returns>The number of elements inserted.</returns>
    /// <param name="items">List of generic type objects to Save.</param>
    public int InsertAll<TType>(IEnumerable<TType> items)
    {
      // Passing true runs the whole batch in one transaction, so a failing item leaves none of the
      // batch inserted.
      return Conn.InsertAll(items, true);
    }

    /// <summary>
    /// Updates the item to the database.
    /// </summary>
    /// <returns>The key of the affected row.</returns>
    /// <param name="item">Generic type to Save.</param>
    public int Update<TType>(TType item)
    {
      return Conn.Update(item);
    }

    /// <summary>
    /// Gets the first item row that match the conditions on the expression.
    /// </summary>
    /// <returns>The first object that match the expression.</returns>
    /// <param name="expression">Clausule expression.</param>
    public TType FirstOrDefault<TType>(Expression<Func<TType, bool>> expression) where TType : new()
    {
      return Conn.Table<TType>().FirstOrDefault(expression);
    }
    /// <summary>
    /// Gets the first item with the specified ID
    /// </summary>
    /// <returns>The object with the specified id.</returns>
    /// <param name="itemId">Item identifier.</param>
    public TType GetFromId<TType>(string itemId) where TType : new()
    {
      // Looks up by primary key and throws when no row matches instead of returning null.
      return Conn.Get<TType>(itemId);
    }

    /// <summary>
    /// Get all items from a table that match the specified 
    /// parameter and the given value as collection 
    /// </summary>
    /// <returns>The matching objects in a collection as object.</returns>
    /// <param name="parameter">The searching parameter.</param>
    /// <param name="value">The searching value.</param>
    public IEnumerable<TType> GetBy<TType>(string parameter, object value)
      where TType : new()
    {
      // parameter must name a property or field of TType, and value must have that member's type,
      // or building the expression throws. For example, GetBy<BaseModel>("Id", "abc") yields x =>
      // x.Id == "abc".
      var arg = Expression.Parameter(typeof(TType));
      var expr = Expression.Lambda<Func<TType, bool>>(
        Expression.Equal(
          Expression.PropertyOrField(arg, parameter), // Property to search
          Expression.Constant(value)                  // Searched value
        ),
        arg
      );

      // The query is deferred: it runs when enumerated, and each enumeration queries the database
      // again.
      return Conn.Table<TType>().Where(expr);
    }

    /// <summary>
    /// Gets all items in a Table as a list of objects
    /// </summary>
    /// <returns>The all.</returns>
    public List<TType> GetAll<TType>() where TType : new()
    {
      return Conn.Table<TType>().ToList();
    }

    /// <summary>
    /// Deletes the item.
    /// </summary>
    /// <returns>The number of deleted rows.</returns>
    /// <param name="item">Item to delete.</param>
    public int Delete<TType>(TType item)
    {
      return Conn.Delete(item);
    }

    /// <summary>
    /// Deletes all data in a given class
    /// </summary>
    public int DeleteAll<TType>()
    {
      // Removes every row but keeps the table; returns the number deleted.
      return Conn.DeleteAll<TType>();
    }

    /// <summary>
    /// Checks if an element with the given ID exists
    /// </summary>
    /// <returns>The exists.</returns>
    /// <param name="itemId">Item identifier.</param>
    internal bool Exists<TType>(string itemId) where TType : new()
    {
      // Relies on Get throwing when no row has this key; any other failure, such as a missing
      // table, also reads as false.
      try
      {
        Conn.Get<TType>(itemId);
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }

    /// <summary>
    /// Counts the elements in a table
    /// </summary>
    /// <returns>The count.</returns>
    public int Count<TType>() where TType : new()
    {
      // -1 marks a failed count, such as a missing table, and is distinct from an empty table's 0.
      try
      {
        return Conn.Table<TType>().Count();
      }
      catch (Exception)
      {
        return -1;
      }
    }
  }
}
