/*
 * Builds a DataTable from a list of objects, taking its columns from the element type's properties
 * via TypeDescriptor and adding one row per element.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;

namespace SRTools
{
    public static class ListToDataTable
    {
        // Kolumna dla każdej publicznej właściwości (z jej typem), wiersz dla każdego elementu listy
        public static DataTable ToDataTable<T>(IList<T> list, string tableName)
        {
            // A null tableName falls back to the type name, e.g. a List<Order> with null gives a
            // table named "Order".
            DataTable dt = new DataTable(tableName ?? typeof(T).Name);
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(typeof(T));
            foreach (PropertyDescriptor property in properties)
            {
                // A DataColumn cannot have a Nullable<> type, so an int? property becomes an int
                // column and its nulls are stored as DBNull below.
                dt.Columns.Add(property.Name, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);
            }
            foreach (T item in list)
            {
                DataRow row = dt.NewRow();
                foreach (PropertyDescriptor property in properties)
                {
                    row[property.Name] = property.GetValue(item) ?? DBNull.Value;
                }
                dt.Rows.Add(row);
            }
            return dt;
        }
    }
}
