// Stand-in for AsDataSet() of the package ExcelDataReader.DataSet, which no registry serves here:
// one table a worksheet, named after the sheet, columns Column0.., every row including the header,
// empty cells DBNull.
using System.Data;

namespace ExcelDataReader;

public static class ExcelDataSetExtensions
{
    public static DataSet AsDataSet(this IExcelDataReader reader)
    {
        var dataSet = new DataSet();
        do
        {
            var table = dataSet.Tables.Add(reader.Name);
            while (reader.Read())
            {
                while (table.Columns.Count < reader.FieldCount)
                    table.Columns.Add("Column" + table.Columns.Count, typeof(object));
                var row = table.NewRow();
                for (int i = 0; i < reader.FieldCount; i++)
                    row[i] = reader.GetValue(i) ?? DBNull.Value;
                table.Rows.Add(row);
            }
        } while (reader.NextResult());
        return dataSet;
    }
}
