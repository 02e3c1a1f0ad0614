/*
 * Base for stored models: a string key plus creation and update times.
 */
using System;
using SQLite;

namespace Plugin.MtSql.Models
{
  public class BaseModel
  {
    /// <summary>
    /// Save fills a null or empty Id with a new GUID string.
    /// </summary>
    [PrimaryKey] 
    public string Id { get; set; }
    
    public DateTime CreatedAt { get; set; }

    public DateTime UpdatedAt { get; set; }
  }
}
