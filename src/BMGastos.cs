using Evlatia.DataLibrary.Caja;
using Evlatia.DataLibrary.Compras;
using Evlatia.DataLibrary.Configuration;
using Evlatia.DataLibrary.Data;
using Evlatia.DataLibrary.Instalaciones;
using Evlatia.Entities;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using TransactionWrapper = Zeion.Data.Wrappers.TransactionWrapper;
using TelnotraException = Telnotra.Exceptions.TelnotraException;
using System;

namespace Evlatia.DataLibrary
{
    /// <summary>
    /// Represents a business management class for work with gastos.
    /// </summary>
    public class BMGastos
    {
        /// <summary>
        /// Gets a instance class of Gasto.
        /// </summary>
        /// <param name="id">Specifies the id intended to search.</param>
        /// <returns>The instance class where the values are.</returns>
        public static Gasto ObtenerGastoPorId(uint id)
        {
            return DAGastos.ObtenerGastoPorId(id);
        }

        /// <summary>
        /// Gets the class instance of the Gasto and put the resulting values in the same instance.
        /// </summary>
        /// <param name="registro">Class instance where get the primary key and put the resulting values.</param>
        /// <returns>True if the query has been successful.</returns>
        public static bool ObtenerGastoPorId(Gasto registro)
        {
            return DAGastos.ObtenerGastoPorId(registro);
        }

        /// <summary>
        /// Gets a list of instance class of Gasto, with which specify the search criteria.
        /// </summary>
        /// <param name="fechaInicial">Specifies the initial date.</param>
        /// <param name="fechaFinal">Specifies the end date.</param>
        /// <param name="idAutoriza">Identifier of the employee to whom the expense is authorized.</param>
        /// <param name="idSede">Headquarter identifier.</param>
        /// <param name="folioInicial">Initial folio of the expense.</param>
        /// <param name="folioFinal">Final folio of the expense.</param>
        /// <param name="origen">The type of registration, either to expenditure or account charge.</param>
        /// <param name="status">The registration status of expense or account charge.</param>
        /// <param name="pagina">The number of page with which the values are divided.</param>
        /// <param name="registros">The number of records of each page.</param>
        /// <returns>An instance of the GastosComprobante class with the data obtained from the database, according to the specified search criteria.</returns>
        public static GastosComprobante ObtenerGastos(DateTime fechaInicial, DateTime fechaFinal,
            uint idAutoriza = 0, uint idSede = 0, uint folioInicial = 0, uint folioFinal = 0,
            OrigenRegistro origen = OrigenRegistro.None, StatusGasto status = StatusGasto.None,
            uint pagina = 0, uint registros = 0)
        {
            // When no authorizing employee is given, the logged-in employee's id is passed in its
            // place. When one is given, that slot gets 0.
            return DAGastos.ObtenerGastos(fechaInicial, fechaFinal, 
                idAutoriza, idSede, (idAutoriza > 0 ? 0 : BMPersonal.ObtenerIdEmpleadoEnSesion()), folioInicial, folioFinal, 
                origen, status,
                pagina, registros);
        }

        /// <summary>
        /// Gets a list of instance class of Gasto, with which specify the search criteria.
        /// </summary>
        /// <param name="operacion">The type of operation for which we wish to obtain the information.</param>
        /// <param name="fechaInicial">Specifies the initial date.</param>
        /// <param name="fechaFinal">Specifies the end date.</param>
        /// <param name="idAutoriza">Identifier of the employee to whom the expense is authorized.</param>
        /// <param name="idSede">Headquarter identifier.</param>
        /// <param name="folioInicial">Initial folio of the expense.</param>
        /// <param name="folioFinal">Final folio of the expense.</param>
        /// <param name="origen">The type of registration, either to expenditure or account charge.</param>
        /// <param name="status">The registration status of expense or account charge.</param>
        /// <param name="proceso">The process of return in which the record are.</param>
        /// <param name="statusDevolucion">The devolución status.</param>
        /// <param name="pagina">The number of page with which the values are divided.</param>
        /// <param name="registros">The number of records of each page.</param>
        /// <returns>An instance of the GastosComprobante class with the data obtained from the database, according to the specified search criteria.</returns>
        public static GastosComprobante ObtenerGastosPorProcesoStatusPagos(TipoOperacion operacion, 
            DateTime fechaInicial, DateTime fechaFinal,
            uint idAutoriza = 0, uint idSede = 0, uint folioInicial = 0, uint folioFinal = 0,
            OrigenRegistro origen = OrigenRegistro.None, StatusGasto status = StatusGasto.None,
            ProcesoDevolucion proceso = ProcesoDevolucion.None, StatusDevolucion statusDevolucion = StatusDevolucion.Autorizado,
            uint pagina = 0, uint registros = 0)
        {
            return DAGastos.ObtenerGastosPorProcesoStatusPagos(operacion, fechaInicial, fechaFinal,
                idAutoriza, idSede, folioInicial, folioFinal,
                origen, status,
                proceso, statusDevolucion,
                pagina, registros);
        }

        /// <summary>
        /// Valida un gasto y establece si el mismo es modificable.
        /// </summary>
        /// <param name="id">Identificador único del gasto.</param>
        /// <param name="tipoOperacion">Tipo de operación a realizar sobre el registro.</param>
        /// <returns>Devuelve verdadero si el registro es modificable.</returns>
        /// <exception cref="TelnotraException"></exception>
        /// <exception cref="Exception"></exception>
        public static bool VerificarGastoModificable(uint id, TipoOperacion tipoOperacion = TipoOperacion.Guardar)
        {
            // Si el ID no es válido y se trata de guardar, el registro es nuevo y por lo tanto modificable.
            if (id < 1 && tipoOperacion == TipoOperacion.Guardar) return true;

            var gasto = DAGastos.ObtenerGastoPorId(id);

            if (gasto == null) throw new TelnotraException(Properties.Resources.GastoNoValido);

            // Each operation permits only two statuses. Operations not listed here always report
            // the expense as modifiable.
            switch (tipoOperacion)
            {
                case Entities.TipoOperacion.Guardar:
                    if (gasto.Status != Entities.StatusGasto.Capturando && gasto.Status != Entities.StatusGasto.ReCreado)
                        return false;
                    break;
                case Entities.TipoOperacion.Comprobar:
                    if (gasto.Status != Entities.StatusGasto.Devuelto && gasto.Status != Entities.StatusGasto.Comprobando)
                        return false;
                    break;
                case Entities.TipoOperacion.Procesar:
                    if (gasto.Status != Entities.StatusGasto.Autorizado && gasto.Status != Entities.StatusGasto.ADevolver)
                        return false;
                    break;
            }

            return true;
        }

        /// <summary>
        /// Gets a list of gasto from the DESCRIPCIONESGASTOS table.
        /// </summary>
        /// <param name="idGasto">Identifier of the gasto to search.</param>
        /// <returns>An instance of the class Comprobaciones with the data obtained from the database.</returns>
        public static Comprobaciones ObtenerComprobacionesPorGasto(uint idGasto)
        {
            return DAGastos.ObtenerComprobacionesPorGasto(idGasto);
        }

        /// <summary>
        /// Gets a list of gasto from the DESCRIPCIONESGASTOS table.
        /// </summary>
        /// <param name="idFactura">Identifier of the gasto to search.</param>
        /// <returns>An instance of the class Comprobaciones with the data obtained from the database.</returns>
        public static Comprobaciones ObtenerComprobacionesPorFactura(uint idFactura)
        {
            return DAGastos.ObtenerComprobacionesPorFactura(idFactura);
        }

