namespace Evlatia.DataLibrary.Configuration
{
    /// <summary>
    /// Valores globales que establece el programa que usa la biblioteca.
    /// </summary>
    public static class Globales
    {
        /// <summary>
        /// Cadena de conexión a la base de datos.
        /// </summary>
        public static string ConnectionString { get; set; }
    }
}
