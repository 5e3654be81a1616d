/*
 * Checks how BMGastos stores and reads expenses: building one from individual fields, saving and
 * updating a Gasto object, recalculating billed lines, undoing everything when one line fails, and
 * saving inside a transaction the caller owns. Reads use both ObtenerGastoPorId overloads, one
 * returning a Gasto or null and one filling a passed Gasto and returning bool.
 */
using System;
using Evlatia.DataLibrary.Data;
using Evlatia.Entities;
using MySqlConnector;
using Xunit;

namespace Evlatia.DataLibrary.Tests
{
    public class GuardarGastoTests : PruebaBase
    {
        [Fact]
        public void GuardarDesdeCamposYObtenerPorId()
        {
            var guardado = BMGastos.GuardarGasto(0, DateTime.Today, DateTime.Today.AddDays(2), "Visita", "Cliente norte",
                500M, 0M, 3, 2, OrigenRegistro.Compras, StatusGasto.Capturando, ProcesoGasto.Expense,
                ClasificacionGasto.Instalacion, Logical.No, Empleado);

            var leido = BMGastos.ObtenerGastoPorId(guardado.Id);
            // Only Id is set; the bool overload fills the remaining fields in place.
            var registro = new Gasto { Id = guardado.Id };

            Assert.True(BMGastos.ObtenerGastoPorId(registro));
            foreach (var gasto in new[] { leido, registro })
            {
                Assert.Equal("Visita", gasto.Motivo);
                Assert.Equal(500M, gasto.Recibido);
                Assert.Equal(OrigenRegistro.Compras, gasto.Origen);
                Assert.Equal(StatusGasto.Capturando, gasto.Status);
                Assert.Equal(ClasificacionGasto.Instalacion, gasto.Clasificacion);
                Assert.Equal(Empleado, gasto.CreadoPor);
            }
            // An unknown id yields null from one overload and false from the other.
            Assert.Null(BMGastos.ObtenerGastoPorId(999999));
            Assert.False(BMGastos.ObtenerGastoPorId(new Gasto { Id = 999999 }));
        }

        [Fact]
        public void GuardarSoloYActualizar()
        {
            var gasto = NuevoGasto(100M);
            // With no lines, only the expense header is saved.
            gasto.Comprobaciones = null;
            gasto.Beneficiario = "Proveedor";

            Assert.True(BMGastos.GuardarGasto(gasto));
            gasto.Motivo = "Otro";
            // Setting Beneficiario to null on update keeps the stored value, as the read-back
            // below shows.
            gasto.Beneficiario = null;
            Assert.True(BMGastos.GuardarGasto(gasto));

            var leido = BMGastos.ObtenerGastoPorId(gasto.Id);
            Assert.Equal("Otro", leido.Motivo);
            Assert.Equal("Proveedor", leido.Beneficiario);
            Assert.Equal(Empleado, leido.ModificadoPor);
        }

        [Fact]
        public void GuardarConRenglonesRecalculaLosFacturados()
        {
            // The billed line is stored as 3 × 100 − 20 = 280, ignoring the importe of 1 passed
            // in. The unbilled line keeps its given 75 rather than 2 × 50 = 100.
            var gasto = NuevoGasto(1000M, Renglon(TipoGasto.Facturado, 3, 100, 20, importe: 1), Renglon(TipoGasto.NoFacturado, 2, 50, importe: 75));

            Assert.True(BMGastos.GuardarGasto(gasto));

            var facturado = DAGastos.ObtenerComprobacionPorId(gasto.Comprobaciones[0].Id);
            var noFacturado = DAGastos.ObtenerComprobacionPorId(gasto.Comprobaciones[1].Id);
            Assert.Equal(280M, facturado.Importe);
            Assert.Equal(75M, noFacturado.Importe);
            Assert.Equal(gasto.Id, noFacturado.IdGasto);
            Assert.Equal(TipoGasto.NoFacturado, noFacturado.Tipo);
            Assert.Equal(Status.Activo, noFacturado.Status);
            Assert.Equal(Empleado, noFacturado.ModificadoPor);
            // Diferencia is the amount received minus the lines: 1000 − 280 − 75 = 645.
            Assert.Equal(1000M - 280M - 75M, BMGastos.ObtenerGastoPorId(gasto.Id).Diferencia);
        }

        [Fact]
        public void UnRenglonQueFallaNoDejaNadaGuardado()
        {
            var primero = Renglon(TipoGasto.NoFacturado, 1, 10, importe: 10);
            var gasto = NuevoGasto(10M, primero, Renglon(TipoGasto.NoFacturado, 1, 10, importe: 10));
            // An Id of 999999 points the second line at a row that doesn't exist, so its save
            // fails.
            gasto.Comprobaciones[1].Id = 999999;

            Assert.False(BMGastos.GuardarGasto(gasto));

            // Neither the header nor the first line, which did get an Id, outlives the failed
            // save.
            Assert.Null(BMGastos.ObtenerGastoPorId(gasto.Id));
            Assert.Null(DAGastos.ObtenerComprobacionPorId(primero.Id));
        }

        [Fact]
        public void GuardarDentroDeLaTransaccionDelLlamador()
        {
            var gasto = NuevoGasto(10M, Renglon(TipoGasto.Facturado, 1, 10));

            using (var conexion = new MySqlConnection(Conexion))
            {
                conexion.Open();
                using (var transaccion = conexion.BeginTransaction())
                {
                    // Reads made through the same connection see the uncommitted rows.
                    Assert.True(BMGastos.GuardarGasto(gasto, transaccion));
                    Assert.NotNull(DAGastos.ObtenerGastoPorId(gasto.Id, conexion));
                    transaccion.Rollback();
                }
            }

            // After the rollback, a read on a fresh connection finds nothing.
            Assert.Null(BMGastos.ObtenerGastoPorId(gasto.Id));
        }
    }
}