        /// <summary>
        /// Gets the list of comprobantes de proveedor assigned to the gasto.
        /// </summary>
        /// <param name="idGasto">Identifier of the gasto to search.</param>
        /// <returns>An instance of the class Comprobaciones with the data obtained from the database.</returns>
        public static ComprobantesProveedor ObtenerFacturasAsignadasPorGasto(uint idGasto)
        {
            return DAGastos.ObtenerFacturasAsignadasPorGasto(idGasto);
        }

        /// <summary>
        /// Gets the instance class of the PRORRATEOS table.
        /// </summary>
        /// <param name="id">Specifies the primary key to search.</param>
        /// <returns>An instance of the class PRORRATEOS with the data obtained from the database.</returns>
        public static Prorrateo ObtenerProrrateoPorId(uint id)
        {
            return DAGastos.ObtenerProrrateoPorId(id);
        }

        /// <summary>
        /// Gets the class instance of the PRORRATEOS table and put the resulting values in the same instance.
        /// </summary>
        /// <param name="registro">Class instance PRORRATEOS where get the primary key and put the resulting values.</param>
        /// <returns>True if the query has been successful.</returns>
        public static bool ObtenerProrrateoPorId(Prorrateo registro)
        {
            return DAGastos.ObtenerProrrateoPorId(registro);
        }

        /// <summary>
        /// Gets a list of prorrateos of a expense in particular, with which specify the expense.
        /// </summary>
        /// <param name="idComprobacion">Specifies the identifier of expense.</param>
        /// <returns>An instance of the class Prorrateos with the data obtained from the database, according to the specified search criteria.</returns>
        public static Prorrateos ObtenerProrrateosPorComprobacion(uint idComprobacion)
        {
            return DAGastos.ObtenerProrrateosPorComprobacion(idComprobacion, Status.Activo);
        }

        /// <summary>
        /// Gets the instance class of the DEVOLUCIONES table.
        /// </summary>
        /// <param name="id">Specifies the primary key to search.</param>
        /// <returns>An instance of the class Devolucion with the data obtained from the database.</returns>
        public static Devolucion ObtenerDevolucionPorId(uint id)
        {
            return DAGastos.ObtenerDevolucionPorId(id);
        }

        /// <summary>
        /// Gets the instance class of the DEVOLUCIONES table and put the resulting values in the same instance.
        /// </summary>
        /// <param name="registro">Class instance DEVOLUCIONES where get the primary key and put the resulting values.</param>
        /// <returns>True if the query has been successful.</returns>
        public static bool ObtenerDevolucionPorId(Devolucion registro)
        {
            return DAGastos.ObtenerDevolucionPorId(registro);
        }

        /// <summary>
        /// Gets a list of DEVOLUCIONES with which specify the search criteria.
        /// </summary>
        /// <param name="idGasto">Expense identifier to which the return belongs.</param>
        /// <param name="idMetodoPago">The payment method identifier of the return.</param>
        /// <param name="origen">The origin of the registration of the return.</param>
        /// <param name="flujo">The movement type of the return.</param>
        /// <param name="proceso">The process type of the return.</param>
        /// <param name="status">The status of the registration of the return.</param>
        /// <returns>An instance of the class Devoluciones with the data obtained from the database, according to the specified search criteria.</returns>
        public static Devoluciones ObtenerDevoluciones(uint idGasto, uint idMetodoPago,
            OrigenRegistro origen = OrigenRegistro.None, FlujoDevolucion flujo = FlujoDevolucion.None,
            ProcesoDevolucion proceso = ProcesoDevolucion.None, StatusDevolucion status = StatusDevolucion.None)
        {
            return DAGastos.ObtenerDevoluciones(idGasto, idMetodoPago, origen, flujo, proceso, status);
        }

        /// <summary>
        /// Gets the return of a gasto.
        /// </summary>
        /// <param name="idGasto">Gasto identifier to search.</param>
        /// <returns>An instance of the class Devoluciones with the data obtained from the database.</returns>
        public static Devoluciones ObtenerDevolucionesPorGasto(uint idGasto)
        {
            return DAGastos.ObtenerDevolucionesPorGasto(idGasto);
        }

        /// <summary>
        /// Gets the instance class of the CHEQUE_GASTO table.
        /// </summary>
        /// <param name="id">Specifies the primary key to search.</param>
        /// <returns>An instance of the class CHEQUE_GASTO with the data obtained from the database.</returns>
        public static ChequeGasto ObtenerChequeGastoPorId(uint id)
        {
            return DAGastos.ObtenerChequeGastoPorId(id);
        }

        /// <summary>
        /// Gets the instance class of the CHEQUE_GASTO table and put the resulting values in the same instance.
        /// </summary>
        /// <param name="registro">Class instance CHEQUE_GASTO where get the primary key and put the resulting values.</param>
        /// <returns>True if the query has been successful.</returns>
        public static bool ObtenerChequeGastoPorId(ChequeGasto registro)
        {
            return DAGastos.ObtenerChequeGastoPorId(registro);
        }

        /// <summary>
        /// Gets a cheque related to a gasto in particular.
        /// </summary>
        /// <param name="idGasto">The identifier of the gasto.</param>
        /// <returns>An instance of the class ChequesGasto with the data obtained from the database.</returns>
        public static ChequesGasto ObtenerChequesGastoPorGasto(uint idGasto)
        {
            return DAGastos.ObtenerChequesGastoPorGasto(idGasto);
        }

        /// <summary>
        /// Gets a list of cheques of a gasto, with which specify the search criteria.
        /// </summary>
        /// <param name="idDevolucion">The identifier of devolución.</param>
        /// <param name="idBanco">The identifier of the bank.</param>
        /// <param name="fechaInicial">Specifies the initial date.</param>
        /// <param name="fechaFinal">Specifies the end date.</param>
        /// <param name="status">The status of the cheque entry.</param>
        /// <param name="pagina">The number of page with which the values are divided.</param>
        /// <param name="registros">The number of records of each page.</param>
        /// <returns>An instance of the class ChequesGasto with the data obtained from the database, according to the specified search criteria.</returns>
        public static ChequesGasto ObtenerChequesGasto(uint idDevolucion, uint idBanco, 
            DateTime fechaInicial, DateTime fechaFinal, Status status = Status.Activo,
            uint pagina = 0, uint registros = 0)
        {
            return DAGastos.ObtenerChequesGasto(idDevolucion, idBanco, 
                fechaInicial, fechaFinal, status,
                pagina, registros);
        }

        /// <summary>
        /// Gets a list of instalaciones assigned to a gasto by driver.
        /// </summary>
        /// <param name="idGasto">Identifier of the gasto to search.</param>
        /// <returns>An instance of the Instalaciones class with the data obtained from the database.</returns>
        public static Evlatia.Entities.Instalaciones ObtenerInstalacionesPorGasto(uint idGasto)
        {
            return DAGastos.ObtenerInstalacionesPorGasto(idGasto);
        }

        /// <summary>
        /// Obtiene un listado de Centros de Costos por identificador de Personal.
        /// </summary>
        /// <returns>Lista de objetos Listado.</returns>
        public static CentrosCostos ObtenerCentrosPorIdPersonal()
        {
            return DAGastos.ObtenerCentrosPorIdPersonal(BMPersonal.ObtenerIdEmpleadoEnSesion());
        }

