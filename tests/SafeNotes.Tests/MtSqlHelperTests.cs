/*
 * Checks MtSqlHelper against a new database file in a fresh temporary folder: a first Save inserts
 * and returns an id, and a second Save of the same object updates it. GetBy filters by a property
 * name, and Count returns -1 for a model that has no table.
 */
using System;
using System.IO;
using System.Linq;
using Plugin.MtSql;
using Plugin.MtSql.Models;
using Xunit;

namespace SafeNotes.Tests
{
    /// <summary>
    /// The only model given a table, in NewHelper.
    /// </summary>
    public class Item : BaseModel
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// Never passed to CreateTable, so the helper finds no table for it.
    /// </summary>
    public class Untabled : BaseModel
    {
    }

    public class MtSqlHelperTests
    {
        /// <summary>
        /// Each call creates its own temporary subdirectory, so tests never share a database file.
        /// Initialize must run before CreateTable.
        /// </summary>
        private static MtSqlHelper NewHelper()
        {
            var helper = new MtSqlHelper();
            helper.Initialize("test.db3", Directory.CreateTempSubdirectory("mtsql").FullName);
            helper.CreateTable<Item>();
            return helper;
        }

        [Fact]
        public void SaveInsertsWithNewIdThenUpdates()
        {
            var helper = NewHelper();
            var item = new Item { Name = "first" };
            var id = helper.Save(item);
            Assert.False(string.IsNullOrEmpty(id));
            item.Name = "second";
            // The second Save keeps the item's id, so it updates the row rather than adding one.
            helper.Save(item);
            var all = helper.GetAll<Item>();
            Assert.Single(all);
            Assert.Equal("second", helper.GetFromId<Item>(id).Name);
        }

        [Fact]
        public void GetByFindsItemsByANamedProperty()
        {
            var helper = NewHelper();
            helper.Save(new Item { Name = "a" });
            helper.Save(new Item { Name = "b" });
            // nameof keeps the queried column name in step with the property.
            var found = helper.GetBy<Item>(nameof(Item.Name), "b").ToList();
            Assert.Single(found);
            Assert.Equal("b", found[0].Name);
        }
    
        [Fact]
        public void CountIsMinusOneForAMissingTable()
        {
            var helper = NewHelper();
            helper.Save(new Item { Name = "a" });
            Assert.Equal(1, helper.Count<Item>());
            // -1, unlike 0, tells a missing table apart from an empty one.
            Assert.Equal(-1, helper.Count<Untabled>());
        }
    }
}
