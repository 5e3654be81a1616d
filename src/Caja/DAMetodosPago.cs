using System.Data.Common;
using Evlatia.DataLibrary.Common;
using Evlatia.DataLibrary.Configuration;
using Evlatia.Entities;
using Zeion.Data;
using Zeion.Data.Commands;
using Zeion.Data.Wrappers;

namespace Evlatia.DataLibrary.Caja
{
    /// <summary>
    /// Acceso a datos de los métodos de pago.
    /// </summary>
    public class DAMetodosPago
    {
        /// <summary>
        /// Permite obtener un método de pago por su id
        /// </summary>
        /// <param name="id">identificador del método de pago</param>
        /// <param name="conexion">conexión que se desea utilizar para la operación</param>
        public static MetodoPago Obtener(uint id, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("MetodosPago.ObtenerPorId");
            cmd["P_Id"] = id;

            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, cmd))
                if (reader.Read()) return new MetodoPago(reader);
            return null;
        }
    }
}