        /// <summary>
        /// The prorrateo argument is accepted but never passed on.
        /// </summary>
        public static Gasto GuardarGasto(uint id, DateTime fechaInicio, DateTime fechaFin, string motivo,
            string comentario, decimal recibido, decimal diferencia, uint idAutoriza, uint idSede,
            OrigenRegistro origen, StatusGasto status, ProcesoGasto proceso, ClasificacionGasto clasificacion, Logical prorrateo, uint idUsuario)
        {
            return DAGastos.GuardarGasto(id, fechaInicio, fechaFin, motivo, comentario, recibido, diferencia,
                idAutoriza, idSede, origen, status, proceso, clasificacion, idUsuario);
        }

        /// <summary>
        /// Guarda los datos de un registro de tipo <b>Gasto</b> en la base de datos.
        /// </summary>
        /// <param name="gasto">Instancia del registro a guardar</param>
        /// <returns>Valor verdadero si el registro se guardó con éxito, en caso contrario, falso.</returns>
        public static bool GuardarGasto(Gasto gasto)
        {
            return GuardarGasto(gasto, null);
        }

        /// <summary>
        /// Guarda los datos de un registro de tipo <b>Gasto</b> en la base de datos, considerando la transacción proporcionada.
        /// </summary>
        /// <param name="gasto">Instancia del registro a guardar</param>
        /// <param name="transaccion">Transacción a considerar en el proceso de guardado.</param>
        /// <returns>Valor verdadero si el registro se guardó con éxito, en caso contrario, falso.</returns>
        /// <exception cref="Exception"></exception>
        /// <exception cref="TelnotraException"></exception>
        public static bool GuardarGasto(Gasto gasto, DbTransaction transaccion = null)
        {
            // Every save stamps the logged-in employee as the last modifier.
            uint idPersonalUsuario = BMPersonal.ObtenerIdEmpleadoEnSesion();
            gasto.ModificadoPor = idPersonalUsuario;

            // With no lines, the expense alone is saved, without opening a wrapper here.
            if (gasto.Comprobaciones == null || gasto.Comprobaciones.Count < 1) return DAGastos.GuardarGasto(gasto, null, transaccion);
            else
            {
                var comprobaciones = gasto.Comprobaciones;

                var total = default(decimal);

                // Billed lines have their amount recomputed as unit value times quantity minus
                // discount. Example: 3 × 100 − 20 = 280. Unbilled lines keep the amount they came
                // with.
                foreach (var item in comprobaciones)
                {
                    if (item.Tipo == TipoGasto.Facturado)
                        item.Importe = ((item.ValorUnitario * item.Cantidad) - item.Descuento);

                    total += item.Importe;
                }

                gasto.Diferencia = gasto.Recibido - total;

                // Passing the caller's transaction lets the wrapper join it. In that case the
                // Commit below leaves committing the shared work to the caller.
                using (var etransaccion = new TransactionWrapper(Globales.ConnectionString, null, transaccion))
                {
                    var conexion = etransaccion.Connection;
                    var transaccionActual = etransaccion.Transaction;

                    if (!DAGastos.GuardarGasto(gasto, conexion, transaccionActual))
                        throw new TelnotraException(Properties.Resources.GastosNoGuardado);

                    foreach (var item in comprobaciones)
                    {
                        item.IdGasto = gasto.Id;
                        item.ModificadoPor = gasto.ModificadoPor;
                        // A failed line returns false before Commit, so the expense header saved
                        // above is not committed either.
                        if (!DAGastos.GuardarComprobacion(item, conexion, transaccionActual))
                            return false;
                    }

                    gasto.Comprobaciones = comprobaciones;
                    etransaccion.Commit();
                }
                return true;
            }
        }

        /// <summary>
        /// Guarda los datos de una comprobación en la base de datos, tomando la comprobación proporcionada como identificador del gasto.
        /// </summary>
        /// <param name="gasto">Identificador del gasto intenión de la comprobación.</param>
        /// <param name="registro">Instancia del registro a guardar.</param>
        /// <returns>Devuelve la instancia del registro guardado.</returns>
        /// <exception cref="TelnotraException"></exception>
        public static bool GuardarComprobacionGasto(Gasto gasto, Comprobacion registro)
        {
            uint idUsuario = BMPersonal.ObtenerIdEmpleadoEnSesion();

            // New expenses (id 0) pass the check. Otherwise the expense must still be Capturando
            // or ReCreado.
            if (!VerificarGastoModificable(gasto.Id)) 
                throw new TelnotraException(Properties.Resources.GastoNoModificableNoGuardar);

            using (var etransaccion = new TransactionWrapper(Globales.ConnectionString))
            {
                gasto.ModificadoPor = idUsuario;
                // Guardamos la información del gasto.
                if (!GuardarGasto(gasto, etransaccion.Transaction)) return false;
                
                registro.IdGasto = gasto.Id; // Establecemos que la comprobación se relaciona con el id del gasto.
                // Tax is fixed at 16% of quantity times unit value. Example: 2 × 50 = 100 gives
                // 16. The discount is not subtracted here.
                registro.Importe = (registro.Cantidad * registro.ValorUnitario);
                registro.Impuestos = (registro.Importe * 0.16M);
                registro.Origen = gasto.Origen;
                registro.ModificadoPor = idUsuario;
                if (!DAGastos.GuardarComprobacion(registro, etransaccion.Connection, etransaccion.Transaction))
                    throw new TelnotraException(Properties.Resources.ComprobacionGastoNoGuardada);

                etransaccion.Commit();
            }

            return true;
        }

        /// <summary>
        /// Aplica prorrateos en una serie de sucursales.
        /// </summary>
        /// <param name="prorrateos">Prorrateos a aplicar.</param>
        /// <returns>Lista con los registros modificados.</returns>
        /// <exception cref="TelnotraException"></exception>
        public static Prorrateos AplicarProrrateos(Prorrateos prorrateos)
        {
            uint idPersonal = BMPersonal.ObtenerIdEmpleadoEnSesion();
            // The concept is taken from the last item with a non-zero concept. This throws if none
            // exists, because FindLast returns null.
            uint idConcepto = prorrateos.FindLast(p => p.IdConcepto != 0).IdConcepto;
            var comprobacion = DAGastos.ObtenerComprobacionPorId(idConcepto);
            var pList = DAGastos.ObtenerProrrateosPorComprobacion(idConcepto, Status.Activo);
            
            if (!VerificarGastoModificable(comprobacion.IdGasto))
                throw new TelnotraException(Properties.Resources.GastoNoModificableNoGuardar);

            var guardar = new Prorrateos();
            var procesados = new Prorrateos();

            // Branches that already hold an active share are skipped, so submitting a branch twice
            // does not create a duplicate share. The existing shares are then appended so that all
            // of them are recalculated.
            foreach (var registro in prorrateos)
                if (!pList.Exists(b => b.IdSucursal == registro.IdSucursal))
                    guardar.Add(registro);
        
            guardar.AddRange(pList);

            // Splits the line amount evenly across branches, old and new. Example: 900 over 3
            // branches gives 300 each. Decimal division keeps the remainder digits, so the shares
            // can differ from the total in the last place.
            var importe = (comprobacion.Importe / guardar.Count);

            using (var etransaccion = new TransactionWrapper(Globales.ConnectionString))
            {
                foreach (var item in guardar)
                {
                    item.ModificadoPor = idPersonal;
                    item.Importe = importe;
                    if (!DAGastos.AplicarProrrateo(item, etransaccion.Connection, etransaccion.Transaction))
                        throw new TelnotraException("Error al realizar prorrateo.");
                    procesados.Add(item);
                }

                etransaccion.Commit();
            }

            return procesados;
        }

