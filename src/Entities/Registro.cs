using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Evlatia.Entities
{
    /// <summary>
    /// Registro que toma sus valores de la fila actual de un lector de datos.
    /// </summary>
    public abstract class Registro
    {
        public abstract void Extract(DbDataReader reader);
    }

    /// <summary>
    /// Lista de registros que se llena con todas las filas de un lector de datos.
    /// </summary>
    public class Listado<T> : List<T> where T : Registro, new()
    {
        public Listado() { }

        public Listado(DbDataReader reader)
        {
            Extract(reader);
        }

        public void Extract(DbDataReader reader)
        {
            while (reader.Read())
            {
                var registro = new T();
                registro.Extract(reader);
                Add(registro);
            }
        }
    }

    /// <summary>
    /// Lectura de columnas que pueden venir nulas.
    /// </summary>
    internal static class Lector
    {
        public static uint UInt(this DbDataReader reader, string columna)
        {
            return reader[columna] is DBNull ? 0 : Convert.ToUInt32(reader[columna]);
        }

        public static decimal Decimal(this DbDataReader reader, string columna)
        {
            return reader[columna] is DBNull ? 0 : Convert.ToDecimal(reader[columna]);
        }

        public static string Texto(this DbDataReader reader, string columna)
        {
            return reader[columna] is DBNull ? null : Convert.ToString(reader[columna]);
        }

        public static DateTime Fecha(this DbDataReader reader, string columna)
        {
            return reader[columna] is DBNull ? default(DateTime) : Convert.ToDateTime(reader[columna]);
        }
    }
}
