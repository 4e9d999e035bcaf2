// Stand-in for the CR library's data service, the maker's own library that is not to be had
// here. The helper runs the given SQL on a SQLite file through Mono.Data.Sqlite.
using System.Data;
using CR.DataService.Interface;
using Mono.Data.Sqlite;

namespace CR.DataService.Interface
{
    public interface IDBHelper
    {
        DataTable GetTable(string sql);
    }
}

namespace CR.DataService
{
    public class DBHelper : IDBHelper
    {
        private readonly string _connectionString;

        public DBHelper(string connectionString)
        {
            _connectionString = connectionString;
        }

        public DataTable GetTable(string sql)
        {
            using (var connection = new SqliteConnection(_connectionString))
            using (var adapter = new SqliteDataAdapter(sql, connection))
            {
                var table = new DataTable();
                adapter.Fill(table);
                return table;
            }
        }
    }
}