        /// <summary>
        /// Actualiza el importe de renglón de comprobación a las sucursales aplicadas.
        /// </summary>
        /// <param name="idConcepto">El identificador de comprobación de gasto.</param>
        /// <param name="conexion"></param>
        /// <param name="transaccion"></param>
        /// <returns>Devuelve una lista de prorrateos actualizados.</returns>
        /// <exception cref="TelnotraException"></exception>
        public static Prorrateos ActualizarProrrateo(uint idConcepto, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            uint idPersonal = BMPersonal.ObtenerIdEmpleadoEnSesion();
            var comprobacion = DAGastos.ObtenerComprobacionPorId(idConcepto, conexion);
            var gasto = DAGastos.ObtenerGastoPorId(comprobacion.IdGasto, conexion);

            if (!VerificarGastoModificable(gasto.Id))
                throw new TelnotraException(Properties.Resources.GastoNoModificableNoGuardar);

            var pList = DAGastos.ObtenerProrrateosPorComprobacion(comprobacion.Id, Status.Activo);
            // Throws a divide-by-zero exception if the line has no active shares.
            var importe = (comprobacion.Importe / pList.Count);
            var procesados = new Prorrateos();

            using (var etransaccion = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                foreach (var item in pList)
                {
                    item.ModificadoPor = idPersonal;
                    item.Importe = importe;
                    if (!DAGastos.AplicarProrrateo(item, etransaccion.Connection, etransaccion.Transaction))
                        throw new TelnotraException("Error al realizar prorrateo.");
                    procesados.Add(item);
                }

                etransaccion.Commit();
            }

            return procesados;
        }

        /// <summary>
        /// Elimina una sucursal de la aplicación de prorrateo.
        /// </summary>
        /// <param name="idProrrateo">Identificador del prorrateo a modificar.</param>
        /// <returns>Devuelve una lista con los valores modificados.</returns>
        /// <exception cref="TelnotraException"></exception>
        public static Prorrateos EliminarSucursalProrrateo(uint idProrrateo)
        {
            var prorrateo = DAGastos.ObtenerProrrateoPorId(idProrrateo);

            if (prorrateo == null) throw new TelnotraException("El registro que intenta cancelar no existe.");
            if (prorrateo.Status == Status.Inactivo) throw new TelnotraException("El registro ya se encuentra cancelado, intente recargando el gasto seleccionado.");

            if (!VerificarGastoModificable(prorrateo.IdGasto))
                throw new TelnotraException(Properties.Resources.GastoNoModificableNoGuardar);

            var pList = DAGastos.ObtenerProrrateosPorComprobacion(prorrateo.IdConcepto, Status.Activo);

            // At least one branch must keep the cost, so the last remaining share cannot be
            // removed.
            if (pList.Count < 2) throw new TelnotraException("El registro debe pertenecer por lo menos a una sucursal.");
            
            var comprobacion = DAGastos.ObtenerComprobacionPorId(prorrateo.IdConcepto);
            var idPersonal = BMPersonal.ObtenerIdEmpleadoEnSesion();
            var procesado = new Prorrateos();

            using (var etransaccion = new TransactionWrapper(Globales.ConnectionString))
            {
                var conexion = etransaccion.Connection;
                var transaccion = etransaccion.Transaction;
                
                prorrateo.ModificadoPor = idPersonal;
                if (!DAGastos.EliminarSucursalProrrateo(prorrateo, conexion, transaccion))
                    throw new TelnotraException("Ocurrió un error al intentar eliminar la sucursal actual.");

                // The share is reread through the transaction's connection so that the check below
                // sees the uncommitted status change.
                DAGastos.ObtenerProrrateoPorId(prorrateo, conexion);

                // Shares are rebalanced only when the reload confirms the share became Inactivo.
                // Otherwise nothing is committed and null is returned.
                if (prorrateo.Status == Status.Inactivo)
                {
                    pList.RemoveAll(r => r.Id == prorrateo.Id);
                    // Example: a line of 900 with 3 branches drops to 2, and each remaining share
                    // becomes 450.
                    var importe = (comprobacion.Importe / pList.Count);

                    foreach (var item in pList)
                    {
                        item.ModificadoPor = idPersonal;
                        item.Importe = importe;
                        if (!DAGastos.AplicarProrrateo(item, etransaccion.Connection, etransaccion.Transaction))
                            throw new TelnotraException("Error al realizar prorrateo.");
                        procesado.Add(item);
                    }

                    etransaccion.Commit();

                    return procesado;
                }
            }

            return null;
        }

        /// <summary>
        /// Guarda los datos de un registro de tipo <b>Devolución</b> en la base de datos.
        /// </summary>
        /// <returns>Devuelve la instancia del registro guardado.</returns> 
        public static Devolucion GuardarDevolucion(uint id, uint idGasto, decimal importe, uint idMetodoPago, DateTime fechaAplicado,
            OrigenRegistro origen, FlujoDevolucion flujo, ProcesoDevolucion proceso, StatusDevolucion status, uint idUsuario)
        {
            return DAGastos.GuardarDevolucion(id, idGasto, importe, idMetodoPago, fechaAplicado, origen, flujo, proceso, status, idUsuario);
        }

        /// <summary>
        /// Guarda los datos de un registro de tipo <b>Devolución</b> en la base de datos.
        /// </summary>
        /// <param name="registro">Instancia del registro a guardar</param>
        /// <returns>Valor verdadero si el registro se guardó con éxito, en caso contrario, falso.</returns>
        public static bool GuardarDevolucion(Devolucion registro)
        {
            return DAGastos.GuardarDevolucion(registro);
        }

        /// <summary>
        /// Vincula una serie de instalaciones a un gasto específico.
        /// </summary>
        /// <param name="idGasto">El identificador de gasto.</param>
        /// <param name="instalaciones">Un arreglo con las instalaciones, ya sean por identificador o por folio, a vincular.</param>
        /// <returns>Devuelve verdadero si la operación fue exitosa.</returns>
        /// <exception cref="TelnotraException"></exception>
        public static bool VincularInstalaciones(uint idGasto, uint[] instalaciones)
        {
            using (var etransaccion = new TransactionWrapper(Globales.ConnectionString))
            {
                var conexion = etransaccion.Connection;
                var transaccion = etransaccion.Transaction;

                //Verificamos si el gasto ya tiene instalaciones y las des-asignamos.
                if (DAGastos.TieneInstalaciones(idGasto, conexion))
                    if (!DAGastos.DesasignarInstalaciones(idGasto, conexion, transaccion))
                        return false;

                //Tomamos cada uno de las instalaciones seleccionadas como base de asignación.
                foreach (var folio in instalaciones)
                {
                    //Obtenemos la instancia de la instalación seleccionada de forma específica por identificador o folio.
                    var instalacion = DAInstalaciones.Obtener(folio, conexion, true);
                    //Verificamos que el valor seleccionado no sea nulo.
                    if (instalacion == null) throw new TelnotraException(Properties.Resources.FolioInstalacionNoValido, folio);
                    //Verificamos que la instalación esté activa actualmente.
                    if (instalacion.Status != Status.Activo) throw new TelnotraException(Properties.Resources.FolioInstalacionBaja, instalacion.Id);
                    //Verificamos que la instalación no esté ya asignada a un gasto.
                    if (DAGastos.InstalacionAsignada(instalacion.Id, conexion)) throw new TelnotraException(Properties.Resources.FolioInstalacionAsignado, instalacion.Id);
                    //Tratamos de vincular el registro.
                    if (!DAGastos.VincularInstalacion(idGasto, instalacion.Id, conexion, transaccion))
                        throw new TelnotraException(Properties.Resources.InstalacionNoVinculada, instalacion.Id);
                }

                etransaccion.Commit();
            }

            return true;
        }

