using Zeion.Data.Commands;

namespace Evlatia.DataLibrary.Common
{
    /// <summary>
    /// Da los comandos de los procedimientos almacenados.
    /// </summary>
    public static class CommandsHelper
    {
        /// <summary>
        /// Obtiene el comando del procedimiento almacenado indicado como "Area.Nombre" (procedimiento Area_Nombre).
        /// </summary>
        /// <param name="nombre">Nombre del comando.</param>
        public static Command GetCommand(string nombre)
        {
            return new Command(nombre.Replace('.', '_'));
        }
    }
}
