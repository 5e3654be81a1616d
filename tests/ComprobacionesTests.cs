/*
 * Checks expense lines (Comprobacion) and their branch splits (Prorrateo) through BMGastos and
 * DAGastos. Lines are saved with a gasto, read by gasto, by invoice and by type, and deleted
 * logically. The split tests save a single invoiced line, apply branch lists to it built by
 * Sucursales, and read the splits back from the database, so counts and amounts reflect what was
 * stored. Once a gasto is authorized, changes to its lines or splits must throw TelnotraException.
 */
using System.Linq;
using Evlatia.DataLibrary.Data;
using Evlatia.Entities;
using Telnotra.Exceptions;
using Xunit;

namespace Evlatia.DataLibrary.Tests
{
    public class ComprobacionesTests : PruebaBase
    {
        [Fact]
        public void ObtenerRenglonesPorGastoFacturaYFiltros()
        {
            // The value Ejecutar returns for the new invoice row is used as the invoice id of the
            // second line, which is then the only line ObtenerComprobacionesPorFactura finds.
            uint factura = Ejecutar("INSERT INTO comprobantes_proveedor (IdCompra) VALUES (NULL)");
            var deFactura = Renglon(TipoGasto.NoFacturado, 1, 10, importe: 10);
            deFactura.IdFactura = factura;
            var gasto = Guardado(100M, Renglon(TipoGasto.Facturado, 2, 30), deFactura);
            var facturado = gasto.Comprobaciones[0];

            var porGasto = BMGastos.ObtenerComprobacionesPorGasto(gasto.Id);
            var porFactura = BMGastos.ObtenerComprobacionesPorFactura(factura);
            var porTipo = DAGastos.ObtenerComprobaciones(gasto.Id, 0, 1, 0, tipo: TipoGasto.Facturado);
            var registro = new Comprobacion { Id = facturado.Id };

            // Lines come back in save order, and the invoiced one is quantity 2 at 30, so its
            // stored importe is 60.
            Assert.Equal(new[] { facturado.Id, deFactura.Id }, porGasto.Select(c => c.Id));
            Assert.Equal(deFactura.Id, Assert.Single(porFactura).Id);
            Assert.Equal(facturado.Id, Assert.Single(porTipo).Id);
            Assert.Equal(2M, porTipo[0].Cantidad);
            Assert.Null(porTipo[0].Descripcion);
            Assert.True(DAGastos.ObtenerComprobacionPorId(registro));
            Assert.Equal(60M, registro.Importe);
            Assert.Equal(60M, DAGastos.ObtenerComprobacionPorId(facturado.Id).Importe);
        }

        [Fact]
        public void GuardarComprobacionConImpuestoDel16()
        {
            var gasto = Guardado(0M);
            // Quantity 2 at 50 gives importe 100, and the expected taxes are 16, which is 16
            // percent of it, with the discount of 5 changing neither.
            var registro = Renglon(TipoGasto.Facturado, 2, 50, descuento: 5);

            Assert.True(BMGastos.GuardarComprobacionGasto(gasto, registro));

            var leido = DAGastos.ObtenerComprobacionPorId(registro.Id);
            Assert.Equal(gasto.Id, leido.IdGasto);
            Assert.Equal(100M, leido.Importe);
            Assert.Equal(16M, leido.Impuestos);
        }

        [Fact]
        public void UnGastoQueYaNoSeCapturaNoAdmiteCambios()
        {
            var gasto = Guardado(0M, Renglon(TipoGasto.Facturado, 1, 900));
            CambiarStatus(gasto, StatusGasto.Autorizado);
            uint idRenglon = gasto.Comprobaciones[0].Id;

            // For an authorized gasto, adding a line, deleting one and splitting one must each
            // throw, and the single original line must still be there afterwards.
            Assert.Throws<TelnotraException>(() => BMGastos.GuardarComprobacionGasto(gasto, Renglon(TipoGasto.Facturado, 1, 10)));
            Assert.Throws<TelnotraException>(() => BMGastos.EliminarNoComprobable(idRenglon));
            Assert.Throws<TelnotraException>(() => BMGastos.AplicarProrrateos(new Prorrateos { new Prorrateo { IdConcepto = idRenglon, IdSucursal = 1 } }));
            Assert.Single(BMGastos.ObtenerComprobacionesPorGasto(gasto.Id));
        }

        [Fact]
        public void EliminarNoComprobable()
        {
            var gasto = Guardado(0M, Renglon(TipoGasto.Facturado, 1, 10));
            uint id = gasto.Comprobaciones[0].Id;

            // Deletion is logical, so the line stays readable with Status.Inactivo. Deleting it a
            // second time returns the inactive line again instead of failing.
            var eliminado = BMGastos.EliminarNoComprobable(id);
            var otraVez = BMGastos.EliminarNoComprobable(id);

            Assert.Equal(Status.Inactivo, eliminado.Status);
            Assert.Equal(Status.Inactivo, otraVez.Status);
            Assert.Equal(Status.Inactivo, DAGastos.ObtenerComprobacionPorId(id).Status);
        }

