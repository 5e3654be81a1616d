using System.Data.Common;
using Evlatia.DataLibrary.Common;
using Evlatia.DataLibrary.Configuration;
using Evlatia.Entities;
using Zeion.Data;
using Zeion.Data.Commands;
using Zeion.Data.Wrappers;

namespace Evlatia.DataLibrary.Compras
{
    /// <summary>
    /// Acceso a datos de las facturas de proveedor.
    /// </summary>
    public class DAComprobanteProveedor
    {
        /// <summary>
        /// Permite obtener los conceptos de una factura de proveedor
        /// </summary>
        /// <param name="idComprobante">identificador de la factura</param>
        /// <param name="conexion">conexión que se desea utilizar para la operación</param>
        public static ConceptosComprobante ObtenerConceptosPorComprobante(uint idComprobante, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("ComprobantesProveedor.ObtenerConceptos");
            cmd["P_IdComprobante"] = idComprobante;

            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, cmd))
                return new ConceptosComprobante(reader);
        }

        /// <summary>
        /// Permite obtener los impuestos de un concepto de factura
        /// </summary>
        /// <param name="idConcepto">identificador del concepto</param>
        /// <param name="conexion">conexión que se desea utilizar para la operación</param>
        public static ImpuestosConcepto ObtenerImpuestosPorConcepto(uint idConcepto, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("ComprobantesProveedor.ObtenerImpuestosPorConcepto");
            cmd["P_IdConcepto"] = idConcepto;

            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, cmd))
                return new ImpuestosConcepto(reader);
        }
    }
}
