/*
 * Holds the library's user-facing error messages as const strings, so each value is copied into
 * the code that uses it at compile time, and a change takes effect only after that code is
 * rebuilt.
 */
namespace Evlatia.DataLibrary.Properties
{
    /// <summary>
    /// Mensajes de la biblioteca; los que llevan {0} se formatean con un argumento.
    /// </summary>
    public static class Resources
    {
        public const string GastoNoValido = "El gasto no es válido.";
        public const string GastoNoModificableNoGuardar = "El gasto ya no puede modificarse, no se guardaron los cambios.";
        public const string GastosNoGuardado = "No se pudo guardar el gasto.";
        public const string ComprobacionGastoNoGuardada = "No se pudo guardar la comprobación del gasto.";
        /// <summary>
        /// This message and the next three take one argument in {0}; formatting them with
        /// string.Format and no argument throws FormatException.
        /// </summary>
        public const string FolioInstalacionNoValido = "La instalación {0} no existe.";
        public const string FolioInstalacionBaja = "La instalación {0} está dada de baja.";
        public const string FolioInstalacionAsignado = "La instalación {0} ya está asignada a un gasto.";
        public const string InstalacionNoVinculada = "No se pudo vincular la instalación {0}.";
        /// <summary>
        /// This one also takes one argument, shown between parentheses.
        /// </summary>
        public const string GastoNoStatusValido = "El gasto no tiene un status válido para la operación ({0}).";
        public const string DevolucionesPendientesNoComprobar = "El gasto tiene devoluciones pendientes, no puede comprobarse.";
        public const string UsuarioDistintoNoComprobar = "Sólo quien capturó el gasto puede comprobarlo.";
        public const string DevolucionNoValida = "La devolución no es válida.";
        public const string DevolucionNoGuardada = "No se pudo guardar la devolución.";
        public const string DevolucionCancelada = "La devolución está cancelada.";
        public const string DevolucionNoStatusValido = "La devolución no tiene un status válido para la operación.";
        public const string DevolucionNoAplicada = "No se pudo aplicar la devolución.";
        public const string MetodoPagoNoValido = "El método de pago no es válido.";
        /// <summary>
        /// Messages without placeholders can be used as they stand; a literal brace added to a
        /// message that is formatted would need doubling.
        /// </summary>
        public const string ChequeInformacionNoValida = "El cheque requiere banco y folio.";
        public const string ChequeNoGuardado = "No se pudo guardar el cheque.";
    }
}