        /// <summary>
        /// Builds one split per branch id, all pointing at the same line, and leaves amounts unset
        /// for AplicarProrrateos to fill in.
        /// </summary>
        private static Prorrateos Sucursales(uint idRenglon, params uint[] sucursales)
        {
            var prorrateos = new Prorrateos();
            prorrateos.AddRange(sucursales.Select(s => new Prorrateo { IdConcepto = idRenglon, IdSucursal = s }));
            return prorrateos;
        }

        [Fact]
        public void AplicarProrrateosRepartePorIgualSinDuplicarSucursales()
        {
            var gasto = Guardado(0M, Renglon(TipoGasto.Facturado, 1, 900));
            uint idRenglon = gasto.Comprobaciones[0].Id;

            // The first call applies branches 1 and 2 and the second applies 2 and 3, so only
            // branch 3 is added. That makes three splits, and 900 over three branches is 300 each.
            BMGastos.AplicarProrrateos(Sucursales(idRenglon, 1, 2));
            var aplicados = BMGastos.AplicarProrrateos(Sucursales(idRenglon, 2, 3));

            var guardados = BMGastos.ObtenerProrrateosPorComprobacion(idRenglon);
            Assert.Equal(3, aplicados.Count);
            Assert.Equal(new uint[] { 1, 2, 3 }, guardados.Select(p => p.IdSucursal));
            Assert.All(guardados, p => Assert.Equal(300M, p.Importe));
            Assert.All(guardados, p => Assert.Equal(Status.Activo, p.Status));
            Assert.All(guardados, p => Assert.Equal(gasto.Id, p.IdGasto));

            var registro = new Prorrateo { Id = guardados[0].Id };
            Assert.True(BMGastos.ObtenerProrrateoPorId(registro));
            Assert.Equal(1u, registro.IdSucursal);
            Assert.Equal(300M, BMGastos.ObtenerProrrateoPorId(registro.Id).Importe);
        }

        [Fact]
        public void AplicarProrrateoPorCamposSeGuarda()
        {
            var gasto = Guardado(0M, Renglon(TipoGasto.Facturado, 1, 50));

            // Saves one split from separate fields: id 0, the gasto, the line, branch 4, amount 50
            // and status, with Empleado as the author.
            var prorrateo = DAGastos.AplicarProrrateo(0, gasto.Id, gasto.Comprobaciones[0].Id, 4, 50M, Status.Activo, Empleado);

            Assert.Equal(Status.Activo, prorrateo.Status);
            Assert.Equal(4u, Assert.Single(BMGastos.ObtenerProrrateosPorComprobacion(gasto.Comprobaciones[0].Id)).IdSucursal);
        }

        [Fact]
        public void ActualizarProrrateoConElNuevoImporte()
        {
            var gasto = Guardado(0M, Renglon(TipoGasto.Facturado, 1, 900));
            var renglon = gasto.Comprobaciones[0];
            BMGastos.AplicarProrrateos(Sucursales(renglon.Id, 1, 2, 3));
            // The line is re-saved at 600 before ActualizarProrrateo, which spreads the new amount
            // again: 600 over three branches gives 200 each.
            renglon.Importe = 600M;
            Assert.True(DAGastos.GuardarComprobacion(renglon));

            var actualizados = BMGastos.ActualizarProrrateo(renglon.Id);

            Assert.Equal(3, actualizados.Count);
            Assert.All(BMGastos.ObtenerProrrateosPorComprobacion(renglon.Id), p => Assert.Equal(200M, p.Importe));
        }

        [Fact]
        public void EliminarSucursalReparteElRestoYConservaLaUltima()
        {
            var gasto = Guardado(0M, Renglon(TipoGasto.Facturado, 1, 900));
            uint idRenglon = gasto.Comprobaciones[0].Id;
            var prorrateos = BMGastos.AplicarProrrateos(Sucursales(idRenglon, 1, 2, 3));

            // Removing branch 1 of three spreads the 900 over the remaining two at 450 each, and
            // removing the same split again throws.
            var restantes = BMGastos.EliminarSucursalProrrateo(prorrateos[0].Id);

            var activos = BMGastos.ObtenerProrrateosPorComprobacion(idRenglon);
            Assert.Equal(2, restantes.Count);
            Assert.Equal(new uint[] { 2, 3 }, activos.Select(p => p.IdSucursal));
            Assert.All(activos, p => Assert.Equal(450M, p.Importe));
            Assert.Throws<TelnotraException>(() => BMGastos.EliminarSucursalProrrateo(prorrateos[0].Id));

            // Through BMGastos the last remaining split cannot be removed and keeps the full 900,
            // while DAGastos.EliminarSucursalProrrateo removes it anyway.
            BMGastos.EliminarSucursalProrrateo(activos[0].Id);
            Assert.Throws<TelnotraException>(() => BMGastos.EliminarSucursalProrrateo(activos[1].Id));
            Assert.Equal(900M, Assert.Single(BMGastos.ObtenerProrrateosPorComprobacion(idRenglon)).Importe);

            Assert.True(DAGastos.EliminarSucursalProrrateo(new Prorrateo { Id = activos[1].Id, ModificadoPor = Empleado }));
            Assert.Empty(BMGastos.ObtenerProrrateosPorComprobacion(idRenglon));
        }
    }
}
