// Base of the stand-in's typed data tables (the CDS data sets' tables): columns given by name and
// type, rows of one typed row class.
using System;
using System.Data;
using System.Reflection;

namespace ConfigDataService.StandIn
{
    public abstract class TypedTable<TRow> : TypedTableBase<TRow> where TRow : DataRow
    {
        protected TypedTable(string tableName, params object[] columns)
        {
            this.TableName = tableName;
            for (var i = 0; i < columns.Length; i += 2)
            {
                this.Columns.Add((string)columns[i], (Type)columns[i + 1]);
            }
        }

        public int Count => this.Rows.Count;

        public TRow this[int index] => (TRow)this.Rows[index];

        public TRow AddRow(params object[] values)
        {
            var row = (TRow)this.NewRow();
            for (var i = 0; i < values.Length; i += 2)
            {
                row[(string)values[i]] = values[i + 1] ?? DBNull.Value;
            }
            this.Rows.Add(row);
            return row;
        }

        protected override Type GetRowType() => typeof(TRow);

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            return (TRow)Activator.CreateInstance(typeof(TRow), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { builder }, null);
        }
    }
}
