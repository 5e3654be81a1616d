using System.Data.Common;
using Evlatia.DataLibrary.Common;
using Evlatia.DataLibrary.Configuration;
using Evlatia.Entities;
using Zeion.Data;
using Zeion.Data.Commands;
using Zeion.Data.Wrappers;

namespace Evlatia.DataLibrary.Instalaciones
{
    /// <summary>
    /// Acceso a datos de las instalaciones.
    /// </summary>
    public class DAInstalaciones
    {
        /// <summary>
        /// Permite obtener una instalación por su id o, si se indica, también por su folio
        /// </summary>
        /// <param name="idOFolio">identificador o folio de la instalación</param>
        /// <param name="conexion">conexión que se desea utilizar para la operación</param>
        /// <param name="porFolio">valor que indica si el valor dado puede ser también un folio</param>
        public static Instalacion Obtener(uint idOFolio, DbConnection conexion = null, bool porFolio = false)
        {
            Command cmd = CommandsHelper.GetCommand("Instalaciones.Obtener");
            cmd["P_IdOFolio"] = idOFolio;
            cmd["P_PorFolio"] = porFolio;

            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, cmd))
                if (reader.Read()) return new Instalacion(reader);
            return null;
        }
    }
}
