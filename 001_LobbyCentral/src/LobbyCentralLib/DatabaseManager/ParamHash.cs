/*
 * Collects the named parameters of a query as a list. The three-argument Add puts "@" in front of
 * a name that lacks it, so "id" and "@id" give the same name, and it stores a null value as
 * DBNull.Value.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace GalsaRel.DatabaseManager
{
    /// <summary>
    /// Named parameters (@name) handed to DBFactory with a query.
    /// </summary>
    [Serializable]
    public class ParamHash : List<ParamHash.Param>
    {
        [Serializable]
        public class Param
        {
            public string Name { get; set; }
            public object Value { get; set; }
            public DbType Type { get; set; }
        }

        public void Add(string name, object value, DbType type)
        {
            Add(new Param() { Name = name.StartsWith("@") ? name : "@" + name, Value = value ?? DBNull.Value, Type = type });
        }
    }
}
