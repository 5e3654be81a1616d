/*
 * Reads a payment method's id and cheque flag from the row that DAMetodosPago.Obtener has advanced
 * to.
 */
using System.Data.Common;

namespace Evlatia.Entities
{
    /// <summary>
    /// Método con que se paga una devolución.
    /// </summary>
    public class MetodoPago : Registro
    {
        public uint Id { get; set; }
        public Logical EsCheque { get; set; }

        /// <summary>
        /// Lacking a parameterless constructor, it cannot serve as a Listado element type.
        /// </summary>
        public MetodoPago(DbDataReader reader)
        {
            Extract(reader);
        }

        public override void Extract(DbDataReader reader)
        {
            Id = reader.UInt("Id");
            EsCheque = LogicalHelper.Parse(reader.Texto("CveEsCheque"));
        }
    }
}
