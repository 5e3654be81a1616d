// Plays the part of the program that uses the library: sets the connection and the logged-in
// employee, saves a gasto with two lines and reads it back.
using System;
using Evlatia.DataLibrary;
using Evlatia.DataLibrary.Configuration;
using Evlatia.Entities;

Globales.ConnectionString = "Server=127.0.0.1;Database=gastos;User ID=gastos;Password=gastos;IgnoreCommandTransaction=True";
BMPersonal.IdEmpleadoEnSesion = 7;

var gasto = new Gasto
{
    FechaInicio = DateTime.Today, FechaFin = DateTime.Today, Motivo = "Viaje a Monterrey", Recibido = 1000M,
    IdAutoriza = 3, IdSede = 1, Status = StatusGasto.Capturando, Proceso = ProcesoGasto.Expense,
    Comprobaciones = new Comprobaciones
    {
        new Comprobacion { Descripcion = "Hotel", Tipo = TipoGasto.Facturado, Cantidad = 2, ValorUnitario = 350M },
        new Comprobacion { Descripcion = "Taxis", Tipo = TipoGasto.NoFacturado, Cantidad = 1, Importe = 120M }
    }
};
BMGastos.GuardarGasto(gasto);

var leido = BMGastos.ObtenerGastoPorId(gasto.Id);
Console.WriteLine($"Gasto {leido.Id}: {leido.Motivo}, recibido {leido.Recibido:N2}, status {leido.Status}");
foreach (var renglon in BMGastos.ObtenerComprobacionesPorGasto(leido.Id))
    Console.WriteLine($"  {renglon.Descripcion}: {renglon.Tipo} {renglon.Importe:N2}");
