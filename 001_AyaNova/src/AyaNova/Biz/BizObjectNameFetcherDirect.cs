using System;
using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using AyaNova.Models;

namespace AyaNova.Biz
{
    /// <summary>
    /// Display name of any object through the database's aygetname function: the record's name, or
    /// the translated type name for types that have no table. Unknown ids give an empty string.
    /// </summary>
    internal static class BizObjectNameFetcherDirect
    {
        /// <summary>
        /// Runs on a command the caller already made on an open connection, so a loop of lookups
        /// reuses one command.
        /// </summary>
        internal static string Name(AyaType aType, long id, long translationId, DbCommand cmd)
        {
            cmd.Parameters.Clear();
            cmd.CommandText = "select aygetname(@ayid, @aytype, @tid)";
            AddParameter(cmd, "ayid", id);
            AddParameter(cmd, "aytype", (int)aType);
            AddParameter(cmd, "tid", (int)translationId);
            var result = cmd.ExecuteScalar();
            if (result == null || result is DBNull) return string.Empty;
            return result.ToString();
        }

        /// <summary>
        /// Same, on a command of its own made from the context's connection.
        /// </summary>
        internal static string Name(AyaType aType, long id, long translationId, AyContext ct)
        {
            using (DbCommand cmd = ct.Database.GetDbConnection().CreateCommand())
            {
                ct.Database.OpenConnection();
                return Name(aType, id, translationId, cmd);
            }
        }

        private static void AddParameter(DbCommand cmd, string name, object value)
        {
            var p = cmd.CreateParameter();
            p.ParameterName = name;
            p.Value = value;
            cmd.Parameters.Add(p);
        }
    }
}
