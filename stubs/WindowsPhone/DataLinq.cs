// Stand-in for the phone's local database (LINQ to SQL over a file in isolated storage). Each
// DataContext keeps the rows of its Table<T> fields in its isostore file as JSON, written by
// SubmitChanges with the [Column] values of every row.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Data.Linq.Mapping;
using Newtonsoft.Json.Linq;

namespace System.Data.Linq
{
    public class DataContext : IDisposable
    {
        // Contexts on other threads read and write the same file.
        private static readonly object FileLock = new object();
        private readonly string fileName;
        private readonly List<ITable> tables = new List<ITable>();

        // connectionString: "Data Source=isostore:/file.sdf".
        public DataContext(string connectionString)
        {
            fileName = connectionString.Substring(connectionString.IndexOf("isostore:/") + "isostore:/".Length);
            JObject saved = null;
            lock (FileLock)
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists(fileName))
                {
                    using (StreamReader reader = new StreamReader(store.OpenFile(fileName, FileMode.Open)))
                    {
                        saved = JObject.Parse(reader.ReadToEnd());
                    }
                }
            }
            foreach (FieldInfo field in GetType().GetFields())
            {
                if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(Table<>))
                {
                    ITable table = (ITable)Activator.CreateInstance(field.FieldType, true);
                    table.Load(saved == null ? null : saved[table.Name] as JArray);
                    field.SetValue(this, table);
                    tables.Add(table);
                }
            }
        }

        public bool DatabaseExists()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return store.FileExists(fileName);
            }
        }

        public void CreateDatabase()
        {
            Write();
        }

        public void SubmitChanges()
        {
            foreach (ITable table in tables)
            {
                table.Apply();
            }
            Write();
        }

        public void Dispose()
        {
        }

        private void Write()
        {
            JObject saved = new JObject();
            foreach (ITable table in tables)
            {
                saved[table.Name] = table.Save();
            }
            lock (FileLock)
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (StreamWriter writer = new StreamWriter(store.OpenFile(fileName, FileMode.Create)))
            {
                writer.Write(saved.ToString());
            }
        }
    }

    internal interface ITable
    {
        string Name { get; }
        void Load(JArray rows);
        void Apply();
        JArray Save();
    }

    public sealed class Table<TEntity> : IEnumerable<TEntity>, ITable where TEntity : class
    {
        private readonly List<TEntity> rows = new List<TEntity>();
        private readonly List<TEntity> inserts = new List<TEntity>();
        private readonly List<TEntity> deletes = new List<TEntity>();
        private readonly PropertyInfo[] columns = typeof(TEntity).GetProperties().Where(p => p.GetCustomAttribute<ColumnAttribute>() != null).ToArray();

        internal Table()
        {
        }

        public string Name
        {
            get
            {
                return typeof(TEntity).Name;
            }
        }

        // Waits for SubmitChanges.
        public void InsertOnSubmit(TEntity entity)
        {
            inserts.Add(entity);
        }

        // Waits for SubmitChanges.
        public void DeleteOnSubmit(TEntity entity)
        {
            deletes.Add(entity);
        }

        public IEnumerator<TEntity> GetEnumerator()
        {
            return rows.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        void ITable.Load(JArray saved)
        {
            foreach (JObject values in saved ?? new JArray())
            {
                TEntity row = Activator.CreateInstance<TEntity>();
                foreach (PropertyInfo column in columns)
                {
                    column.SetValue(row, values[column.Name].ToObject(column.PropertyType));
                }
                rows.Add(row);
            }
        }

        // An IsDbGenerated key is given the next number on insert.
        void ITable.Apply()
        {
            PropertyInfo key = columns.FirstOrDefault(c => c.GetCustomAttribute<ColumnAttribute>().IsDbGenerated);
            foreach (TEntity row in inserts)
            {
                if (key != null)
                {
                    long next = rows.Select(r => Convert.ToInt64(key.GetValue(r))).DefaultIfEmpty(0).Max() + 1;
                    key.SetValue(row, Convert.ChangeType(next, key.PropertyType));
                }
                rows.Add(row);
            }
            rows.RemoveAll(row => deletes.Contains(row));
            inserts.Clear();
            deletes.Clear();
        }

        JArray ITable.Save()
        {
            return new JArray(rows.Select(row => new JObject(columns.Select(c => new JProperty(c.Name, c.GetValue(row) == null ? null : JToken.FromObject(c.GetValue(row)))))));
        }
    }
}

namespace System.Data.Linq.Mapping
{
    public enum AutoSync
    {
        Default,
        OnInsert
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TableAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ColumnAttribute : Attribute
    {
        public bool IsPrimaryKey { get; set; }
        public bool IsDbGenerated { get; set; }
        public string DbType { get; set; }
        public bool CanBeNull { get; set; }
        public AutoSync AutoSync { get; set; }
    }
}

namespace Microsoft.Phone.Data.Linq.Mapping
{
    // The phone's index attribute; the app names this namespace without using it.
    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IndexAttribute : System.Attribute
    {
    }
}
