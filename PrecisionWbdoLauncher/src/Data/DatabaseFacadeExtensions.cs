using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Precision.WbdoLauncher.Data;

/// <summary>
/// EF Core 3.1 counterpart of the later Database.SqlQueryRaw: runs the SQL with its values as
/// parameters @p0, @p1, ... and returns the first column of each row.
/// </summary>
internal static class DatabaseFacadeExtensions
{
  public static List<T> SqlQueryRaw<T>(this DatabaseFacade database, string sql, params object[] parameters)
  {
    var connection = database.GetDbConnection();
    database.OpenConnection();
    try
    {
      using DbCommand command = connection.CreateCommand();
      command.CommandText = sql;
      for (var i = 0; i < parameters.Length; i++)
      {
        var parameter = command.CreateParameter();
        parameter.ParameterName = $"@p{i}";
        parameter.Value = parameters[i];
        command.Parameters.Add(parameter);
      }

      var result = new List<T>();
      using var reader = command.ExecuteReader();
      while (reader.Read())
        result.Add((T)Convert.ChangeType(reader.GetValue(0), typeof(T)));
      return result;
    }
    finally
    {
      database.CloseConnection();
    }
  }
}
