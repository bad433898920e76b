/*
 * Base class for loading rows staged in PSA tables into one Entity Framework table of the data
 * warehouse. The constructor takes the column list from the entity's properties (all except ID),
 * pulls those columns from the PSA as DataTables, and decides from the total row count whether old
 * data is deleted. importToDWH runs inside one transaction: it detaches tracked entries,
 * optionally deletes all rows, calls the subclass's dataCleaning, and converts each DataRow to an
 * entity by reflection. It then lets subclasses regroup the entities, adds them to the DbSet,
 * saves, commits, and only then updates the PSA status per table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using System.Reflection;
using System.Data;
using log4net;

namespace ETL.TransformLoad
{
    public abstract class LoadToDWH
    {
        /// <summary>
        /// Sums rows across all PSA tables; with tables of 0 and 3 rows the total is 3 and the flag
        /// is true, while a total of 0 keeps the existing DWH rows.
        /// </summary>
        protected void SetTruncateFlag()
        {
            int number = 0;
            foreach (DataTable dt in dataTables)
            {
                number = number + dt.Rows.Count;
            }
            if (number == 0)
            {
                TruncateAllOldData = false;
            }
            else
            { TruncateAllOldData = true; }
        }

        protected static readonly ILog log = Logs.LogHelper.GetLogger("DWH.log");
        protected System.Data.Entity.DbSet _table;
        protected System.Type _entityType;
        protected List<string> obligatoryColumns = new List<string>();
        protected List<string> optionalColumns = new List<string>();
        protected List<System.Data.DataTable> dataTables;
        protected List<object> entitiesList = new List<object>();
        protected ImportData PSA;
        protected System.Data.Entity.DbContext db;

        protected bool TruncateAllOldData;

        /// <summary>
        /// The order matters: _entityType must be set before the columns are derived, PSA before
        /// getDataFromPSA, and dataTables before SetTruncateFlag counts them.
        /// </summary>
        public LoadToDWH(System.Data.Entity.DbSet table, System.Data.Entity.DbContext db, ImportData importData)
        {
            this._table = table;
            this._entityType = this._table.ElementType;
            setObligatoryAndOptionalColumns();
            this.db = db;
            PSA = importData;
            dataTables = getDataFromPSA();
            SetTruncateFlag();
        }

        #region PublicMethods

        public void importToDWH()
        {
            try
            {
                //usunięcie starych i wstawienie nowych danych w jednej transakcji - błąd przywraca stare dane DWH
                using var transaction = db.Database.BeginTransaction();
                //odłączenie od kontekstu EF wszystkich śledzonych wierszy (State = Detached)
                foreach (var entry in db.ChangeTracker.Entries())
                {
                    // Detaching everything the shared context tracks keeps entities from earlier
                    // work out of this load's SaveChanges.
                    entry.State = EntityState.Detached;
                }
                //usunięcie wszystkich dotychczasowych danych z tabeli DWH, jeżeli w PSA istnieje przynajmniej jeden wiersz
                if (TruncateAllOldData)
                {
                    truncateDWHTable();
                }
                //czyszczenie danych
                dataCleaning();
                //import DataTables do EF, przygotowanie wierszy do wstawienia w bazie
                foreach (DataTable currentDataTable in dataTables)
                {
                    log.Info(currentDataTable.TableName + " DWH start");
                    foreach (DataRow dr in currentDataTable.AsEnumerable())
                    {
                        entitiesList.Add(CreateAndConvertRecord(dr));
                    }
                    log.Info(currentDataTable.TableName + " DWH end");
                }
                if (entitiesList.Count != 0) //nie wstawiamy pustej listy
                {
                    entitiesList = groupByEntities(entitiesList); //grupowanie unikalnych różnych encji
                    fillDbSet(entitiesList); //ustawienie flagi wierszów do dodania w EF
                }
                saveChangesToDB(); //zapisanie wszystkich zmian w DWH
                // If anything above throws, the using declaration disposes the transaction without
                // committing, so the DELETE and the inserts are both rolled back.
                transaction.Commit();
                //Zaznaczamy import do DWH jako zakonczony sukcesem - dopiero po zapisaniu zmian w DWH
                foreach (DataTable currentDataTable in dataTables)
                {
                    // Each PSA table is identified by the TableName of its DataTable.
                    PSA.SetPSAStatusForSingleTable(0, 2, currentDataTable.TableName);
                }
            }
            catch (Exception e)
            { throw; }

        }
        #endregion
        #region protectedMethods



        protected abstract void dataCleaning();
        #endregion

        #region DataBaseMethods

        /// <summary>
        /// The table name is the simple name of the DbSet's entity type, so the database table must
        /// be named exactly like the entity class.
        /// </summary>
        public void truncateDWHTable()
        {
            string tableName = this._table.GetType().GenericTypeArguments[0].Name;
            db.Database.ExecuteSqlCommand("DELETE FROM " + tableName);
        }
        #endregion

        #region EntityIteration

        #region encjaProperties
        //obiekt encji zawierający wszystkie właściwości encji przekazanej w trakcie tworzenia klasy
        private List<PropertyInfo> getProperties()
        {
            return _entityType.GetProperties().ToList<PropertyInfo>();
        }
        //Ustawienie kolumn obowiązkowych - wszystkie właściwości encji poza ID
        private void setObligatoryAndOptionalColumns()
        {
            // An entity with ID, Name and Amount yields the columns Name and Amount.
            foreach (PropertyInfo p in getProperties())
            {
                if (p.Name != "ID")
                {
                    obligatoryColumns.Add(p.Name);
                }
            }
        }
        #endregion

        #region EntityConversion
        private List<System.Data.DataTable> getDataFromPSA()
        {

            // Passes null rather than an empty array when there are no optional columns.
            if (optionalColumns.Count > 0)
            {
                return PSA.getDataFromPSAinManyDataTables(obligatoryColumns.ToArray(), optionalColumns.ToArray(), 0);
            }
            else
            {
                return PSA.getDataFromPSAinManyDataTables(obligatoryColumns.ToArray(), null, 0);
            }
        }

        /// <summary>
        /// Metoda wywoływana po utworzeniu encji z wierszy DataRow przekazanych z tabel PSA, pozwala pogrupować encje
        /// </summary>
        /// <param name="entitieslist">Lista entities stworzonych dotychczas</param>
        /// <returns>Lista encji do wstawienia</returns>
        protected virtual List<object> groupByEntities(List<object> entitieslist)
        {
            // The default returns the entitiesList field unchanged.
            return entitiesList;

        }

        /// <summary>
        /// Fills only properties that have a same-named column. For a Nullable property, a blank or
        /// whitespace value gives null and anything else is converted to the inner type, so for
        /// int? "" gives null and "42" gives 42. Other properties are converted directly. Any
        /// conversion failure is logged at debug level and rethrown, which aborts the whole import
        /// transaction.
        /// </summary>
        protected virtual object CreateAndConvertRecord(System.Data.DataRow dr)
        {
            #region
            var record = Activator.CreateInstance(this._entityType);
            var properties = record.GetType().GetProperties().ToList<PropertyInfo>();
            List<PropertyInfo> existingProperties = new List<PropertyInfo>();
            foreach (PropertyInfo p in properties)
            {
                if (dr.Table.Columns.Contains(p.Name))
                {
                    existingProperties.Add(p);
                }
            }

            foreach (PropertyInfo p in existingProperties)
            {
                try
                {
                    if (p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                    {
                        Type innerType = p.PropertyType.GetGenericArguments()[0];
                        if (!string.IsNullOrWhiteSpace(dr[p.Name].ToString()))
                            p.SetValue(record, Convert.ChangeType(dr[p.Name], innerType));
                        else
                            p.SetValue(record, null);
                    }
                    else
                        p.SetValue(record, Convert.ChangeType(dr[p.Name], p.PropertyType));
                }
                catch { log.Debug(String.Format("Property {0}, value {1}, type {2}", p.Name, dr[p.Name], p.PropertyType)); throw; }
            }
            return record;
            #endregion
        }

        #endregion

        #region LastDataBaseMethods
        private void saveChangesToDB()
        {
            try
            {
                // Sends the entities added by fillDbSet; the old rows were already removed by the
                // direct SQL DELETE.
                db.SaveChanges();
            }
            catch
            { throw; }
        }
        private void fillDbSet(List<object> entitiesList)
        {
            // AddRange marks every entity as Added, so each becomes an INSERT at SaveChanges.
            _table.AddRange(entitiesList);
        }
        #endregion
        #endregion
    }

}