        /// <summary>
        /// Cancela un gasto específico.
        /// </summary>
        /// <param name="id">El identificador del gasto a cancelar.</param>
        /// <returns>El registro del gasto con los valores resultantes.</returns>
        /// <exception cref="TelnotraException"></exception>
        public static Gasto Cancelar(uint id)
        {
            uint idUsuario = BMPersonal.ObtenerIdEmpleadoEnSesion();
            Gasto registro;

            using (var etransaccion = new TransactionWrapper(Globales.ConnectionString))
            {
                var conexion = etransaccion.Connection;
                var transaccion = etransaccion.Transaction;
                registro = DAGastos.ObtenerGastoPorId(id, conexion);

                if (registro == null) throw new TelnotraException("El gasto no existe.");
                // Cancelling an already cancelled expense returns it unchanged.
                if (registro.Status == StatusGasto.Cancelado) return registro;
                
                var devoluciones = DAGastos.ObtenerDevolucionesPorGasto(registro.Id, conexion);
                // Once any payment has been applied, the expense can no longer be cancelled. That
                // payment must be reversed first.
                if (devoluciones.Exists(p => p.Status == StatusDevolucion.Aplicado)) throw new TelnotraException("Pagos aplicados, no cancelar.");

                // Obtenemos los comprobantes vinculados al gasto, si existen, les desasignamos la relación de gasto y los regresamos al estado normal.
                var comprobantes = DAGastos.ObtenerFacturasAsignadasPorGasto(registro.Id, conexion);

                foreach (var item in comprobantes)
                {
                    item.ModificadoPor = idUsuario;
                    if (!DAGastos.DesasignarFactura(item, conexion, transaccion))
                        throw new TelnotraException("No se pudo desasignar factura.");
                }

                // Installations are only released for expenses classified as Instalacion.
                if (registro.Clasificacion == ClasificacionGasto.Instalacion)
                    if (!DAGastos.DesasignarInstalaciones(registro.Id, conexion, transaccion))
                        throw new TelnotraException("No se pudo desasignar instalaciones");

                // Cancelamos el registro del gasto.
                registro.ModificadoPor = idUsuario;
                if (!DAGastos.Cancelar(registro, conexion, transaccion))
                    throw new TelnotraException("Error al cancelar el registro actual.");

                // Reread inside the transaction so that the returned record shows the cancelled
                // status.
                registro = DAGastos.ObtenerGastoPorId(registro.Id, conexion);
                etransaccion.Commit();
            }
            
            return registro;
        }

        /// <summary>
        /// Aplica un gasto específico.
        /// </summary>
        /// <param name="registro"></param>
        /// <returns></returns>
        /// <exception cref="TelnotraException"></exception>
        public static bool ProcesarGasto(Gasto registro)
        {
            uint idPersonal = BMPersonal.ObtenerIdEmpleadoEnSesion();
            var gasto = DAGastos.ObtenerGastoPorId(registro.Id);

            if (gasto == null) throw new TelnotraException("El registro actual no es válido.");
            // Expenses already moved to Devuelto or Comprobando count as processed, so repeating
            // the call has no effect.
            if (gasto.Status == StatusGasto.Devuelto || gasto.Status == StatusGasto.Comprobando) 
                return true;
            if (gasto.Status == StatusGasto.Cancelado) throw new TelnotraException("No se puede procesar un gasto cancelado.");
            if (gasto.Status != StatusGasto.Capturando && gasto.Status != StatusGasto.ReCreado) 
                throw new TelnotraException("El registro no puede ser procesado debido a su Status.");

            using (var etransaccion = new TransactionWrapper(Globales.ConnectionString))
            {
                var conexion = etransaccion.Connection;
                var transaccion = etransaccion.Transaction;
                //Calculamos los resultados de la comparación del gasto otorgándole una posición a cada devolución generada.
                var devoluciones = GenerarDevoluciones(gasto);
                if (devoluciones == null) throw new TelnotraException("La información del registro está incompleta.");
                foreach (var item in devoluciones)
                {
                    item.ModificadoPor = idPersonal;
                    if (!DAGastos.GuardarDevolucion(item, conexion, transaccion))
                        throw new TelnotraException("Ocurrió un error al guardar los registros de devolución.");
                }
                // When any entry is born Autorizado (money owed back by the employee), the expense
                // becomes ADevolver; otherwise it is Comprobando, waiting for authorization.
                if (devoluciones.Exists(d => d.Status == StatusDevolucion.Autorizado))
                    gasto.Status = StatusGasto.ADevolver;
                else
                    gasto.Status = StatusGasto.Comprobando;

                // Aplicamos al comprobación de gasto.
                gasto.ModificadoPor = idPersonal;
                // Only the process is taken from the caller's object. Every other field comes from
                // the stored record.
                gasto.Proceso = registro.Proceso;
                if (!DAGastos.ProcesarGasto(gasto, conexion, transaccion))
                    return false;

                etransaccion.Commit();
            }

            return true;
        }

        /// <summary>
        /// Autoriza una serie de registros para trasladarlos correctamente a la caja de retorno.
        /// </summary>
        /// <param name="ids">Arreglo con los identificadores de los registros a procesar.</param>
        /// <returns>Valor verdadero si se completó exitosamente el proceso.</returns>
        /// <exception cref="TelnotraException"></exception>
        /// <exception cref="Exception"></exception>
        public static bool AutorizarGastos(uint[] ids)
        {
            uint idPersonal = BMPersonal.ObtenerIdEmpleadoEnSesion();

            using (var etransaccion = new TransactionWrapper(Globales.ConnectionString))
            {
                var conexion = etransaccion.Connection;
                var transaccion = etransaccion.Transaction;

                // Obtenemos cada registro uno por uno.
                foreach (var id in ids)
                {
                    // Each expense is read outside the transaction, and an unknown id causes a
                    // null dereference here.
                    var gasto = DAGastos.ObtenerGastoPorId(id);
                    
                    // Nos saltamos si el gasto ya se autorizó.
                    if (gasto.Status == StatusGasto.Autorizado) continue;
                    if (gasto.Status == StatusGasto.Cancelado) throw new TelnotraException("No se puede procesar un gasto cancelado.");
                    // Only expenses that have left capture can be authorized, and those already
                    // authorized are skipped, so resubmitting a batch is harmless.
                    if (gasto.Status == StatusGasto.Capturando || gasto.Status == StatusGasto.ReCreado)
                        throw new TelnotraException("El registro no ha completado el proceso de captura.");
                    if (!DAGastos.AutorizarGasto(gasto.Id, idPersonal, conexion, transaccion))
                        throw new TelnotraException("Ocurrió un error al autorizar los registros.");

                    // Actualizamos las devoluciones del gasto a autorizadas.
                    var devoluciones = DAGastos.ObtenerDevolucionesPorGasto(gasto.Id);
                    foreach (var item in devoluciones)
                    {
                        // Only Pendiente entries are promoted to Autorizado. Those already applied
                        // or cancelled are left alone.
                        if (item.Status == StatusDevolucion.Pendiente)
                        {
                            item.ModificadoPor = idPersonal;
                            item.Status = StatusDevolucion.Autorizado;
                            if (!DAGastos.GuardarDevolucion(item, conexion, transaccion))
                                throw new TelnotraException(Properties.Resources.DevolucionNoGuardada);
                        }
                    }

                    // Obtenemos los comprobantes activos y los marcamos como procesados.
                    var comprobaciones = DAGastos.ObtenerComprobacionesPorGasto(gasto.Id, conexion);
                    foreach (var item in comprobaciones)
                    {
                        // Active lines are flagged Procesado, so later refund calculations ignore
                        // them.
                        if (item.Status == Status.Activo)
                        {
                            item.Procesado = Logical.Si;
                            item.ModificadoPor = idPersonal;
                            if (!DAGastos.GuardarComprobacion(item, conexion, transaccion))
                                throw new TelnotraException("Ocurrió un error al procesar el registro actual.");
                        }
                    }
                }

                etransaccion.Commit();
            }

            return true;
        }

