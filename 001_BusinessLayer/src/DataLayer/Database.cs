/*
 * Wraps a SQLiteConnection with generic read, save and delete operations for entities that expose
 * an integer Id, creating the five entity tables up front. Most methods run under one static lock
 * shared by all instances, so calls through them from separate threads are serialized.
 */
namespace ValneTra.DataLayer
{
    using BusinessLayer.Contracts;
    using System.Linq.Expressions;
    using SQLite;
    using ValneTra.BusinessLayer;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json;

    public class Database
    {
        /// <summary>
        /// Because the lock is static, two Database objects over the same connection still take the
        /// same lock.
        /// </summary>
        private static object locker = new object();

        private SQLiteConnection database;

        #region Constructor

        public Database(SQLiteConnection conn, string path)
        {
            database = conn;
            // CreateTable creates the table only when it is missing, so this runs on every
            // construction without losing rows.
            database.CreateTable<User>();
            database.CreateTable<Tracker>();
            database.CreateTable<Position>();
            database.CreateTable<PushToken>();
            database.CreateTable<PushNotification>();
        }

        #endregion

        #region IBusinessEntity

        public T GetItem<T>(int id) where T : IBusinessEntity, new()
        {
            lock (locker)
            {
                return database.Table<T>()
                    .FirstOrDefault(x => x.Id == id);
            }
        }

        public IEnumerable<T> GetItems<T>() where T : IBusinessEntity, new()
        {
            lock (locker)
            {
                // ToList runs the query inside the lock, so the caller gets a loaded list rather
                // than a lazy query that would execute later outside it.
                return (from i in database.Table<T>() select i).ToList();
            }
        }

        public int SaveItem<T>(T item) where T : IBusinessEntity, new()
        {
            lock (locker)
            {
                // Works as an upsert by Id: an existing row is updated, otherwise the item is
                // inserted, and either call returns the affected row count.
                if (database.Table<T>().Any(x => x.Id == item.Id))
                    return database.Update(item);
                else
                    return database.Insert(item);
            }
        }

        public int InsertItems(IEnumerable items)
        {
            lock (locker)
            {
                return database.InsertAll(items);
            }
        }

        public bool GetIsTableEmpty<T>() where T : IBusinessEntity, new()
        {
            lock (locker)
            {
                return database.Table<T>().Any() == false;
            }
        }

        public int DeleteItem<T>(int id) where T : IBusinessEntity, new()
        {
            lock (locker)
            {
                // Deletes by primary key and returns the number of rows removed, which is 0 when
                // none matched.
                return database.Delete<T>(id);
            }
        }

        public int DeleteItems<T>() where T : IBusinessEntity, new()
        {
            lock (locker)
            {
                return database.DeleteAll<T>();
            }
        }

        public void Reset()
        {
            lock (locker)
            {
                // Plain SQL against table names that match the entity class names. The rows are
                // removed and the schema stays.
                database.Execute("DELETE FROM User");
                database.Execute("DELETE FROM Tracker");
                database.Execute("DELETE FROM Position");
                database.Execute("DELETE FROM PushToken");
                database.Execute("DELETE FROM PushNotification");
            }
        }

        #endregion

        public bool GetTrackerShowOnMap(int trackerId)
        {
            // FirstOrDefault on a bool yields false when no tracker has the id, so a missing
            // tracker reads as hidden.
            return database.Table<Tracker>()
                .Where(x => x.Id == trackerId)
                .Select(x => x.ShowOnMap)
                .FirstOrDefault();
        }
    }
}
