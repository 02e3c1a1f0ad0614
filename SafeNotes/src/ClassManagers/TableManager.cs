using SafeNotes.Helpers;
using SafeNotes.Models;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SafeNotes.ClassManagers
{
    public class TableManager<T> where T : BaseModel, new()
    {
        private List<T> list;

        // Rows read by a column query, kept apart from the table's full rows, one list per query.
        private readonly ConcurrentDictionary<string, List<T>> queries = new ConcurrentDictionary<string, List<T>>();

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
            return queries.GetOrAdd(query, q => SqlHelper._sqlConnection.Query<T>(q));
        }

        public async Task<List<T>> GetAllQueryAsync(string query)
        {
            var read = version;
            return queries.TryGetValue(query, out var rows) ? rows : Keep(await SqlHelper._sqlAsyncConnection.QueryAsync<T>(query), read, query);
        }

        // Rows read while a change cleared the cache are returned but not kept.
        private List<T> Keep(List<T> rows, int read, string query = null)
        {
            if (read == version && query == null)
                list = rows;
            else if (read == version)
                queries[query] = rows;
            return rows;
        }

        public void ClearList()
        {
            version++;
            list = null;
            queries.Clear();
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
