/*
 * Maps a proof line of a gasto onto a Comprobacion; Comprobaciones is the list a Gasto carries,
 * filled either by hand or from every row of a reader.
 */
using System.Data.Common;

namespace Evlatia.Entities
{
    /// <summary>
    /// Renglón de comprobación de un gasto.
    /// </summary>
    public class Comprobacion : Registro
    {
        public uint Id { get; set; }
        public uint IdGasto { get; set; }
        public uint IdFactura { get; set; }
        public decimal Cantidad { get; set; }
        public string Descripcion { get; set; }
        public decimal ValorUnitario { get; set; }
        public decimal Descuento { get; set; }
        /// <summary>
        /// Importe is read from its own column or set by hand; this class does not compute it from
        /// Cantidad, ValorUnitario and Descuento.
        /// </summary>
        public decimal Importe { get; set; }
        public decimal Impuestos { get; set; }
        public OrigenRegistro Origen { get; set; }
        public TipoGasto Tipo { get; set; }
        public Logical Procesado { get; set; }
        public Status Status { get; set; }
        public uint ModificadoPor { get; set; }

        public Comprobacion() { }

        public Comprobacion(DbDataReader reader)
        {
            Extract(reader);
        }

        public override void Extract(DbDataReader reader)
        {
            Id = reader.UInt("Id");
            IdGasto = reader.UInt("IdGasto");
            IdFactura = reader.UInt("IdFactura");
            Cantidad = reader.Decimal("Cantidad");
            Descripcion = reader.Texto("Descripcion");
            ValorUnitario = reader.Decimal("ValorUnitario");
            Descuento = reader.Decimal("Descuento");
            Importe = reader.Decimal("Importe");
            Impuestos = reader.Decimal("Impuestos");
            Origen = OrigenRegistroHelper.Parse(reader.Texto("CveOrigen"));
            Tipo = TipoGastoHelper.Parse(reader.Texto("CveTipo"));
            // For Logical, a null code gives Ignorar rather than No.
            Procesado = LogicalHelper.Parse(reader.Texto("CveProcesado"));
            Status = StatusHelper.Parse(reader.Texto("CveStatus"));
            ModificadoPor = reader.UInt("ModificadoPor");
        }
    }

    /// <summary>Lista de renglones de comprobación.</summary>
    public class Comprobaciones : Listado<Comprobacion>
    {
        /// <summary>
        /// The parameterless constructor lets callers build the list with a collection initializer,
        /// as the example program does for a new gasto.
        /// </summary>
        public Comprobaciones() { }
        public Comprobaciones(DbDataReader reader) : base(reader) { }
    }
}
