/*
 * Exercises the expense business layer's handling of supplier invoices and installations against a
 * live MySQL database, seeding rows directly with SQL through Ejecutar and checking the outcome
 * through BMGastos and DAGastos. Factura builds a two-concept invoice and NuevaInstalacion an
 * installation with a random folio, so each test starts from fresh records. The tests cover
 * assigning an invoice, which turns its concepts into expense lines and blocks a second
 * assignment, and unassigning it. They also cover linking installations by id or folio, rejecting
 * bad installations, and cancelling, which releases invoices and installations unless a payment
 * was applied.
 */
using System;
using System.Linq;
using Evlatia.DataLibrary.Data;
using Evlatia.Entities;
using Telnotra.Exceptions;
using Xunit;

namespace Evlatia.DataLibrary.Tests
{
    public class FacturasInstalacionesTests : PruebaBase
    {
        /// <summary>
        /// Shared by every NuevaInstalacion call to draw folios.
        /// </summary>
        private static readonly Random azar = new Random();

        // A supplier invoice as purchases registers it: 2 × 50 = 100 with 16 VAT, 10 withheld and
        // 6 off; 50 with an exempt VAT of 8.
        private static uint Factura()
        {
            // Ejecutar's result is used as the new row's id, so each child insert can point at its
            // parent.
            uint factura = Ejecutar("INSERT INTO comprobantes_proveedor (IdCompra) VALUES (NULL)");
            uint cable = Ejecutar("INSERT INTO conceptos_comprobante (IdComprobante, Cantidad, Descripcion, ValorUnitario, Descuento, Importe) VALUES (@p0, 2, 'Cable', 50, 6, 100)", factura);
            // @p0 appears twice, so both tax rows bind the same concept id.
            Ejecutar("INSERT INTO impuestos_concepto (IdConcepto, Impuesto, CveTipo, Importe) VALUES (@p0, 'IVA', 'T', 16), (@p0, 'ISR', 'R', 10)", cable);
            uint libro = Ejecutar("INSERT INTO conceptos_comprobante (IdComprobante, Cantidad, Descripcion, ValorUnitario, Descuento, Importe) VALUES (@p0, 1, 'Libro', 50, 0, 50)", factura);
            Ejecutar("INSERT INTO impuestos_concepto (IdConcepto, Impuesto, CveTipo, Importe) VALUES (@p0, 'IVA Exento', 'T', 8)", libro);
            return factura;
        }

        // An installation as its own part of the program registers it, with a folio unlike any id.
        private static (uint Id, uint Folio) NuevaInstalacion(string status = "A")
        {
            // Next excludes its upper bound, so the value is positive and the cast to uint is
            // lossless.
            uint folio = (uint)azar.Next(1000000, int.MaxValue);
            return (Ejecutar("INSERT INTO instalaciones (Folio, CveStatus) VALUES (@p0, @p1)", folio, status), folio);
        }

        [Fact]
        public void AsignarFacturasVuelveRenglonesSusConceptos()
        {
            uint factura = Factura();
            var gasto = NuevoGasto(0M);

            Assert.True(BMGastos.AsignarFacturas(gasto, new[] { factura }));

            var renglones = BMGastos.ObtenerComprobacionesPorGasto(gasto.Id);
            // Each line carries the concept's own Importe: 100 for the cable, with neither the 6
            // discount nor the 16 VAT applied, and 50 for the book.
            Assert.Equal(new[] { 100M, 50M }, renglones.Select(c => c.Importe));
            Assert.All(renglones, c => Assert.Equal(TipoGasto.NoFacturado, c.Tipo));
            Assert.All(renglones, c => Assert.Equal(factura, c.IdFactura));
            // The assignment record's IdCompra points back at the expense the invoice was given
            // to.
            Assert.Equal(gasto.Id, Assert.Single(BMGastos.ObtenerFacturasAsignadasPorGasto(gasto.Id)).IdCompra);
            Assert.True(DAGastos.VerificarFacturaAsignada(factura));

            // The invoice is already taken, so assignment fails, and the failed call leaves the
            // new expense unstored.
            var otro = NuevoGasto(0M);
            Assert.False(BMGastos.AsignarFacturas(otro, new[] { factura }));
            Assert.Null(BMGastos.ObtenerGastoPorId(otro.Id));
        }

        [Fact]
        public void DesasignarFactura()
        {
            uint factura = Factura();
            var gasto = NuevoGasto(0M);
            BMGastos.AsignarFacturas(gasto, new[] { factura });
            var asignada = Assert.Single(BMGastos.ObtenerFacturasAsignadasPorGasto(gasto.Id));

            Assert.True(BMGastos.DesasignarFactura(asignada));

            // Unassigning frees the invoice, and its lines stay on the expense only as inactive
            // rows.
            Assert.False(DAGastos.VerificarFacturaAsignada(factura));
            Assert.Empty(BMGastos.ObtenerFacturasAsignadasPorGasto(gasto.Id));
            Assert.All(BMGastos.ObtenerComprobacionesPorGasto(gasto.Id), c => Assert.Equal(Status.Inactivo, c.Status));

            // The invoice is free again here, so a second expense can take it before being
            // authorized.
            var autorizado = NuevoGasto(0M);
            BMGastos.AsignarFacturas(autorizado, new[] { factura });
            CambiarStatus(autorizado, StatusGasto.Autorizado);
            // Once the expense is authorized, unassigning throws and the invoice stays assigned.
            Assert.Throws<TelnotraException>(() => BMGastos.DesasignarFactura(BMGastos.ObtenerFacturasAsignadasPorGasto(autorizado.Id)[0]));
            Assert.True(DAGastos.VerificarFacturaAsignada(factura));
        }