        /// <summary>
        /// Comprueba un gasto e indica si la información proporcionada está completa y correcta.
        /// </summary>
        /// <param name="idGasto">El identificador de gasto.</param>
        /// <returns>Valor verdadero si la operación fue exitosa.</returns>
        /// <exception cref="TelnotraException"></exception>
        public static bool ComprobarGasto(uint idGasto)
        {
            uint idUsuario = BMPersonal.ObtenerIdEmpleadoEnSesion();

            using (var etransaccion = new TransactionWrapper(Globales.ConnectionString))
            {
                var conexion = etransaccion.Connection;
                var transaccion = etransaccion.Transaction;

                // Validamos que el registro sea válido.
                var gasto = DAGastos.ObtenerGastoPorId(idGasto, conexion);
                if (gasto == null) throw new TelnotraException(Properties.Resources.GastoNoValido);
                // Validamos que el registro haya sido generado desde el módulo de compras generales.
                if (gasto.Origen != OrigenRegistro.Compras) return false;
                // Verificamos si el gasto está en un status válido para comprobar y que no haya sido cancelado.
                if (gasto.Status == StatusGasto.Cancelado)
                    throw new TelnotraException(Properties.Resources.GastoNoStatusValido, gasto.Status);
                if (gasto.Status != StatusGasto.Autorizado)
                    throw new TelnotraException(Properties.Resources.GastoNoStatusValido, gasto.Status);
                // Validamos que no haya devoluciones pendientes.
                var devoluciones = DAGastos.ObtenerDevolucionesPorGasto(gasto.Id, conexion);
                // Pending or authorized entries block verification until they are paid or
                // cancelled.
                if (devoluciones.Exists(d => d.Status == StatusDevolucion.Pendiente || 
                    d.Status == StatusDevolucion.Autorizado))
                    throw new TelnotraException(Properties.Resources.DevolucionesPendientesNoComprobar);
                // Verificamos que el folio del gasto corresponda al mismo usuario.
                if (gasto.CreadoPor != idUsuario) throw new TelnotraException(Properties.Resources.UsuarioDistintoNoComprobar);

                var comprobaciones = DAGastos.ObtenerComprobacionesPorGasto(gasto.Id, conexion);
                decimal recibido = default(decimal);

                // The received amount is replaced by the total of the active lines.
                foreach (var item in comprobaciones)
                    if (item.Status == Status.Activo)
                        recibido += item.Importe;

                gasto.Recibido = recibido;
                gasto.ModificadoPor = idUsuario;
                gasto.Proceso = ProcesoGasto.Expense;
                // Returning to ReCreado makes the expense editable again and lets it be processed
                // anew, this time in the Expense process.
                gasto.Status = StatusGasto.ReCreado;

                if (!DAGastos.GuardarGasto(gasto, conexion, transaccion))
                    return false;

                etransaccion.Commit();
            }

            return true;
        }

        /// <summary>
        /// Elimina un registro que no debe imprimirse en la descripción.
        /// </summary>
        /// <param name="idComprobacion">El identificador de la comprobación.</param>
        /// <returns>Comprobacion.</returns>
        public static Comprobacion EliminarNoComprobable(uint idComprobacion)
        {
            uint idUsuario = BMPersonal.ObtenerIdEmpleadoEnSesion();
            var registro = DAGastos.ObtenerComprobacionPorId(idComprobacion);

            if (registro == null) throw new TelnotraException("El registro de comprobación no existe.");
            // Deactivating a line that is already inactive has no effect.
            if (registro.Status == Status.Inactivo) return registro;
            if (!VerificarGastoModificable(registro.IdGasto))
                throw new TelnotraException(Properties.Resources.GastoNoModificableNoGuardar);

            using (var etransaccion = new TransactionWrapper(Globales.ConnectionString))
            {
                registro.ModificadoPor = idUsuario;
                if (!DAGastos.EliminarNoComprobable(registro, etransaccion.Connection, etransaccion.Transaction))
                    throw new TelnotraException("Ocurrió un error al intentar cancelar el registro actual, por intente de nuevo.");

                // Reread through the transaction's connection so that the returned line reflects
                // the uncommitted change.
                DAGastos.ObtenerComprobacionPorId(registro, etransaccion.Connection);
                etransaccion.Commit();
            }

            return registro;
        }

        /// <summary>
        /// Asigna las facturas seleccionadas al gasto proporcionado.
        /// </summary>
        /// <param name="gasto">El gasto.</param>
        /// <param name="ids">Arreglo con los identificadores de facturas a relacionar.</param>
        /// <returns>Valor verdadero si el proceso fue exitoso.</returns>
        public static bool AsignarFacturas(Gasto gasto, uint[] ids)
        {
            uint idUsuario = BMPersonal.ObtenerIdEmpleadoEnSesion();

            using (var etransaccion = new TransactionWrapper(Globales.ConnectionString))
            {
                var conexion = etransaccion.Connection;
                var transaccion = etransaccion.Transaction;

                // Guardamos los cambios del gasto.
                gasto.ModificadoPor = idUsuario;
                if (!DAGastos.GuardarGasto(gasto, conexion, transaccion)) 
                    return false;

                foreach (var idFactura in ids)
                {
                    // An id of 0 is passed as the first argument for every invoice.
                    if (!DAGastos.AsignarFactura(0, idFactura, gasto.Id, conexion, transaccion)) return false;

                    //tomar la de comprobacion de compras para relacionar en descripciones
                    var comprobantes = DAComprobanteProveedor.ObtenerConceptosPorComprobante(idFactura, conexion);

                    foreach(var item in comprobantes)
                    {
                        // The final amount adds each tax to the concept amount and subtracts
                        // withholdings. Taxes whose name contains EXENTO add nothing. Example: 100
                        // plus 16 VAT minus 10 withheld gives 106, before the discount is taken
                        // off.
                        decimal importeFinal = item.Importe;

                        var impuestos = DAComprobanteProveedor.ObtenerImpuestosPorConcepto(item.Id, conexion);

                        foreach(var impuesto in impuestos)
                        {
                            if (impuesto.Tipo == TipoImpuesto.Retencion)
                                importeFinal -= impuesto.Importe;
                            else
                                importeFinal += impuesto.Impuesto.ToUpper().Contains("EXENTO") ? 0M : impuesto.Importe;
                        }

                        // Invoice concepts are stored as unbilled lines with taxes already folded
                        // into the amount, so Impuestos stays 0 and the tax is not counted twice.
                        var comprobacion = new Comprobacion
                        {
                            Id = 0,
                            IdGasto = gasto.Id,
                            IdFactura = idFactura,
                            Cantidad = item.Cantidad,
                            Descripcion = item.Descripcion,
                            ValorUnitario = item.ValorUnitario,
                            Descuento = item.Descuento,
                            Importe = (importeFinal - item.Descuento),
                            Impuestos = 0,
                            Tipo = TipoGasto.NoFacturado,
                            Status = Status.Activo,
                            ModificadoPor = gasto.ModificadoPor > 0 ? gasto.ModificadoPor : gasto.CreadoPor
                        };

                        if (!DAGastos.GuardarComprobacion(comprobacion, conexion, transaccion))
                            return false;
                    }
                }

                etransaccion.Commit();
            }

            return true;
        }

