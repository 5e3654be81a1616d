using System.Data.Common;

namespace Evlatia.Entities
{
    /// <summary>
    /// Factura de un proveedor; IdCompra es el gasto al que está asignada.
    /// </summary>
    public class ComprobanteProveedor : Registro
    {
        public uint Id { get; set; }
        public uint IdCompra { get; set; }
        public uint ModificadoPor { get; set; }

        public ComprobanteProveedor() { }

        public ComprobanteProveedor(DbDataReader reader)
        {
            Extract(reader);
        }

        public override void Extract(DbDataReader reader)
        {
            Id = reader.UInt("Id");
            IdCompra = reader.UInt("IdCompra");
            ModificadoPor = reader.UInt("ModificadoPor");
        }
    }

    /// <summary>Lista de facturas de proveedor.</summary>
    public class ComprobantesProveedor : Listado<ComprobanteProveedor>
    {
        public ComprobantesProveedor(DbDataReader reader) : base(reader) { }
    }

    /// <summary>
    /// Concepto de una factura de proveedor.
    /// </summary>
    public class ConceptoComprobante : Registro
    {
        public uint Id { get; set; }
        public decimal Cantidad { get; set; }
        public string Descripcion { get; set; }
        public decimal ValorUnitario { get; set; }
        public decimal Descuento { get; set; }
        public decimal Importe { get; set; }

        public override void Extract(DbDataReader reader)
        {
            Id = reader.UInt("Id");
            Cantidad = reader.Decimal("Cantidad");
            Descripcion = reader.Texto("Descripcion");
            ValorUnitario = reader.Decimal("ValorUnitario");
            Descuento = reader.Decimal("Descuento");
            Importe = reader.Decimal("Importe");
        }
    }

    /// <summary>Lista de conceptos de una factura.</summary>
    public class ConceptosComprobante : Listado<ConceptoComprobante>
    {
        public ConceptosComprobante(DbDataReader reader) : base(reader) { }
    }

    /// <summary>
    /// Impuesto trasladado o retenido de un concepto de factura.
    /// </summary>
    public class ImpuestoConcepto : Registro
    {
        public TipoImpuesto Tipo { get; set; }
        public string Impuesto { get; set; }
        public decimal Importe { get; set; }

        public override void Extract(DbDataReader reader)
        {
            Tipo = CodigoHelper<TipoImpuesto>.Parse(reader.Texto("CveTipo"));
            Impuesto = reader.Texto("Impuesto");
            Importe = reader.Decimal("Importe");
        }
    }

    /// <summary>Lista de impuestos de un concepto.</summary>
    public class ImpuestosConcepto : Listado<ImpuestoConcepto>
    {
        public ImpuestosConcepto(DbDataReader reader) : base(reader) { }
    }
}
