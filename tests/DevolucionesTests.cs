/*
 * Covers refunds (Devolucion) of a gasto through BMGastos and DAGastos. Refunds are generated from
 * the money received and the expense lines, saved when the gasto is processed, then authorized,
 * applied in full or in part by cash or cheque, and unapplied. Refunds, cheques and gastos are
 * also queried by refund state. The constructor grants Empleado the cashier permissions to apply
 * and cancel payments, and tests that switch the session to employee 9 expect those checks to
 * refuse. Autorizado runs a saved gasto through ProcesarGasto and then AutorizarGastos, the order
 * the authorization test shows is required.
 */
using System;
using System.Linq;
using Evlatia.DataLibrary.Data;
using Evlatia.Entities;
using Telnotra.Exceptions;
using Xunit;

namespace Evlatia.DataLibrary.Tests
{
    public class DevolucionesTests : PruebaBase
    {
        /// <summary>
        /// Payment method id used for cheques, while refunds generated here otherwise carry method
        /// 1.
        /// </summary>
        private const uint Cheque = 2;

        /// <summary>
        /// xUnit builds a new instance for each test, and INSERT IGNORE lets MySQL skip rows
        /// already granted by earlier runs.
        /// </summary>
        public DevolucionesTests()
        {
            // Granted as the larger program grants them.
            foreach (var permiso in new[] { Privilegios.PERMISO_CAJA_APLICAR_PAGOS, Privilegios.PERMISO_CAJA_CANCELAR_PAGOS })
                Ejecutar("INSERT IGNORE INTO permisos_personal (IdPersonal, Permiso) VALUES (@p0, @p1)", Empleado, permiso);
        }

        private static Gasto Autorizado(decimal recibido, params Comprobacion[] renglones)
        {
            var gasto = Guardado(recibido, renglones);
            Assert.True(BMGastos.ProcesarGasto(gasto));
            Assert.True(BMGastos.AutorizarGastos(new[] { gasto.Id }));
            return gasto;
        }

        private static ChequeGasto NuevoCheque()
        {
            // A random 12-character folio keeps each cheque distinct, so lookups by bank 5 and
            // folio find this one.
            return new ChequeGasto { IdBanco = 5, Folio = Guid.NewGuid().ToString("N").Substring(0, 12), Fecha = DateTime.Today };
        }

        [Fact]
        public void GenerarDevolucionesSoloFacturadoSinRecibido()
        {
            // With nothing received, the invoiced 100 becomes one pending refund of 100 with
            // negative flow and description process. It takes the gasto's payment method, as the
            // second call after switching to Cheque shows.
            var gasto = Guardado(0M, Renglon(TipoGasto.Facturado, 1, 100));
            var devolucion = Assert.Single(BMGastos.GenerarDevoluciones(gasto));
            gasto.Idmetodopago = Cheque;

            Assert.Equal(100M, devolucion.Importe);
            Assert.Equal(1u, devolucion.IdMetodoPago);
            Assert.Equal(FlujoDevolucion.Negativo, devolucion.Flujo);
            Assert.Equal(ProcesoDevolucion.Descripcion, devolucion.Proceso);
            Assert.Equal(StatusDevolucion.Pendiente, devolucion.Status);
            Assert.Equal(Cheque, Assert.Single(BMGastos.GenerarDevoluciones(gasto)).IdMetodoPago);
        }