        /// <summary>
        /// Desasigna una factura de un registro de gasto.
        /// </summary>
        /// <param name="registro">Instancia del registro a guardar.</param>
        /// <returns>Valor verdadero si se guardó con éxito, falso en caso contrario.</returns>
        public static bool DesasignarFactura(ComprobanteProveedor registro)
        {
            uint idCompra = registro.IdCompra;
            // The id passed to the modifiable check is the invoice's IdCompra.
            uint idUsuario = BMPersonal.ObtenerIdEmpleadoEnSesion();

            if (!VerificarGastoModificable(idCompra)) 
                throw new TelnotraException(Properties.Resources.GastoNoModificableNoGuardar);

            registro.ModificadoPor = idUsuario;

            return DAGastos.DesasignarFactura(registro);
        }

        /// <summary>
        /// Genera las instancias de devolución a partir de un gasto.
        /// </summary>
        /// <param name="registro">El gasto a partir del cual se generarán las devoluciones.</param>
        /// <returns>Devoluciones.</returns>
        public static Devoluciones GenerarDevoluciones(Gasto registro)
        {
            var comprobaciones = DAGastos.ObtenerComprobacionesPorGasto(registro.Id);
            var devoluciones = new Devoluciones();
            decimal facturado = default(decimal);
            decimal noFacturado = default(decimal);

            foreach (var comprobacion in comprobaciones)
            {
                // Lines already marked Procesado by AutorizarGastos are left out, so a re-opened
                // expense only yields entries for lines added since it was authorized.
                if (comprobacion.Status == Status.Activo && comprobacion.Procesado != Logical.Si)
                {
                    if (comprobacion.Tipo == TipoGasto.Facturado)
                        facturado += comprobacion.Importe;
                    else
                        if (comprobacion.Tipo == TipoGasto.NoFacturado)
                        noFacturado += comprobacion.Importe;
                }
            }

            // Returns null when no active, unprocessed line carries an amount. ProcesarGasto
            // treats null as incomplete data and throws.
            if ((Math.Abs(facturado) + Math.Abs(noFacturado)) < 0.01M) return null;

            // When nothing was received and every active line is billed, a single billed entry is
            // returned at once and the balance step below is skipped. Without that early return,
            // the same amount would be added again as a negative balance.
            if (registro.Recibido < 0.01M && facturado > 0 && noFacturado < 0.01M)
            {
                // A payment method id of 0 means none was chosen, and the entry falls back to
                // method 1. The same fallback is repeated in every branch below.
                if (registro.Idmetodopago == 0)
                {
                    devoluciones.Add(new Devolucion {
                        Id = 0,
                        IdGasto = registro.Id,
                        Importe = facturado,
                        IdMetodoPago = 1,
                        Flujo = FlujoDevolucion.Negativo,
                        Origen = registro.Origen,
                        Proceso = ProcesoDevolucion.Descripcion,
                        Status = StatusDevolucion.Pendiente,
                        ModificadoPor = 0
                    });
                }
                else
                {
                    devoluciones.Add(new Devolucion
                    {
                        Id = 0,
                        IdGasto = registro.Id,
                        Importe = facturado,
                        IdMetodoPago = registro.Idmetodopago,
                        Flujo = FlujoDevolucion.Negativo,
                        Origen = registro.Origen,
                        Proceso = ProcesoDevolucion.Descripcion,
                        Status = StatusDevolucion.Pendiente,
                        ModificadoPor = 0
                    });
                }

                return devoluciones;
            }

            // From here on, billed amounts are recorded as an advance (Anticipo) and not as a
            // description entry. The balance line further down still subtracts them.
            if (facturado > 0)
            {
                if (registro.Idmetodopago == 0)
                {
                    devoluciones.Add(new Devolucion
                    {
                        Id = 0,
                        IdGasto = registro.Id,
                        Importe = facturado,
                        IdMetodoPago = 1,
                        Flujo = FlujoDevolucion.Negativo,
                        Origen = registro.Origen,
                        Proceso = ProcesoDevolucion.Anticipo,
                        Status = StatusDevolucion.Pendiente,
                        ModificadoPor = 0
                    });
                }
                else
                {
                    devoluciones.Add(new Devolucion
                    {
                        Id = 0,
                        IdGasto = registro.Id,
                        Importe = facturado,
                        IdMetodoPago = registro.Idmetodopago,
                        Flujo = FlujoDevolucion.Negativo,
                        Origen = registro.Origen,
                        Proceso = ProcesoDevolucion.Anticipo,
                        Status = StatusDevolucion.Pendiente,
                        ModificadoPor = 0
                    });
                }
            }


            // Whatever remains after subtracting both billed and unbilled amounts from what was
            // received becomes a balance line. Example: received 1000, unbilled 300, billed 500
            // gives 200, a positive flow created already Autorizado. Received 500 against 800
            // spent gives -300, a negative flow left Pendiente until the expense is authorized.
            decimal devolver = (registro.Recibido - noFacturado - facturado);

            // Differences of a cent or less produce no balance line, so rounding leftovers are not
            // turned into payments.
            if (Math.Abs(devolver) > 0.01M)
            {
                if (registro.Idmetodopago == 0)
                {
                    devoluciones.Add(new Devolucion
                    {
                        Id = 0,
                        IdGasto = registro.Id,
                        Importe = devolver,
                        IdMetodoPago = 1,
                        Flujo = (devolver < 0) ? FlujoDevolucion.Negativo : FlujoDevolucion.Positivo,
                        Origen = registro.Origen,
                        Proceso = ProcesoDevolucion.Descripcion,
                        Status = (devolver < 0) ? StatusDevolucion.Pendiente : StatusDevolucion.Autorizado,
                        ModificadoPor = 0
                    });
                }
                else
                {
                    devoluciones.Add(new Devolucion
                    {
                        Id = 0,
                        IdGasto = registro.Id,
                        Importe = devolver,
                        IdMetodoPago = registro.Idmetodopago,
                        Flujo = (devolver < 0) ? FlujoDevolucion.Negativo : FlujoDevolucion.Positivo,
                        Origen = registro.Origen,
                        Proceso = ProcesoDevolucion.Descripcion,
                        Status = (devolver < 0) ? StatusDevolucion.Pendiente : StatusDevolucion.Autorizado,
                        ModificadoPor = 0
                    });
                }
            }

            return devoluciones;
        }

        /// <summary>
        /// Aplica o cancela pago de un registro de devolución.
        /// </summary>
        /// <param name="idDevolucion">Identificador de pago a aplicar.</param>
        /// <param name="idMetodo">Método de pago con el que se aplicará.</param>
        /// <param name="importe">Importe a aplicar</param>
        /// <param name="cheque">Cheque a relacionar, si aplica.</param>
        /// <returns>Instancia de los resultados obtenidos.</returns>
        public static Devolucion AplicarDevolucion(uint idDevolucion, uint idMetodo, decimal importe, ChequeGasto cheque)
        {
            // The permission check returns the id of the acting user, which is then recorded on
            // every modified row.
            uint idUsuario = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_APLICAR_PAGOS);

