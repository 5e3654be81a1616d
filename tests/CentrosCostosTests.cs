/*
 * Exercises cost-center storage through DAGastos and BMGastos against the database. Centers are
 * saved both from separate fields and from a CentroCostos record, read back by id, and listed with
 * status and affectability filters. They are also looked up through the link between a center and
 * the employee in session. Each test reads back what it wrote and asserts on the stored values.
 */
using System;
using System.Linq;
using Evlatia.DataLibrary.Data;
using Evlatia.Entities;
using Xunit;

namespace Evlatia.DataLibrary.Tests
{
    public class CentrosCostosTests : PruebaBase
    {
        [Fact]
        public void GuardarObtenerYListarCentros()
        {
            // A random 10-hex-digit code, shared by both centers saved below, keeps the listing
            // queries limited to this test's rows.
            string codigo = Guid.NewGuid().ToString("N").Substring(0, 10);
            var guardado = DAGastos.GuardarCentroCostos(0, 2, codigo, "Ventas", "D", Logical.Si, 1, "Resultados", "MXN",
                "Comercial", 4, "601", "G", Status.Activo, Empleado);
            var inactivo = new CentroCostos { Nivel = 2, Codigo = codigo, Nombre = "Compras", Afectable = Logical.No, Status = Status.Inactivo };

            Assert.True(DAGastos.GuardarCentroCostos(inactivo));
            var registro = new CentroCostos { Id = guardado.Id };
            Assert.True(DAGastos.ObtenerCentroPorId(registro));
            Assert.Equal("Ventas", registro.Nombre);
            Assert.Equal(Logical.Si, registro.Afectable);
            Assert.Equal(Status.Inactivo, DAGastos.ObtenerCentroPorId(inactivo.Id).Status);

            var activos = DAGastos.ObtenerCentrosCostos(0, codigo, null, null, 0, null, null, 0, null);
            var todos = DAGastos.ObtenerCentrosCostos(0, codigo, null, null, 0, null, null, 0, null, status: Status.Todos);
            var noAfectables = DAGastos.ObtenerCentrosCostos(2, codigo, null, null, 0, null, null, 0, null, Logical.No, Status.Todos);
            Assert.Equal(guardado.Id, Assert.Single(activos).Id);
            Assert.Equal(new[] { guardado.Id, inactivo.Id }, todos.Select(c => c.Id));
            Assert.Equal(inactivo.Id, Assert.Single(noAfectables).Id);
        }

        [Fact]
        public void CentrosDelEmpleadoEnSesion()
        {
            var centro = DAGastos.GuardarCentroCostos(0, 1, "CC", "Operaciones", "D", Logical.Si, 0, null, "MXN", null, 0, null, "G", Status.Activo, Empleado);
            Ejecutar("INSERT INTO centros_costos_personal (IdCentro, IdPersonal) VALUES (@p0, @p1)", centro.Id, Empleado);

            Assert.Contains(BMGastos.ObtenerCentrosPorIdPersonal(), c => c.Id == centro.Id);
            // The center is linked only to Empleado, so once the session moves to employee 9 it
            // drops out of the list.
            BMPersonal.IdEmpleadoEnSesion = 9;
            Assert.DoesNotContain(BMGastos.ObtenerCentrosPorIdPersonal(), c => c.Id == centro.Id);
        }
    }
}
