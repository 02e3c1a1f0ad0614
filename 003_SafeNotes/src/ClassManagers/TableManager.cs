using SafeNotes.Helpers;
using SafeNotes.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SafeNotes.ClassManagers
{
    public class TableManager<T> where T : BaseModel, new()
    {
        private List<T> list;

        public List<T> GetAll()
        {
            return list ?? (list = SqlHelper.GetAll<T>());
        }

        public async Task<List<T>> GetAllAsync()
        {
            return list ?? (list = await SqlHelper.GetAllAsync<T>());
        }

        public List<T> GetAllQuery(string query)
        {
            // Once any Get method has filled the cache, the query is ignored and the cached rows
            // come back unchanged.
            return list ?? (list = SqlHelper._sqlConnection.Query<T>(query));
        }

        public async Task<List<T>> GetAllQueryAsync(string query)
        {
            return list ?? (list = await SqlHelper._sqlAsyncConnection.QueryAsync<T>(query));
        }

        public void ClearList()
        {
            if (list != null)
            {
                // Clearing before dropping the reference also empties any list already returned to
                // callers.
                list.Clear();
                list = null;
            }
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