        [Fact]
        public void VincularInstalacionesPorIdOFolioReemplazaLasAnteriores()
        {
            var gasto = Guardado(0M);
            var porId = NuevaInstalacion();
            var porFolio = NuevaInstalacion();
            var despues = NuevaInstalacion();

            // The array mixes porId's id with porFolio's folio, and both resolve to installation
            // ids.
            Assert.True(BMGastos.VincularInstalaciones(gasto.Id, new[] { porId.Id, porFolio.Folio }));
            Assert.Equal(new[] { porId.Id, porFolio.Id }, BMGastos.ObtenerInstalacionesPorGasto(gasto.Id).Select(i => i.Id));

            // A second call replaces the whole set rather than adding to it.
            Assert.True(BMGastos.VincularInstalaciones(gasto.Id, new[] { despues.Id }));
            Assert.Equal(despues.Id, Assert.Single(BMGastos.ObtenerInstalacionesPorGasto(gasto.Id)).Id);
        }

        [Fact]
        public void InstalacionDesconocidaDeBajaOAsignadaSeRechaza()
        {
            var gasto = Guardado(0M);
            var vinculada = NuevaInstalacion();
            var deBaja = NuevaInstalacion("I");
            var deOtro = NuevaInstalacion();
            BMGastos.VincularInstalaciones(gasto.Id, new[] { vinculada.Id });
            BMGastos.VincularInstalaciones(Guardado(0M).Id, new[] { deOtro.Id });

            // Each candidate is tried alone. 4000000000 fits a uint but lies above int.MaxValue,
            // so it matches no installation this helper can create, while the rest are inactive or
            // linked to another expense, by id or by folio.
            foreach (var rechazada in new uint[] { 4000000000, deBaja.Id, deBaja.Folio, deOtro.Id, deOtro.Folio })
                Assert.Throws<TelnotraException>(() => BMGastos.VincularInstalaciones(gasto.Id, new[] { rechazada }));

            // Every rejection leaves the earlier link untouched.
            Assert.Equal(vinculada.Id, Assert.Single(BMGastos.ObtenerInstalacionesPorGasto(gasto.Id)).Id);
        }

        [Fact]
        public void CancelarLiberaFacturasEInstalaciones()
        {
            uint factura = Factura();
            var instalacion = NuevaInstalacion();
            var gasto = NuevoGasto(0M);
            // Classing the expense as an installation expense is what lets cancellation release
            // its installations.
            gasto.Clasificacion = ClasificacionGasto.Instalacion;
            BMGastos.AsignarFacturas(gasto, new[] { factura });
            BMGastos.VincularInstalaciones(gasto.Id, new[] { instalacion.Id });

            var cancelado = BMGastos.Cancelar(gasto.Id);

            Assert.Equal(StatusGasto.Cancelado, cancelado.Status);
            Assert.False(DAGastos.VerificarFacturaAsignada(factura));
            Assert.Empty(BMGastos.ObtenerInstalacionesPorGasto(gasto.Id));
            // Cancelling an already cancelled expense returns it again instead of throwing.
            Assert.Equal(StatusGasto.Cancelado, BMGastos.Cancelar(gasto.Id).Status);
        }

        [Fact]
        public void CancelarSoloLiberaInstalacionesDeUnGastoDeInstalacion()
        {
            var instalacion = NuevaInstalacion();
            var gasto = Guardado(0M);
            BMGastos.VincularInstalaciones(gasto.Id, new[] { instalacion.Id });

            BMGastos.Cancelar(gasto.Id);

            // Without the installation classification, the link survives cancellation.
            Assert.Equal(instalacion.Id, Assert.Single(BMGastos.ObtenerInstalacionesPorGasto(gasto.Id)).Id);
            Assert.Throws<TelnotraException>(() => BMGastos.Cancelar(999999));
        }

        [Fact]
        public void CancelarSeRechazaConUnPagoAplicado()
        {
            // INSERT IGNORE lets the grant run even if the employee already holds the permission.
            Ejecutar("INSERT IGNORE INTO permisos_personal (IdPersonal, Permiso) VALUES (@p0, @p1)", Empleado, Privilegios.PERMISO_CAJA_APLICAR_PAGOS);
            // The expense must be processed and authorized before a refund of 100 can be applied
            // to its first refund record.
            var gasto = Guardado(0M, Renglon(TipoGasto.Facturado, 1, 100));
            BMGastos.ProcesarGasto(gasto);
            BMGastos.AutorizarGastos(new[] { gasto.Id });
            BMGastos.AplicarDevolucion(BMGastos.ObtenerDevolucionesPorGasto(gasto.Id)[0].Id, 1, 100M, null);

            Assert.Throws<TelnotraException>(() => BMGastos.Cancelar(gasto.Id));
            // The failed cancel leaves the expense in Procesado.
            Assert.Equal(StatusGasto.Procesado, BMGastos.ObtenerGastoPorId(gasto.Id).Status);
        }
    }
}
