// Replacement of the outside data library's command (Zeion.Data.Commands), written for this
// project on MySqlConnector: called members only.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using MySqlConnector;
using Zeion.Data.Wrappers;

namespace Zeion.Data.Commands
{
    /// <summary>
    /// Llamada a un procedimiento almacenado, con los valores de sus parámetros por nombre.
    /// </summary>
    public class Command
    {
        private readonly string procedimiento;
        private readonly Dictionary<string, object> valores = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public Command(string procedimiento)
        {
            this.procedimiento = procedimiento;
        }

        public object this[string nombre]
        {
            set { valores[nombre] = value; }
        }

        /// <summary>
        /// Prepara el procedimiento sobre la conexión y la transacción del wrapper. El procedimiento
        /// recibe todos sus parámetros: los que la llamada no fijó van como NULL.
        /// </summary>
        internal MySqlCommand Crear(ConnectionWrapper wrapper)
        {
            var comando = new MySqlCommand(procedimiento, (MySqlConnection)wrapper.Connection, (MySqlTransaction)wrapper.Transaction)
            {
                CommandType = CommandType.StoredProcedure
            };
            MySqlCommandBuilder.DeriveParameters(comando);

            foreach (MySqlParameter parametro in comando.Parameters)
                parametro.Value = valores.TryGetValue(parametro.ParameterName.TrimStart('@'), out object valor) ? valor : DBNull.Value;

            return comando;
        }

        /// <summary>
        /// Ejecuta el procedimiento y devuelve el valor de salida del parámetro indicado (0 si es NULL).
        /// </summary>
        public uint GetUInt(ConnectionWrapper wrapper, string nombre)
        {
            using (MySqlCommand comando = Crear(wrapper))
            {
                comando.ExecuteNonQuery();
                object valor = comando.Parameters[nombre].Value;
                return valor == DBNull.Value ? 0 : Convert.ToUInt32(valor);
            }
        }

        /// <summary>
        /// Ejecuta el procedimiento en la conexión o transacción dadas (o en una propia, que confirma).
        /// Devuelve falso si la base de datos lo rechaza.
        /// </summary>
        public bool TryCommit(string connectionString, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            try
            {
                using (var wrapper = new AutoCommitTransactionWrapper(connectionString, conexion, transaccion))
                using (MySqlCommand comando = Crear(wrapper))
                    comando.ExecuteNonQuery();
                return true;
            }
            catch (MySqlException)
            {
                return false;
            }
        }
    }
}
