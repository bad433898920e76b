/*
 * Lazily creates an Entity Framework DbContext of the type given at construction. On first
 * creation it records whether the database exists and whether a connection opens. Exist has
 * meaning only after GetDbContext has run, and later calls return the cached context without
 * checking again. Dispose releases the context.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Core.EntityClient;
using System.Data.SqlClient;

namespace DistributionPlanningAssistant.DWH
{
    public class GetContext
    {
        //DWH Context
        private DbContext _db;
        private Type _ContextType;
        private bool _Exist;
        private bool _isOpenable;
        /// <summary>
        /// True only if the database existed and the test open succeeded at the first GetDbContext
        /// call. It reads false before that call because both fields start false.
        /// </summary>
        public bool Exist 
        { 
            get  {
                return _Exist && _isOpenable;
            } 
        }
        #region constructor

        public GetContext(Type ContextType)
        {
            this._ContextType = ContextType;           
        }
        #endregion

        #region GetDbContext
        public DbContext GetDbContext()
        {
            // Activator needs a public parameterless constructor on the context type, which
            // LocalDB and MDdb both provide.
            if (_db == null)
                _db = (DbContext)Activator.CreateInstance(_ContextType);//we don't care, EF WILL throw you a hell of exception, if not one im catching later on
            else
                return _db;
           
            this._isOpenable = true;
            _Exist = _db.Database.Exists();
            // The connection is opened and closed once only to test reachability. An exception
            // here just clears _isOpenable.
            try
            {
                _db.Database.Connection.Open();
            }
            catch (Exception)
            {
                _isOpenable = false;
            }
            finally
            {
                
                _db.Database.Connection.Close();
            }

            return _db;
        }
        #endregion

        #region IDisposable Support
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    this._db?.Dispose();
                }
                
                disposedValue = true;
            }
        }


        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