        [Fact]
        public void GenerarDevolucionesConSaldoPositivoYNegativo()
        {
            // Received 1000 against 300 not invoiced and 500 invoiced: the 500 becomes a pending
            // advance, and the remaining 1000 - 300 - 500 = 200 becomes an authorized positive
            // description refund. Received 500 against 800 spent leaves a single pending negative
            // refund of -300.
            var positivo = BMGastos.GenerarDevoluciones(Guardado(1000M, Renglon(TipoGasto.NoFacturado, 1, 0, importe: 300), Renglon(TipoGasto.Facturado, 1, 500)));
            var negativo = BMGastos.GenerarDevoluciones(Guardado(500M, Renglon(TipoGasto.NoFacturado, 1, 0, importe: 800)));

            Assert.Equal(new[] { 500M, 200M }, positivo.Select(d => d.Importe));
            Assert.Equal(new[] { ProcesoDevolucion.Anticipo, ProcesoDevolucion.Descripcion }, positivo.Select(d => d.Proceso));
            Assert.Equal(new[] { StatusDevolucion.Pendiente, StatusDevolucion.Autorizado }, positivo.Select(d => d.Status));
            Assert.Equal(FlujoDevolucion.Positivo, positivo[1].Flujo);
            var saldo = Assert.Single(negativo);
            Assert.Equal(-300M, saldo.Importe);
            Assert.Equal(FlujoDevolucion.Negativo, saldo.Flujo);
            Assert.Equal(StatusDevolucion.Pendiente, saldo.Status);
        }

        [Fact]
        public void GenerarDevolucionesIgnoraUnCentavoYSinImportesNoDaNada()
        {
            // A difference of 0.01 between 100.01 received and 100 spent yields an empty list,
            // while a gasto with no lines yields null rather than an empty list.
            Assert.Empty(BMGastos.GenerarDevoluciones(Guardado(100.01M, Renglon(TipoGasto.NoFacturado, 1, 0, importe: 100))));
            Assert.Null(BMGastos.GenerarDevoluciones(Guardado(100M)));
        }

        [Fact]
        public void ProcesarGastoGuardaSusDevoluciones()
        {
            var gasto = Guardado(1000M, Renglon(TipoGasto.NoFacturado, 1, 0, importe: 300), Renglon(TipoGasto.Facturado, 1, 500));

            Assert.True(BMGastos.ProcesarGasto(gasto));

            var devoluciones = BMGastos.ObtenerDevolucionesPorGasto(gasto.Id);
            Assert.Equal(new[] { 500M, 200M }, devoluciones.Select(d => d.Importe));
            Assert.All(devoluciones, d => Assert.Equal(Empleado, d.ModificadoPor));
            // With a positive balance to return the gasto moves to ADevolver, and an unknown id
            // throws.
            Assert.Equal(StatusGasto.ADevolver, BMGastos.ObtenerGastoPorId(gasto.Id).Status);
            Assert.Throws<TelnotraException>(() => BMGastos.ProcesarGasto(new Gasto { Id = 999999 }));
        }

        [Fact]
        public void ProcesarDosVecesNoRepiteDevoluciones()
        {
            var gasto = Guardado(500M, Renglon(TipoGasto.NoFacturado, 1, 0, importe: 800));

            Assert.True(BMGastos.ProcesarGasto(gasto));
            Assert.True(BMGastos.ProcesarGasto(gasto));

            Assert.Single(BMGastos.ObtenerDevolucionesPorGasto(gasto.Id));
            // The -300 case instead leaves the gasto Comprobando, and processing it twice still
            // keeps a single refund.
            Assert.Equal(StatusGasto.Comprobando, BMGastos.ObtenerGastoPorId(gasto.Id).Status);
        }

        [Fact]
        public void AutorizarGastosProcesados()
        {
            var capturando = Guardado(500M, Renglon(TipoGasto.NoFacturado, 1, 0, importe: 800));
            // A gasto still being captured cannot be authorized before ProcesarGasto.
            Assert.Throws<TelnotraException>(() => BMGastos.AutorizarGastos(new[] { capturando.Id }));

            var gasto = Autorizado(500M, Renglon(TipoGasto.NoFacturado, 1, 0, importe: 800));

            Assert.Equal(StatusGasto.Autorizado, BMGastos.ObtenerGastoPorId(gasto.Id).Status);
            Assert.Equal(StatusDevolucion.Autorizado, Assert.Single(BMGastos.ObtenerDevolucionesPorGasto(gasto.Id)).Status);
            // Authorization also marks the refund Autorizado and the gasto's lines as processed,
            // and authorizing again still returns true.
            Assert.Equal(Logical.Si, Assert.Single(BMGastos.ObtenerComprobacionesPorGasto(gasto.Id)).Procesado);
            Assert.True(BMGastos.AutorizarGastos(new[] { gasto.Id }));

            var sinTransaccion = Guardado(500M, Renglon(TipoGasto.NoFacturado, 1, 0, importe: 800));
            BMGastos.ProcesarGasto(sinTransaccion);
            // DAGastos.AutorizarGasto is called directly with only the id and the author, and must
            // authorize the gasto just the same.
            Assert.True(DAGastos.AutorizarGasto(sinTransaccion.Id, Empleado));
            Assert.Equal(StatusGasto.Autorizado, BMGastos.ObtenerGastoPorId(sinTransaccion.Id).Status);
        }

