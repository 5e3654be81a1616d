/*
 * Tests the gasto queries of BMGastos by date, folio range, status, page and authorizer, along
 * with VerificarGastoModificable, on gastos saved during each test. A folio range running from the
 * first to the last saved id keeps the results to those gastos.
 */
using System;
using System.Linq;
using Evlatia.Entities;
using Telnotra.Exceptions;
using Xunit;

namespace Evlatia.DataLibrary.Tests
{
    public class ConsultaGastosTests : PruebaBase
    {
        [Fact]
        public void ObtenerGastosPorFiltros()
        {
            var uno = Guardado(10M);
            var dos = Guardado(20M);
            var autorizado = Guardado(30M);
            CambiarStatus(autorizado, StatusGasto.Autorizado);
            DateTime hoy = DateTime.Today;

            var todos = BMGastos.ObtenerGastos(hoy, hoy, folioInicial: uno.Id, folioFinal: autorizado.Id);
            var capturando = BMGastos.ObtenerGastos(hoy, hoy, folioInicial: uno.Id, folioFinal: autorizado.Id, status: StatusGasto.Capturando);
            // Page 2 with one record per page yields the second gasto in the range.
            var pagina = BMGastos.ObtenerGastos(hoy, hoy, folioInicial: uno.Id, folioFinal: autorizado.Id, pagina: 2, registros: 1);
            // Passing authorizer 3 with the range narrowed to one folio returns just that gasto.
            var rango = BMGastos.ObtenerGastos(hoy, hoy, idAutoriza: 3, folioInicial: dos.Id, folioFinal: dos.Id);

            Assert.Equal(new[] { uno.Id, dos.Id, autorizado.Id }, todos.Select(g => g.Id));
            Assert.Equal(new[] { uno.Id, dos.Id }, capturando.Select(g => g.Id));
            Assert.Equal(new[] { dos.Id }, pagina.Select(g => g.Id));
            Assert.Equal(new[] { dos.Id }, rango.Select(g => g.Id));
            Assert.Empty(BMGastos.ObtenerGastos(hoy.AddDays(1), hoy.AddDays(2), folioInicial: uno.Id, folioFinal: autorizado.Id));
        }

        [Fact]
        public void SinAutorizadorSoloLosDelEmpleadoEnSesion()
        {
            var gasto = Guardado(10M);
            // Without an authorizer only gastos of the employee in session come back, so employee
            // 8 sees nothing until authorizer 3 is passed.
            BMPersonal.IdEmpleadoEnSesion = 8;

            Assert.Empty(BMGastos.ObtenerGastos(DateTime.Today, DateTime.Today, folioInicial: gasto.Id, folioFinal: gasto.Id));
            Assert.Single(BMGastos.ObtenerGastos(DateTime.Today, DateTime.Today, idAutoriza: 3, folioInicial: gasto.Id, folioFinal: gasto.Id));
        }

        [Fact]
        public void VerificarGastoModificablePorOperacion()
        {
            var gasto = Guardado(10M);

            // Id 0 counts as modifiable, and a capturing gasto accepts the default operation but
            // not Procesar. Once the gasto is authorized both answers are reversed, and an unknown
            // id throws for Comprobar.
            Assert.True(BMGastos.VerificarGastoModificable(0));
            Assert.True(BMGastos.VerificarGastoModificable(gasto.Id));
            Assert.False(BMGastos.VerificarGastoModificable(gasto.Id, TipoOperacion.Procesar));

            CambiarStatus(gasto, StatusGasto.Autorizado);
            Assert.False(BMGastos.VerificarGastoModificable(gasto.Id));
            Assert.True(BMGastos.VerificarGastoModificable(gasto.Id, TipoOperacion.Procesar));
            Assert.Throws<TelnotraException>(() => BMGastos.VerificarGastoModificable(999999, TipoOperacion.Comprobar));
        }
    }
}
