/*
 * Fills a ChequeGasto from the current row of a reader and builds ChequesGasto from all rows;
 * Devolucion holds one of these in its Cheque property.
 */
using System;
using System.Data.Common;

namespace Evlatia.Entities
{
    /// <summary>
    /// Cheque (o transferencia) con que se pagó una devolución.
    /// </summary>
    public class ChequeGasto : Registro
    {
        public uint Id { get; set; }
        public uint IdDevolucion { get; set; }
        public uint IdBanco { get; set; }
        public DateTime Fecha { get; set; }
        public string Folio { get; set; }
        public string Spei { get; set; }
        public string Cuenta { get; set; }
        public uint IdBancoDestino { get; set; }
        public string CuentaDestino { get; set; }
        public string Sello { get; set; }
        public string NumeroCertificado { get; set; }
        public string CadenaCDA { get; set; }
        public uint ModificadoPor { get; set; }

        public ChequeGasto() { }

        /// <summary>
        /// Expects the reader already positioned on a row, and reads only that row.
        /// </summary>
        public ChequeGasto(DbDataReader reader)
        {
            Extract(reader);
        }

        public override void Extract(DbDataReader reader)
        {
            Id = reader.UInt("Id");
            IdDevolucion = reader.UInt("IdDevolucion");
            IdBanco = reader.UInt("IdBanco");
            // A null Fecha yields default(DateTime), 0001-01-01, rather than an error.
            Fecha = reader.Fecha("Fecha");
            Folio = reader.Texto("Folio");
            Spei = reader.Texto("Spei");
            Cuenta = reader.Texto("Cuenta");
            // Null id columns read as 0 through Lector.UInt, and null text columns such as Spei or
            // Sello stay null.
            IdBancoDestino = reader.UInt("IdBancoDestino");
            CuentaDestino = reader.Texto("CuentaDestino");
            Sello = reader.Texto("Sello");
            NumeroCertificado = reader.Texto("NumeroCertificado");
            CadenaCDA = reader.Texto("CadenaCDA");
            ModificadoPor = reader.UInt("ModificadoPor");
        }
    }

    /// <summary>Lista de cheques.</summary>
    public class ChequesGasto : Listado<ChequeGasto>
    {
        /// <summary>
        /// Reads every remaining row of the reader on construction, so an empty result gives an
        /// empty list.
        /// </summary>
        public ChequesGasto(DbDataReader reader) : base(reader) { }
    }
}