        [Fact]
        public void AplicarTodasLasDevolucionesCierraElGasto()
        {
            var gasto = Autorizado(1000M, Renglon(TipoGasto.NoFacturado, 1, 0, importe: 300), Renglon(TipoGasto.Facturado, 1, 500));

            // Applying each refund for its whole amount in cash (method 1) marks it Aplicado, and
            // once all are applied the gasto is Procesado.
            foreach (var devolucion in BMGastos.ObtenerDevolucionesPorGasto(gasto.Id))
                Assert.Equal(StatusDevolucion.Aplicado, BMGastos.AplicarDevolucion(devolucion.Id, 1, devolucion.Importe, null).Status);

            Assert.Equal(StatusGasto.Procesado, BMGastos.ObtenerGastoPorId(gasto.Id).Status);
        }

        [Fact]
        public void AplicarParteDejaElRestoYDosVecesNoCambia()
        {
            var gasto = Autorizado(0M, Renglon(TipoGasto.Facturado, 1, 500));
            var devolucion = Assert.Single(BMGastos.ObtenerDevolucionesPorGasto(gasto.Id));

            // Applying 200 of a 500 refund splits it, so the applied row holds 200 and a second
            // Autorizado row holds the remaining 300. A later call on the applied row changes
            // nothing and returns it with its 200.
            var aplicada = BMGastos.AplicarDevolucion(devolucion.Id, 1, 200M, null);
            var otraVez = BMGastos.AplicarDevolucion(devolucion.Id, 1, 50M, null);

            var devoluciones = BMGastos.ObtenerDevolucionesPorGasto(gasto.Id);
            Assert.Equal(200M, aplicada.Importe);
            Assert.Equal(200M, otraVez.Importe);
            Assert.Equal(new[] { 200M, 300M }, devoluciones.Select(d => d.Importe));
            Assert.Equal(StatusDevolucion.Autorizado, devoluciones[1].Status);
            // With part of the refund still open, the gasto stays Autorizado.
            Assert.Equal(StatusGasto.Autorizado, BMGastos.ObtenerGastoPorId(gasto.Id).Status);
        }

        [Fact]
        public void AplicarConChequeGuardaElCheque()
        {
            var gasto = Autorizado(0M, Renglon(TipoGasto.Facturado, 1, 500));
            var devolucion = Assert.Single(BMGastos.ObtenerDevolucionesPorGasto(gasto.Id));
            var cheque = NuevoCheque();

            // Paying by cheque needs a cheque, and one with only a bank and no folio is refused
            // too.
            Assert.Throws<TelnotraException>(() => BMGastos.AplicarDevolucion(devolucion.Id, Cheque, 500M, null));
            Assert.Throws<TelnotraException>(() => BMGastos.AplicarDevolucion(devolucion.Id, Cheque, 500M, new ChequeGasto { IdBanco = 5 }));
            // The saved cheque gets its id on the passed object, which the folio lookup then
            // matches.
            BMGastos.AplicarDevolucion(devolucion.Id, Cheque, 500M, cheque);

            var pagada = Assert.Single(BMGastos.ObtenerDevolucionesPorGasto(gasto.Id));
            Assert.Equal(Cheque, pagada.IdMetodoPago);
            Assert.Equal(cheque.Folio, pagada.Cheque.Folio);
            Assert.Equal(cheque.Id, DAGastos.ObtenerChequeGastoPorFolio(5, cheque.Folio).Id);
        }

