/*
 * Maps one cost-centre row onto a CentroCostos, and CentrosCostos collects every row of a reader
 * into a list. Coded columns go through the enum helpers, while CveEfecto and CveTipo stay as raw
 * text.
 */
using System.Data.Common;

namespace Evlatia.Entities
{
    /// <summary>
    /// Centro de costos del catálogo contable.
    /// </summary>
    public class CentroCostos : Registro
    {
        public uint Id { get; set; }
        public uint Nivel { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }
        public string Efecto { get; set; }
        public Logical Afectable { get; set; }
        public uint DigitoAgrupador { get; set; }
        public string EdoFinanciero { get; set; }
        public string Moneda { get; set; }
        public string SegmentoNegocio { get; set; }
        public uint RubroNIF { get; set; }
        public string AgrupadorSAT { get; set; }
        public string Tipo { get; set; }
        public Status Status { get; set; }
        public uint ModificadoPor { get; set; }

        public CentroCostos() { }

        /// <summary>
        /// Reads the row the reader is already on and does not call Read itself, so the caller must
        /// advance the reader first.
        /// </summary>
        public CentroCostos(DbDataReader reader)
        {
            Extract(reader);
        }

        public override void Extract(DbDataReader reader)
        {
            Id = reader.UInt("Id");
            Nivel = reader.UInt("Nivel");
            Codigo = reader.Texto("Codigo");
            Nombre = reader.Texto("Nombre");
            Efecto = reader.Texto("CveEfecto");
            // A null CveAfectable parses to Logical.Ignorar, the only value with the empty code; a
            // code that matches no value makes Parse throw.
            Afectable = LogicalHelper.Parse(reader.Texto("CveAfectable"));
            DigitoAgrupador = reader.UInt("DigitoAgrupador");
            EdoFinanciero = reader.Texto("EdoFinanciero");
            Moneda = reader.Texto("Moneda");
            SegmentoNegocio = reader.Texto("SegmentoNegocio");
            RubroNIF = reader.UInt("RubroNIF");
            AgrupadorSAT = reader.Texto("AgrupadorSAT");
            Tipo = reader.Texto("CveTipo");
            Status = StatusHelper.Parse(reader.Texto("CveStatus"));
            ModificadoPor = reader.UInt("ModificadoPor");
        }
    }

    /// <summary>Lista de centros de costos.</summary>
    public class CentrosCostos : Listado<CentroCostos>
    {
        /// <summary>
        /// With no parameterless constructor, this list can only be built from a reader, and it
        /// reads that reader to the end.
        /// </summary>
        public CentrosCostos(DbDataReader reader) : base(reader) { }
    }
}
