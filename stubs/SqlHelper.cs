// Replacement of the outside data library's helper (Zeion.Data.SqlHelper), written for this
// project on MySqlConnector: called members only.
using System.Data.Common;
using MySqlConnector;
using Zeion.Data.Commands;
using Zeion.Data.Wrappers;

namespace Zeion.Data
{
    /// <summary>
    /// Ejecuta comandos sobre la conexión de un wrapper.
    /// </summary>
    public static class SqlHelper
    {
        public static DbDataReader ExecuteReader(ConnectionWrapper wrapper, Command cmd)
        {
            return cmd.Crear(wrapper).ExecuteReader();
        }

        public static object ExecuteScalar(ConnectionWrapper wrapper, Command cmd)
        {
            using (MySqlCommand comando = cmd.Crear(wrapper))
                return comando.ExecuteScalar();
        }
    }
}