        [Fact]
        public void SinPermisoNoSeAplicaNiSeDesaplica()
        {
            var gasto = Autorizado(0M, Renglon(TipoGasto.Facturado, 1, 500));
            var devolucion = Assert.Single(BMGastos.ObtenerDevolucionesPorGasto(gasto.Id));
            BMGastos.AplicarDevolucion(devolucion.Id, 1, 500M, null);
            var pendiente = BMGastos.GuardarDevolucion(0, gasto.Id, 10M, 1, DateTime.Today, OrigenRegistro.None,
                FlujoDevolucion.Negativo, ProcesoDevolucion.Descripcion, StatusDevolucion.Autorizado, Empleado);
            // Only Empleado was granted the permissions above. Under employee 9, applying and
            // unapplying must both throw and leave both refunds' statuses as they were.
            BMPersonal.IdEmpleadoEnSesion = 9;

            Assert.Throws<TelnotraException>(() => BMGastos.AplicarDevolucion(pendiente.Id, 1, 10M, null));
            Assert.Throws<TelnotraException>(() => BMGastos.DesaplicarDevolucion(devolucion.Id));
            Assert.Equal(StatusDevolucion.Autorizado, BMGastos.ObtenerDevolucionPorId(pendiente.Id).Status);
            Assert.Equal(StatusDevolucion.Aplicado, BMGastos.ObtenerDevolucionPorId(devolucion.Id).Status);
        }

        [Fact]
        public void DesaplicarReabreElGastoYQuitaElCheque()
        {
            var gasto = Autorizado(0M, Renglon(TipoGasto.Facturado, 1, 500));
            var devolucion = Assert.Single(BMGastos.ObtenerDevolucionesPorGasto(gasto.Id));
            BMGastos.AplicarDevolucion(devolucion.Id, Cheque, 500M, NuevoCheque());
            Assert.Equal(StatusGasto.Procesado, BMGastos.ObtenerGastoPorId(gasto.Id).Status);

            // Unapplying returns the refund to Autorizado, reopens the gasto to ADevolver and
            // removes its cheque. Unapplying again throws, and the refund can then be applied
            // again in cash.
            var desaplicada = BMGastos.DesaplicarDevolucion(devolucion.Id);

            Assert.Equal(StatusDevolucion.Autorizado, desaplicada.Status);
            Assert.Equal(StatusGasto.ADevolver, BMGastos.ObtenerGastoPorId(gasto.Id).Status);
            Assert.Null(DAGastos.ObtenerChequeGastoPorDevolucion(devolucion.Id));
            Assert.Throws<TelnotraException>(() => BMGastos.DesaplicarDevolucion(devolucion.Id));
            Assert.Equal(StatusDevolucion.Aplicado, BMGastos.AplicarDevolucion(devolucion.Id, 1, 500M, null).Status);
        }

