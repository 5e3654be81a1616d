/*
 * Maps one prorrateo row (gasto, concepto, sucursal and importe) onto a Prorrateo; Prorrateos
 * holds many, built empty or from every row of a reader.
 */
using System.Data.Common;

namespace Evlatia.Entities
{
    /// <summary>
    /// Parte del importe de un renglón de comprobación que toca a una sucursal.
    /// </summary>
    public class Prorrateo : Registro
    {
        public uint Id { get; set; }
        public uint IdGasto { get; set; }
        public uint IdConcepto { get; set; }
        public uint IdSucursal { get; set; }
        public decimal Importe { get; set; }
        public Status Status { get; set; }
        public uint ModificadoPor { get; set; }

        public Prorrateo() { }

        public Prorrateo(DbDataReader reader)
        {
            Extract(reader);
        }

        public override void Extract(DbDataReader reader)
        {
            Id = reader.UInt("Id");
            IdGasto = reader.UInt("IdGasto");
            IdConcepto = reader.UInt("IdConcepto");
            IdSucursal = reader.UInt("IdSucursal");
            Importe = reader.Decimal("Importe");
            Status = StatusHelper.Parse(reader.Texto("CveStatus"));
            ModificadoPor = reader.UInt("ModificadoPor");
        }
    }

    /// <summary>Lista de prorrateos.</summary>
    public class Prorrateos : Listado<Prorrateo>
    {
        /// <summary>
        /// The parameterless constructor allows an empty list that is then filled with Add or a
        /// collection initializer.
        /// </summary>
        public Prorrateos() { }
        public Prorrateos(DbDataReader reader) : base(reader) { }
    }
}
