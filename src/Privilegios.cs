using System;
using Evlatia.DataLibrary.Common;
using Evlatia.DataLibrary.Configuration;
using Telnotra.Exceptions;
using Zeion.Data;
using Zeion.Data.Commands;
using Zeion.Data.Wrappers;

namespace Evlatia.DataLibrary
{
    /// <summary>
    /// Permisos otorgados al personal.
    /// </summary>
    public class Privilegios
    {
        public const string PERMISO_CAJA_APLICAR_PAGOS = "CAJA_APLICAR_PAGOS";
        public const string PERMISO_CAJA_CANCELAR_PAGOS = "CAJA_CANCELAR_PAGOS";

        /// <summary>
        /// Valida que el empleado en sesión tenga otorgado el permiso indicado.
        /// </summary>
        /// <param name="permiso">Clave del permiso.</param>
        /// <returns>El identificador del empleado en sesión.</returns>
        /// <exception cref="TelnotraException"></exception>
        public static uint ValidarPermiso(string permiso)
        {
            uint idPersonal = BMPersonal.ObtenerIdEmpleadoEnSesion();
            Command cmd = CommandsHelper.GetCommand("Privilegios.ValidarPermiso");
            cmd["P_IdPersonal"] = idPersonal;
            cmd["P_Permiso"] = permiso;

            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString))
                if (Convert.ToInt32(SqlHelper.ExecuteScalar(wrapper, cmd)) > 0) return idPersonal;

            throw new TelnotraException("El empleado {0} no tiene el permiso {1}.", idPersonal, permiso);
        }
    }
}