        [Fact]
        public void ComprobarGastoDeCompras()
        {
            // NuevoGasto builds the gasto before it is saved, so its origin and process can be set
            // to Compras and None before GuardarGasto.
            var gasto = NuevoGasto(0M, Renglon(TipoGasto.NoFacturado, 1, 0, importe: 120), Renglon(TipoGasto.NoFacturado, 1, 0, importe: 80));
            gasto.Origen = OrigenRegistro.Compras;
            gasto.Proceso = ProcesoGasto.None;
            Assert.True(BMGastos.GuardarGasto(gasto));
            CambiarStatus(gasto, StatusGasto.Autorizado);
            var pendiente = new Devolucion { IdGasto = gasto.Id, Importe = 5M, IdMetodoPago = 1, Status = StatusDevolucion.Pendiente, ModificadoPor = Empleado };
            Assert.True(BMGastos.GuardarDevolucion(pendiente));

            // Comprobar is refused while a pending refund exists, and still refused for employee 9
            // after the refund is cancelled. It passes only with Empleado back in session.
            Assert.Throws<TelnotraException>(() => BMGastos.ComprobarGasto(gasto.Id));
            pendiente.Status = StatusDevolucion.Cancelado;
            Assert.True(BMGastos.GuardarDevolucion(pendiente));
            BMPersonal.IdEmpleadoEnSesion = 9;
            Assert.Throws<TelnotraException>(() => BMGastos.ComprobarGasto(gasto.Id));
            BMPersonal.IdEmpleadoEnSesion = Empleado;

            Assert.True(BMGastos.ComprobarGasto(gasto.Id));

            var comprobado = BMGastos.ObtenerGastoPorId(gasto.Id);
            // Comprobar marks the gasto ReCreado with process Expense and sets Recibido to the
            // lines' total, 120 + 80 = 200. A gasto with no lines returns false.
            Assert.Equal(StatusGasto.ReCreado, comprobado.Status);
            Assert.Equal(ProcesoGasto.Expense, comprobado.Proceso);
            Assert.Equal(200M, comprobado.Recibido);
            Assert.False(BMGastos.ComprobarGasto(Guardado(0M).Id));
        }

        [Fact]
        public void GuardarDevolucion()
        {
            var gasto = Guardado(0M);
            // Saves a refund from separate fields with id 0 and amount 25 by cheque, with origin,
            // process and status taken as given.
            var porCampos = BMGastos.GuardarDevolucion(0, gasto.Id, 25M, Cheque, DateTime.Today, OrigenRegistro.Compras,
                FlujoDevolucion.Positivo, ProcesoDevolucion.Anticipo, StatusDevolucion.EnPausa, Empleado);
            var registro = new Devolucion { IdGasto = gasto.Id, Importe = -5M, IdMetodoPago = 1, Flujo = FlujoDevolucion.Negativo, Status = StatusDevolucion.Pendiente };

            Assert.True(BMGastos.GuardarDevolucion(registro));

            Assert.Equal(new[] { porCampos.Id, registro.Id }, BMGastos.ObtenerDevolucionesPorGasto(gasto.Id).Select(d => d.Id));
            Assert.Equal(OrigenRegistro.Compras, porCampos.Origen);
            Assert.Equal(ProcesoDevolucion.Anticipo, porCampos.Proceso);
            Assert.Equal(StatusDevolucion.EnPausa, porCampos.Status);
            // The record-based save keeps the negative amount -5 as given, and both refunds list
            // in save order.
            Assert.Equal(-5M, registro.Importe);
        }

        [Fact]
        public void ObtenerDevolucionesPorIdYFiltros()
        {
            var gasto = Guardado(1000M, Renglon(TipoGasto.NoFacturado, 1, 0, importe: 300), Renglon(TipoGasto.Facturado, 1, 500));
            BMGastos.ProcesarGasto(gasto);
            var devoluciones = BMGastos.ObtenerDevolucionesPorGasto(gasto.Id);
            var registro = new Devolucion { Id = devoluciones[1].Id };

            Assert.True(BMGastos.ObtenerDevolucionPorId(registro));
            Assert.Equal(200M, registro.Importe);
            Assert.Equal(FlujoDevolucion.Positivo, BMGastos.ObtenerDevolucionPorId(registro.Id).Flujo);
            // Passing 0 lists both refunds, and passing 1 with Anticipo finds the 500 advance. A
            // status mask of Autorizado or Aplicado matches only the authorized 200 refund, and
            // since no refund carries Cheque that query is empty.
            Assert.Equal(devoluciones.Select(d => d.Id), BMGastos.ObtenerDevoluciones(gasto.Id, 0).Select(d => d.Id));
            Assert.Equal(devoluciones[0].Id, Assert.Single(BMGastos.ObtenerDevoluciones(gasto.Id, 1, proceso: ProcesoDevolucion.Anticipo)).Id);
            Assert.Equal(registro.Id, Assert.Single(BMGastos.ObtenerDevoluciones(gasto.Id, 0, status: StatusDevolucion.Autorizado | StatusDevolucion.Aplicado)).Id);
            Assert.Empty(BMGastos.ObtenerDevoluciones(gasto.Id, Cheque));
        }

