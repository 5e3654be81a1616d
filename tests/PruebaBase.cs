/*
 * Base class for the database tests. Its constructor points the global connection string and the
 * logged-in employee at the local database before each test. Its static helpers build a gasto with
 * its lines, save it and assert that the save succeeded. Ejecutar writes rows directly with raw
 * SQL.
 */
using System;
using Evlatia.DataLibrary.Configuration;
using Evlatia.Entities;
using MySqlConnector;
using Xunit;

// The logged-in employee is global: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evlatia.DataLibrary.Tests
{
    /// <summary>
    /// Points the library at the local MariaDB and logs in the test employee, as the calling
    /// program does.
    /// </summary>
    public abstract class PruebaBase
    {
        public const string Conexion = "Server=127.0.0.1;Database=gastos;User ID=gastos;Password=gastos;IgnoreCommandTransaction=True";
        /// <summary>
        /// BMPersonal.ObtenerIdEmpleadoEnSesion returns this id, so Privilegios.ValidarPermiso
        /// checks the permissions of employee 7.
        /// </summary>
        protected const uint Empleado = 7;

        /// <summary>
        /// xUnit builds a new instance for each test, so these globals are set again before every
        /// test.
        /// </summary>
        protected PruebaBase()
        {
            Globales.ConnectionString = Conexion;
            BMPersonal.IdEmpleadoEnSesion = Empleado;
        }

        protected static Comprobacion Renglon(TipoGasto tipo, decimal cantidad, decimal valorUnitario, decimal descuento = 0, decimal importe = 0)
        {
            // Omitted descuento and importe stay 0.
            return new Comprobacion { Tipo = tipo, Cantidad = cantidad, ValorUnitario = valorUnitario, Descuento = descuento, Importe = importe, Descripcion = "Renglón" };
        }

        protected static Gasto NuevoGasto(decimal recibido, params Comprobacion[] renglones)
        {
            var comprobaciones = new Comprobaciones();
            comprobaciones.AddRange(renglones);
            return new Gasto
            {
                FechaInicio = DateTime.Today, FechaFin = DateTime.Today, Motivo = "Viaje", Recibido = recibido,
                IdAutoriza = 3, IdSede = 1, Status = StatusGasto.Capturando, Proceso = ProcesoGasto.Expense,
                Comprobaciones = comprobaciones
            };
        }

        protected static Gasto Guardado(decimal recibido, params Comprobacion[] renglones)
        {
            var gasto = NuevoGasto(recibido, renglones);
            // A false result from GuardarGasto fails the test here. The same object that was
            // passed in is returned.
            Assert.True(BMGastos.GuardarGasto(gasto));
            return gasto;
        }

        protected static void CambiarStatus(Gasto gasto, StatusGasto status)
        {
            gasto.Status = status;
            // The status change is saved through DAGastos, not BMGastos.
            Assert.True(Data.DAGastos.GuardarGasto(gasto));
        }

        /// <summary>
        /// Writes data that other parts of the larger program own, and returns the new row's id.
        /// </summary>
        protected static uint Ejecutar(string sql, params object[] valores)
        {
            // Opens its own connection from Conexion, apart from the wrapper classes.
            using (var conexion = new MySqlConnection(Conexion))
            {
                conexion.Open();
                using (var cmd = new MySqlCommand(sql, conexion))
                {
                    // Values bind in order as @p0, @p1 and so on, so the SQL must use those names,
                    // e.g. "VALUES (@p0, @p1)" with two values.
                    for (int i = 0; i < valores.Length; i++) cmd.Parameters.AddWithValue("@p" + i, valores[i]);
                    cmd.ExecuteNonQuery();
                    return (uint)cmd.LastInsertedId;
                }
            }
        }
    }
}