            using (var etransaccion = new TransactionWrapper(Globales.ConnectionString))
            {
                var conexion = etransaccion.Connection;
                var transaccion = etransaccion.Transaction;

                var devolucion = DAGastos.ObtenerDevolucionPorId(idDevolucion, conexion);

                if (devolucion == null) throw new TelnotraException(Properties.Resources.DevolucionNoValida);
                // Applying an entry twice is harmless: an entry already applied is returned
                // unchanged, without a permission-free shortcut, since the permission check runs
                // first.
                if (devolucion.Status == StatusDevolucion.Aplicado) return devolucion;
                if (devolucion.Status == StatusDevolucion.Cancelado)
                    throw new TelnotraException(Properties.Resources.DevolucionCancelada);
                if (devolucion.Status != StatusDevolucion.Autorizado && devolucion.Status != StatusDevolucion.EnPausa)
                    throw new TelnotraException(Properties.Resources.DevolucionNoStatusValido);

                var gasto = DAGastos.ObtenerGastoPorId(devolucion.IdGasto, conexion);

                if (gasto == null) throw new TelnotraException(Properties.Resources.GastoNoValido);
                if (gasto.Status != StatusGasto.Autorizado && gasto.Status != StatusGasto.ADevolver)
                    throw new TelnotraException(Properties.Resources.GastoNoStatusValido, gasto.Status);

                var metodoPago = DAMetodosPago.Obtener(idMetodo, conexion);

                if (metodoPago == null) throw new TelnotraException(Properties.Resources.MetodoPagoNoValido);

                // Cheque methods require a bank and a folio. The cheque is saved in the same
                // transaction before the payment, so both commit or neither does.
                if (metodoPago.EsCheque == Logical.Si)
                {
                    if (cheque == null || cheque.IdBanco < 1 || string.IsNullOrWhiteSpace(cheque.Folio))
                        throw new TelnotraException(Properties.Resources.ChequeInformacionNoValida);

                    cheque.IdDevolucion = devolucion.Id;
                    cheque.ModificadoPor = idUsuario;

                    if (!DAGastos.GuardarChequeGasto(cheque, conexion, transaccion))
                        throw new TelnotraException(Properties.Resources.ChequeNoGuardado);
                }

                Devolucion devolucionNueva = null;

                // A partial payment splits the entry. The given amount is applied, and a new entry
                // copying flow, process and status carries the rest. Example: an entry of 500 paid
                // with 200 leaves a new entry of 300. Any amount whose absolute value reaches the
                // entry's is capped to the full entry.
                if (importe != devolucion.Importe)
                {
                    if (Math.Abs(importe) >= Math.Abs(devolucion.Importe))
                        importe = devolucion.Importe;
                    else
                    {
                        // Guardar valor restante.
                        devolucionNueva = new Devolucion
                        {
                            Id = 0,
                            IdGasto = gasto.Id,
                            Importe = (devolucion.Importe - importe),
                            IdMetodoPago = devolucion.IdMetodoPago,
                            Flujo = devolucion.Flujo,
                            Proceso = devolucion.Proceso,
                            Status = devolucion.Status,
                            ModificadoPor = idUsuario
                        };
                    }
                }

                var devolucionAplicada = DAGastos.AplicarDevolucion(devolucion.Id, importe, metodoPago.Id, idUsuario,
                    conexion, transaccion);

                if (devolucionAplicada == null)
                    throw new TelnotraException(Properties.Resources.DevolucionNoAplicada);

                // If the data layer did not end in Aplicado, the method returns null before
                // Commit. Disposing the wrapper then leaves the cheque and any split uncommitted.
                if (devolucionAplicada.Status != StatusDevolucion.Aplicado)
                    return null;

                // The remainder entry is saved only after the payment is confirmed, so a failed
                // payment never leaves an orphan remainder.
                if (devolucionNueva != null)
                    if (!DAGastos.GuardarDevolucion(devolucionNueva, conexion, transaccion))
                        throw new TelnotraException(Properties.Resources.DevolucionNoGuardada);

                var devoluciones = DAGastos.ObtenerDevolucionesPorGasto(gasto.Id, conexion);

                // Only expenses in the Expense process close automatically. The expense becomes
                // Procesado once every entry is either applied or cancelled.
                if (gasto.Proceso == ProcesoGasto.Expense)
                {
                    if (!devoluciones.Exists(d => d.Status != StatusDevolucion.Aplicado && d.Status != StatusDevolucion.Cancelado))
                    {
                        gasto.Status = StatusGasto.Procesado;
                        gasto.ModificadoPor = idUsuario;
                        if (!DAGastos.GuardarGasto(gasto, conexion, transaccion))
                            throw new TelnotraException("Ocurrió un error al procesar el registro actual.");
                    }
                }

                etransaccion.Commit();

                return devolucionAplicada;
            }
        }

        /// <summary>
        /// Cancela la aplicación de pago de la devolución especificada.
        /// </summary>
        /// <param name="id">Identificador de la devolución a quitar la aplicación.</param>
        /// <returns>Instancia del registro con los nuevos valores.</returns>
        public static Devolucion DesaplicarDevolucion(uint id)
        {
            uint idUsuario = Privilegios.ValidarPermiso(Privilegios.PERMISO_CAJA_CANCELAR_PAGOS);
            var devolucion = DAGastos.ObtenerDevolucionPorId(id);

            if (devolucion == null) throw new TelnotraException(Properties.Resources.DevolucionNoValida);
            if (devolucion.Status != StatusDevolucion.Aplicado)
                throw new TelnotraException(Properties.Resources.DevolucionNoStatusValido);

            var gasto = DAGastos.ObtenerGastoPorId(devolucion.IdGasto);
            if (gasto == null) throw new TelnotraException(Properties.Resources.GastoNoValido);
            if (gasto.Status != StatusGasto.Autorizado && gasto.Status != StatusGasto.ADevolver && gasto.Status != StatusGasto.Procesado)
                throw new TelnotraException(Properties.Resources.GastoNoStatusValido, gasto.Status);

            Devolucion nuevaDevolucion = null;

            using (var etransaccion = new TransactionWrapper(Globales.ConnectionString))
            {
                var conexion = etransaccion.Connection;
                var transaccion = etransaccion.Transaction;

                // If the data layer refuses, the method returns null without committing.
                if (!DAGastos.DesaplicarDevolucion(devolucion.Id, idUsuario,
                    conexion, transaccion)) return nuevaDevolucion;

                var metodoPago = DAMetodosPago.Obtener(devolucion.IdMetodoPago, conexion);

                // Reversing a cheque payment also removes the cheque tied to this entry, inside
                // the same transaction.
                if (metodoPago.EsCheque == Logical.Si)
                    DAGastos.EliminarChequeGasto(devolucion.Id, idUsuario, conexion, transaccion);

                // Reopens an Expense-process expense that had been closed as Procesado so that the
                // entry can be paid again.
                if (gasto.Proceso == ProcesoGasto.Expense &&
                    gasto.Status == StatusGasto.Procesado)
                {
                    gasto.Status = StatusGasto.ADevolver;
                    gasto.ModificadoPor = idUsuario;
                    if (!DAGastos.GuardarGasto(gasto, conexion, transaccion))
                        throw new TelnotraException("Ocurrió un error al procesar el registro actual.");
                }

                nuevaDevolucion = DAGastos.ObtenerDevolucionPorId(devolucion.Id, conexion);

                etransaccion.Commit();
            }

            return nuevaDevolucion;
        }
    }
}
