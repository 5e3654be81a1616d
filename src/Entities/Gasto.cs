/*
 * Reads a gasto row from a reader into a Gasto, and GastosComprobante lists many of them. The
 * example program builds a Gasto with its lines, saves it through BMGastos, then reads the header
 * and the lines back with separate calls, because Extract fills only the header columns.
 */
using System;
using System.Data.Common;

namespace Evlatia.Entities
{
    /// <summary>
    /// Gasto (o cargo a cuenta) de un empleado, con sus renglones de comprobación.
    /// </summary>
    public class Gasto : Registro
    {
        public uint Id { get; set; }
        public DateTime FechaInicio { get; set; }
        public DateTime FechaFin { get; set; }
        public string Motivo { get; set; }
        public string Comentario { get; set; }
        /// <summary>
        /// Recibido and Diferencia are stored decimals, and a null column reads as 0.
        /// </summary>
        public decimal Recibido { get; set; }
        public decimal Diferencia { get; set; }
        public uint IdAutoriza { get; set; }
        public uint IdSede { get; set; }
        public OrigenRegistro Origen { get; set; }
        public StatusGasto Status { get; set; }
        public ProcesoGasto Proceso { get; set; }
        public ClasificacionGasto Clasificacion { get; set; }
        public string Beneficiario { get; set; }
        public string Numcuenta { get; set; }
        public uint Idbancobene { get; set; }
        public uint Idmetodopago { get; set; }
        public uint CreadoPor { get; set; }
        public uint ModificadoPor { get; set; }
        /// <summary>
        /// Extract leaves this null; the lines of a saved gasto are fetched separately, for example
        /// with BMGastos.ObtenerComprobacionesPorGasto as in the example program.
        /// </summary>
        public Comprobaciones Comprobaciones { get; set; }

        public Gasto() { }

        public Gasto(DbDataReader reader)
        {
            Extract(reader);
        }

        public override void Extract(DbDataReader reader)
        {
            Id = reader.UInt("Id");
            FechaInicio = reader.Fecha("FechaInicio");
            FechaFin = reader.Fecha("FechaFin");
            Motivo = reader.Texto("Motivo");
            Comentario = reader.Texto("Comentario");
            Recibido = reader.Decimal("Recibido");
            Diferencia = reader.Decimal("Diferencia");
            IdAutoriza = reader.UInt("IdAutoriza");
            IdSede = reader.UInt("IdSede");
            Origen = OrigenRegistroHelper.Parse(reader.Texto("CveOrigen"));
            Status = StatusGastoHelper.Parse(reader.Texto("CveStatus"));
            Proceso = ProcesoGastoHelper.Parse(reader.Texto("CveProceso"));
            Clasificacion = ClasificacionGastoHelper.Parse(reader.Texto("CveClasificacion"));
            Beneficiario = reader.Texto("Beneficiario");
            Numcuenta = reader.Texto("Numcuenta");
            // Null bank and payment-method ids read as 0.
            Idbancobene = reader.UInt("Idbancobene");
            Idmetodopago = reader.UInt("Idmetodopago");
            CreadoPor = reader.UInt("CreadoPor");
            ModificadoPor = reader.UInt("ModificadoPor");
        }
    }

    /// <summary>Lista de gastos.</summary>
    public class GastosComprobante : Listado<Gasto>
    {
        /// <summary>
        /// With no parameterless constructor, this list exists only when filled from a reader.
        /// </summary>
        public GastosComprobante(DbDataReader reader) : base(reader) { }
    }
}
