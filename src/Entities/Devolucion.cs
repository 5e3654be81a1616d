/*
 * Maps a devolución row onto a Devolucion and all rows onto Devoluciones, parsing each coded
 * column with the matching enum helper.
 */
using System.Data.Common;

namespace Evlatia.Entities
{
    /// <summary>
    /// Devolución de un gasto: un importe a pagar al empleado o a cobrarle.
    /// </summary>
    public class Devolucion : Registro
    {
        public uint Id { get; set; }
        public uint IdGasto { get; set; }
        public decimal Importe { get; set; }
        public uint IdMetodoPago { get; set; }
        public OrigenRegistro Origen { get; set; }
        public FlujoDevolucion Flujo { get; set; }
        public ProcesoDevolucion Proceso { get; set; }
        public StatusDevolucion Status { get; set; }
        public uint ModificadoPor { get; set; }
        /// <summary>
        /// Extract never sets Cheque, so a Devolucion read from a reader has it null until the
        /// caller assigns one.
        /// </summary>
        public ChequeGasto Cheque { get; set; }

        public Devolucion() { }

        public Devolucion(DbDataReader reader)
        {
            Extract(reader);
        }

        public override void Extract(DbDataReader reader)
        {
            Id = reader.UInt("Id");
            IdGasto = reader.UInt("IdGasto");
            Importe = reader.Decimal("Importe");
            IdMetodoPago = reader.UInt("IdMetodoPago");
            Origen = OrigenRegistroHelper.Parse(reader.Texto("CveOrigen"));
            // A null CveFlujo or CveProceso yields None.
            Flujo = FlujoDevolucionHelper.Parse(reader.Texto("CveFlujo"));
            Proceso = ProcesoDevolucionHelper.Parse(reader.Texto("CveProceso"));
            // StatusDevolucion is a flag enum: a code such as "P,A" parses to Pendiente|Autorizado
            // (1|2 = 3), and a null status parses to None (0).
            Status = StatusDevolucionHelper.Parse(reader.Texto("CveStatus"));
            ModificadoPor = reader.UInt("ModificadoPor");
        }
    }

    /// <summary>Lista de devoluciones.</summary>
    public class Devoluciones : Listado<Devolucion>
    {
        public Devoluciones() { }
        public Devoluciones(DbDataReader reader) : base(reader) { }
    }
}