        [Fact]
        public void ObtenerCheques()
        {
            var gasto = Autorizado(0M, Renglon(TipoGasto.Facturado, 1, 500));
            var devolucion = Assert.Single(BMGastos.ObtenerDevolucionesPorGasto(gasto.Id));
            var cheque = NuevoCheque();
            BMGastos.AplicarDevolucion(devolucion.Id, Cheque, 500M, cheque);
            var registro = new ChequeGasto { Id = cheque.Id };

            // The cheque saved by AplicarDevolucion is found by id, by gasto, by refund, and by
            // refund with bank 5 and today's date range. Filtering on Status.Inactivo finds none.
            Assert.True(BMGastos.ObtenerChequeGastoPorId(registro));
            Assert.Equal(cheque.Folio, registro.Folio);
            Assert.Equal(devolucion.Id, BMGastos.ObtenerChequeGastoPorId(cheque.Id).IdDevolucion);
            Assert.Equal(cheque.Id, Assert.Single(BMGastos.ObtenerChequesGastoPorGasto(gasto.Id)).Id);
            Assert.Equal(cheque.Id, DAGastos.ObtenerChequeGastoPorDevolucion(devolucion.Id).Id);
            Assert.Equal(cheque.Id, Assert.Single(BMGastos.ObtenerChequesGasto(devolucion.Id, 5, DateTime.Today, DateTime.Today)).Id);
            Assert.Empty(BMGastos.ObtenerChequesGasto(devolucion.Id, 5, DateTime.Today, DateTime.Today, Status.Inactivo));
        }

        [Fact]
        public void ObtenerGastosPorProcesoStatusPagos()
        {
            var capturando = Guardado(500M, Renglon(TipoGasto.NoFacturado, 1, 0, importe: 800));
            var aDevolver = Guardado(1000M, Renglon(TipoGasto.NoFacturado, 1, 0, importe: 300), Renglon(TipoGasto.Facturado, 1, 500));
            BMGastos.ProcesarGasto(aDevolver);
            DateTime hoy = DateTime.Today;

            // Procesar returns only the processed gasto, also when limited to pending or partial
            // advances, since its 500 advance is pending. Guardar with every refund state returns
            // the gasto still being captured, and advances already Autorizado match nothing.
            var porPagar = BMGastos.ObtenerGastosPorProcesoStatusPagos(TipoOperacion.Procesar, hoy, hoy, folioInicial: capturando.Id, folioFinal: aDevolver.Id);
            var anticipos = BMGastos.ObtenerGastosPorProcesoStatusPagos(TipoOperacion.Procesar, hoy, hoy, folioInicial: capturando.Id, folioFinal: aDevolver.Id,
                proceso: ProcesoDevolucion.Anticipo, statusDevolucion: StatusDevolucion.Pendiente | StatusDevolucion.Parcial);
            var enCaptura = BMGastos.ObtenerGastosPorProcesoStatusPagos(TipoOperacion.Guardar, hoy, hoy, folioInicial: capturando.Id, folioFinal: aDevolver.Id,
                statusDevolucion: StatusDevolucion.Todos);

            Assert.Equal(aDevolver.Id, Assert.Single(porPagar).Id);
            Assert.Equal(aDevolver.Id, Assert.Single(anticipos).Id);
            Assert.Equal(capturando.Id, Assert.Single(enCaptura).Id);
            Assert.Empty(BMGastos.ObtenerGastosPorProcesoStatusPagos(TipoOperacion.Procesar, hoy, hoy, folioInicial: capturando.Id, folioFinal: aDevolver.Id,
                proceso: ProcesoDevolucion.Anticipo, statusDevolucion: StatusDevolucion.Autorizado));
        }
    }
}
