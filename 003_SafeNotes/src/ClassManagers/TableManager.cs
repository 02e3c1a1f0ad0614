using SafeNotes.Helpers;
using SafeNotes.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SafeNotes.ClassManagers
{
    public class TableManager<T> where T : BaseModel, new()
    {
        private List<T> list;

        // Counts ClearList calls: rows read before a change must not fill the cache after it.
        private int version;

        public List<T> GetAll()
        {
            return list ?? (list = SqlHelper.GetAll<T>());
        }

        public async Task<List<T>> GetAllAsync()
        {
            var read = version;
            return list ?? Keep(await SqlHelper.GetAllAsync<T>(), read);
        }

        public List<T> GetAllQuery(string query)
        {
            // Once any Get method has filled the cache, the query is ignored and the cached rows
            // come back unchanged.
            return list ?? (list = SqlHelper._sqlConnection.Query<T>(query));
        }

        public async Task<List<T>> GetAllQueryAsync(string query)
        {
            var read = version;
            return list ?? Keep(await SqlHelper._sqlAsyncConnection.QueryAsync<T>(query), read);
        }

        // Rows read while a change cleared the cache are returned but not kept.
        private List<T> Keep(List<T> rows, int read)
        {
            if (read == version)
                list = rows;
            return rows;
        }

        public void ClearList()
        {
            version++;
            list = null;
        }

        /// <summary>
        /// A Get method must run first, since the list stays null until then.
        /// </summary>
        internal void Save(T item)
        {
            list.Add(item);
            SqlHelper.Save<T>(item, true);
        }

        internal void Delete(T item)
        {
            list.Remove(item);
            SqlHelper.Delete(item);
        }

        internal void Update(T item)
        {
            SqlHelper.Update(item, true);
        }
    }
}
