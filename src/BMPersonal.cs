namespace Evlatia.DataLibrary
{
    /// <summary>
    /// Reglas de negocio del personal.
    /// </summary>
    public class BMPersonal
    {
        /// <summary>
        /// Empleado que inició sesión; lo establece el programa que usa la biblioteca tras su propio inicio de sesión.
        /// </summary>
        public static uint IdEmpleadoEnSesion { get; set; }

        /// <summary>
        /// Obtiene el identificador del empleado que inició sesión.
        /// </summary>
        public static uint ObtenerIdEmpleadoEnSesion()
        {
            return IdEmpleadoEnSesion;
        }
    }
}
