/*
 * Copies one page of rows from a DataTable into a new table with the same columns. Page numbers
 * start at 1.
 */
using System;
using System.Data;
using System.Linq;

namespace Dornelor
{
    public class DataTableHelper
    {

        public static DataTable GetPagedTable(DataTable dt, int PageIndex, int PageSize)
        { //PageIndex表示第几页，PageSize表示每页的记录数
            // A PageIndex of 0 means no paging, and returns the same table instance rather than a
            // copy.
            if (PageIndex == 0)
                return dt;
            DataTable newdt = dt.Copy();
            newdt.Clear();//copy dt的框架
            // E.g. PageIndex 3 and PageSize 10 on 25 rows: rowbegin is 20 and rowend is 30,
            // clamped to 25, so rows 20–24 are copied. A start past the last row gives an empty
            // table.
            int rowbegin = (PageIndex - 1) * PageSize;
            int rowend = PageIndex * PageSize;

            if (rowbegin >= dt.Rows.Count)
                return newdt;//起始行超出记录数，返回空表

            if (rowend > dt.Rows.Count)
                rowend = dt.Rows.Count;
            for (int i = rowbegin; i <= rowend - 1; i++)
            {
                DataRow newdr = newdt.NewRow();
                DataRow dr = dt.Rows[i];
                foreach (DataColumn column in dt.Columns)
                {
                    newdr[column.ColumnName] = dr[column.ColumnName];
                }
                newdt.Rows.Add(newdr);
            }
            return newdt;
        }
    }
}
