using System;
using System.Collections.Generic;
using System.Data.Common;
using Zeion.Data;
using Zeion.Data.Commands;
using Zeion.Data.Wrappers;

using Evlatia.Entities;
using Evlatia.DataLibrary.Caja;
using Evlatia.DataLibrary.Common;
using Evlatia.DataLibrary.Compras;
using Evlatia.DataLibrary.Configuration;
using Evlatia.DataLibrary.Instalaciones;

namespace Evlatia.DataLibrary.Data
{
    /// <summary>
    /// Static data-access methods for gastos and their comprobaciones, prorrateos, refunds,
    /// cheques, installations and cost centers. Each method maps its arguments to named parameters
    /// of a stored-procedure command taken from CommandsHelper. Connection or transaction handling
    /// goes through the Zeion wrappers, so a caller can pass its own connection or transaction to
    /// group several calls.
    /// </summary>
    public class DAGastos
    {
        #region Gastos

        /// <summary>
        /// Permite obtener un gasto de la BD a partir de su id
        /// </summary>
        /// <param name="id">identificador del gasto</param>
        /// <param name="conexion">conexión que se desea utilizar para la operación</param>
        public static Gasto ObtenerGastoPorId(uint id, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Gastos.ObtenerPorId");
            cmd["P_Id"] = id;

            // When conexion is null the wrapper opens its own connection from
            // Globales.ConnectionString. A supplied connection lets this read join the caller's
            // session.
            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, cmd))
                if (reader.Read()) return new Gasto(reader);
            return null;
        }

        /// <summary>
        /// Permite obtener un gasto de la BD a partir de su id
        /// </summary>
        /// <param name="registro">Objeto que se desea obtener</param>
        /// <param name="conexion">conexión que se desea utilizar para la operación</param>
        public static bool ObtenerGastoPorId(Gasto registro, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Gastos.ObtenerPorId");
            cmd["P_Id"] = registro.Id;

            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, cmd))
                if (reader.Read())
                {
                    registro.Extract(reader);
                    return true;
                }
            return false;
        }

        /// <summary>
        /// Permite obtener los gastos de la BD a partir de los filtros especificados
        /// </summary>
        /// <param name="conexion">conexión que se desea utilizar para la operación</param>
        public static GastosComprobante ObtenerGastos(DateTime fechaInicial, DateTime fechaFinal, uint idAutoriza = 0, uint idSede = 0,
            uint idUsuario = 0, uint folioInicial = 0, uint folioFinal = 0, OrigenRegistro origen = OrigenRegistro.Todos,
            StatusGasto status = StatusGasto.Todos, uint pagina = 0, uint registros = 0, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Gastos.ObtenerUltimate");
            cmd["P_FechaInicial"] = fechaInicial;
            cmd["P_FechaFinal"] = fechaFinal;
            cmd["P_IdAutoriza"] = idAutoriza;
            cmd["P_IdSede"] = idSede;
            cmd["P_IdUsuario"] = idUsuario;
            cmd["P_FolioInicial"] = folioInicial;
            cmd["P_FolioFinal"] = folioFinal;
            cmd["P_CveOrigen"] = OrigenRegistroHelper.ToString(origen);
            cmd["P_CveStatus"] = StatusGastoHelper.ToString(status);
            // Page and row count default to 0. How 0 is interpreted (for example, no paging) is
            // decided by the stored procedure.
            cmd["P_Pagina"] = pagina;
            cmd["P_Registros"] = registros;

            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, cmd))
                return new GastosComprobante(reader);
        }

        /// <summary>
        /// Same query shape as ObtenerGastos, plus an operation type, a refund process and the
        /// payment status of the refunds. There is no user filter in this variant.
        /// </summary>
        public static GastosComprobante ObtenerGastosPorProcesoStatusPagos(TipoOperacion operacion, DateTime fechaInicial, DateTime fechaFinal,
            uint idAutoriza = 0, uint idSede = 0, uint folioInicial = 0, uint folioFinal = 0, OrigenRegistro origen = OrigenRegistro.Todos,
            StatusGasto status = StatusGasto.Todos, ProcesoDevolucion proceso = ProcesoDevolucion.Todos,
            StatusDevolucion statusDevolucion = StatusDevolucion.Parcial | StatusDevolucion.Pendiente,
            uint pagina = 0, uint registros = 0, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Gastos.ObtenerPorProcesoStatusPagosUltimate");
            cmd["P_FechaInicial"] = fechaInicial;
            cmd["P_FechaFinal"] = fechaFinal;
            cmd["P_IdAutoriza"] = idAutoriza;
            cmd["P_IdSede"] = idSede;
            cmd["P_FolioInicial"] = folioInicial;
            cmd["P_FolioFinal"] = folioFinal;
            cmd["P_CveOperacion"] = TipoOperacionHelper.ToString(operacion);
            cmd["P_CveOrigen"] = OrigenRegistroHelper.ToString(origen);
            cmd["P_CveStatus"] = StatusGastoHelper.ToString(status);
            cmd["P_CveProceso"] = ProcesoDevolucionHelper.ToString(proceso);
            cmd["P_CveStatusPago"] = StatusDevolucionHelper.ToString(statusDevolucion);
            cmd["P_Pagina"] = pagina;
            cmd["P_Registros"] = registros;

            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, cmd))
                return new GastosComprobante(reader);
        }

        #endregion

        #region Comprobaciones

        /// <summary>
        /// Permite obtener una comprobacion de la BD a partir de su id
        /// </summary>
        /// <param name="id">identificador de la comprobacion</param>
        /// <param name="conexion">conexión que se desea utilizar para la operación</param>
        public static Comprobacion ObtenerComprobacionPorId(uint id, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobaciones.ObtenerPorId");
            cmd["P_Id"] = id;

            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, cmd))
                if (reader.Read()) return new Comprobacion(reader);
            return null;
        }

        /// <summary>
        /// Permite obtener una comprobacion de la BD a partir de su id
        /// </summary>
        /// <param name="registro">Objeto que se desea obtener</param>
        /// <param name="conexion">conexión que se desea utilizar para la operación</param>
        public static bool ObtenerComprobacionPorId(Comprobacion registro, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobaciones.ObtenerPorId");
            cmd["P_Id"] = registro.Id;

            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, cmd))
                if (reader.Read())
                {
                    registro.Extract(reader);
                    return true;
                }
            return false;
        }

        /// <summary>
        /// Permite obtener las comprobaciones de un gasto
        /// </summary>
        /// <param name="idGasto">identificador del gasto</param>
        /// <param name="idConcepto">identificador del concepto</param>
        /// <param name="cantidad">valor en lógico que indica si se quiere obtener información sobre la cantidad</param>
        /// <param name="descripcion">valor en categórico que indica si se quiere obtener información sobre la descripción</param>
        /// <param name="origen">origen de las comprobaciones que se quieren recuperar</param>
        /// <param name="tipo">tipo de las comprobaciones que se quieren recuperar</param>
        /// <param name="status">status de las comprobaciones que se quieren recuperar</param>
        /// <param name="conexion">conexión que se desea utilizar para la operación</param>
        public static Comprobaciones ObtenerComprobaciones(uint idGasto, uint idConcepto, uint cantidad, uint descripcion,
            OrigenRegistro origen = OrigenRegistro.Todos, TipoGasto tipo = TipoGasto.Todos, Status status = Status.Todos,
            uint pagina = 0, uint registros = 0, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobaciones.Obtener");
            cmd["P_IdGasto"] = idGasto;
            // The cantidad and descripcion arguments go to the procedure as plain unsigned values,
            // together with the concept id.
            cmd["P_IdConcepto"] = idConcepto;
            cmd["P_Cantidad"] = cantidad;
            cmd["P_Descripcion"] = descripcion;
            cmd["P_CveOrigen"] = OrigenRegistroHelper.ToString(origen);
            cmd["P_CveTipo"] = TipoGastoHelper.ToString(tipo);
            cmd["P_CveStatus"] = StatusHelper.ToString(status);
            cmd["P_Pagina"] = pagina;
            cmd["P_Registros"] = registros;

            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, cmd))
                return new Comprobaciones(reader);
        }

        /// <summary>
        /// Permite obtener las comprobaciones de un gasto
        /// </summary>
        /// <param name="idGasto">identificador del gasto</param>
        /// <param name="conexion">conexión que se desea utilizar para la operación</param>
        public static Comprobaciones ObtenerComprobacionesPorGasto(uint idGasto, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobaciones.ObtenerPorGasto");
            cmd["P_IdGasto"] = idGasto;

            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, cmd))
                return new Comprobaciones(reader);
        }

        /// <summary>
        /// Permite obtener las comprobaciones de una factura
        /// </summary>
        /// <param name="idFactura">identificador de la factura</param>
        /// <param name="conexion">conexión que se desea utilizar para la operación</param>
        public static Comprobaciones ObtenerComprobacionesPorFactura(uint idFactura, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobaciones.ObtenerPorFactura");
            cmd["P_Idfactura"] = idFactura;

            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, cmd))
                return new Comprobaciones(reader);
        }

        /// <summary>
        /// Permite obtener las facturas asignadas a un gasto
        /// </summary>
        /// <param name="idGasto">identificador del gasto</param>
        /// <param name="conexion">conexión que se desea utilizar para la operación</param>
        public static ComprobantesProveedor ObtenerFacturasAsignadasPorGasto(uint idGasto, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Gastos.ObtenerFacturasAsignadasPorGasto");
            cmd["P_IdGasto"] = idGasto;

            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, cmd))
                return new ComprobantesProveedor(reader);
        }

        /// <summary>
        /// Permite validar si la factura cuenta con algún gasto asignado
        /// </summary>
        /// <param name="idFactura">identificador de la factura</param>
        /// <param name="conexion">conexión que se desea utilizar para la operación</param>
        public static bool VerificarFacturaAsignada(uint idFactura, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Gastos.VerificarFacturaAsignada");
            cmd["P_IdFactura"] = idFactura;

            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, cmd))
                if (reader.Read()) return true;
            return false;
        }

        /// <summary>
        /// Permite obtener un prorrateo por su id
        /// </summary>
        /// <param name="id">identificador del prorrateo a recuperar</param>
        /// <param name="conexion">conexión que se desea utilizar para la operación</param>
        public static Prorrateo ObtenerProrrateoPorId(uint id, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobaciones.ObtenerProrrateoPorId");
            cmd["P_Id"] = id;

            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, cmd))
                if (reader.Read()) return new Prorrateo(reader);
            return null;
        }

        /// <summary>
        /// Permite obtener un prorrateo por su id
        /// </summary>
        /// <param name="registro">Objeto que se desea obtener</param>
        /// <param name="conexion">conexión que se desea utilizar para la operación</param>
        public static bool ObtenerProrrateoPorId(Prorrateo registro, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobaciones.ObtenerProrrateoPorId");
            cmd["P_Id"] = registro.Id;

            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, cmd))
                if (reader.Read())
                {
                    registro.Extract(reader);
                    return true;
                }
            return false;
        }

        /// <summary>
        /// Permite obtener los prorrateos de una comprobación
        /// </summary>
        /// <param name="idComprobacion">identificador de la comprobacion</param>
        /// <param name="conexion">conexión que se desea utilizar para la operación</param>
        public static Prorrateos ObtenerProrrateosPorComprobacion(uint idComprobacion, Status status = Status.Activo, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobaciones.ObtenerProrrateoPorComprobacion");
            // The comprobación id is sent in the parameter the procedure names P_IdConcepto.
            cmd["P_IdConcepto"] = idComprobacion;
            cmd["P_CveStatus"] = StatusHelper.ToString(status);

            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, cmd))
                return new Prorrateos(reader);
        }

        #endregion

        #region Devoluciones

        /// <summary>
        /// Permite obtener una devolución por su id
        /// </summary>
        /// <param name="id">identificador de la devolución a recuperar</param>
        /// <param name="conexion">conexión que se desea utilizar para la operación</param>
        public static Devolucion ObtenerDevolucionPorId(uint id, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Devoluciones.ObtenerPorId");
            cmd["P_Id"] = id;

            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, cmd))
                if (reader.Read()) return new Devolucion(reader);
            return null;
        }

        /// <summary>
        /// Permite obtener una devolución por su id
        /// </summary>
        /// <param name="registro">Objeto que se desea obtener</param>
        /// <param name="conexion">conexión que se desea utilizar para la operación</param>
        public static bool ObtenerDevolucionPorId(Devolucion registro, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Devoluciones.ObtenerPorId");
            cmd["P_Id"] = registro.Id;

            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, cmd))
                if (reader.Read())
                {
                    registro.Extract(reader);
                    return true;
                }
            return false;
        }

        /// <summary>
        /// Permite obtener las devoluciones a partir del gasto
        /// </summary>
        /// <param name="idGasto">identificador interno del gasto</param>
        /// <param name="idMetodoPago">identificador del método de pago</param>
        /// <param name="origen">origen de las devoluciones a recuperar</param>
        /// <param name="flujo">flujo de las devoluciones a recuperar</param>
        /// <param name="proceso">proceso de las devoluciones a recuperar</param>
        /// <param name="status">status de la devolución</param>
        /// <param name="conexion">conexión que se desea utilizar para la operación</param>
        public static Devoluciones ObtenerDevoluciones(uint idGasto, uint idMetodoPago, OrigenRegistro origen, FlujoDevolucion flujo,
            ProcesoDevolucion proceso = ProcesoDevolucion.Todos, StatusDevolucion status = StatusDevolucion.Todos, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Devoluciones.Obtener");
            cmd["P_IdGasto"] = idGasto;
            cmd["P_IdMetodoPago"] = idMetodoPago;
            cmd["P_CveOrigen"] = OrigenRegistroHelper.ToString(origen);
            cmd["P_CveFlujo"] = FlujoDevolucionHelper.ToString(flujo);
            cmd["P_CveProceso"] = ProcesoDevolucionHelper.ToString(proceso);
            cmd["P_CveStatus"] = StatusDevolucionHelper.ToString(status);

            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, cmd))
                return new Devoluciones(reader);
        }

        /// <summary>
        /// Permite obtener las devoluciones a partir del gasto
        /// </summary>
        /// <param name="idGasto">identificador interno del gasto</param>
        /// <param name="conexion">conexión que se desea utilizar para la operación</param>
        public static Devoluciones ObtenerDevolucionesPorGasto(uint idGasto, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Devoluciones.ObtenerPorGasto");
            cmd["P_IdGasto"] = idGasto;

            // The collection is created before the query so the caller always receives a non-null
            // instance, even when the gasto has no refunds.
            Devoluciones devoluciones = new Devoluciones();

            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                // The reader is disposed before the loop starts. Further commands can then run on
                // the same connection without an open data reader in the way.
                using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, cmd))
                    devoluciones.Extract(reader);

                // An empty result skips the method-of-payment pass entirely, and an empty
                // collection is returned rather than null.
                if (devoluciones.Count > 0)
                {
                    uint idMetodoPago;
                    MetodoPago metodoPago;
                    // Cache keyed by payment method id, local to this call. Each distinct method
                    // is read from the database once per call. For example, five refunds that
                    // share two methods cause two lookups rather than five.
                    Dictionary<uint, MetodoPago> cacheMetodosPago = new Dictionary<uint, MetodoPago>();

                    foreach (Devolucion registro in devoluciones)
                    {
                        idMetodoPago = registro.IdMetodoPago;

                        if (!cacheMetodosPago.ContainsKey(idMetodoPago))
                        {
                            // The lookup reuses the wrapper's connection, so every
                            // method-of-payment read runs on the same connection as the refund
                            // query, after that reader has been disposed.
                            metodoPago = DAMetodosPago.Obtener(idMetodoPago, wrapper.Connection);
                            cacheMetodosPago.Add(idMetodoPago, metodoPago);
                        }
                        else
                        {
                            metodoPago = cacheMetodosPago[idMetodoPago];
                        }

                        // Only refunds whose payment method is flagged as a cheque get their
                        // cheque loaded. For every other refund the Cheque property keeps whatever
                        // value the entity gave it when it was built from the reader.
                        if (metodoPago.EsCheque == Logical.Si)
                            registro.Cheque = DAGastos.ObtenerChequeGastoPorDevolucion(registro.Id, wrapper.Connection);
                    }
                }
            }

            return devoluciones;
        }

        #endregion

        #region ChequesGasto

        /// <summary>
        /// Permite obtener un cheque de gasto
        /// </summary>
        /// <param name="id">Id del cheque</param>
        /// <param name="conexion">conexión que se desea utilizar para la operación</param>
        public static ChequeGasto ObtenerChequeGastoPorId(uint id, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("ChequesGasto.ObtenerPorId");
            cmd["P_Id"] = id;

            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, cmd))
                if (reader.Read()) return new ChequeGasto(reader);
            return null;
        }

        /// <summary>
        /// Permite obtener un cheque de gasto
        /// </summary>
        /// <param name="registro">Objeto que se desea obtener</param>
        /// <param name="conexion">conexión que se desea utilizar para la operación</param>
        public static bool ObtenerChequeGastoPorId(ChequeGasto registro, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("ChequesGasto.ObtenerPorId");
            cmd["P_Id"] = registro.Id;

            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, cmd))
                if (reader.Read())
                {
                    registro.Extract(reader);
                    return true;
                }
            return false;
        }

        /// <summary>
        /// Permite obtener un cheque de gasto
        /// </summary>
        /// <param name="idDevolucion">Id de la devolución</param>
        /// <param name="conexion">conexión que se desea utilizar para la operación</param>
        public static ChequeGasto ObtenerChequeGastoPorDevolucion(uint idDevolucion, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("ChequesGasto.ObtenerPorDevolucion");
            // At most one cheque per refund is returned. Only the first row is read.
            cmd["P_IdDevolucion"] = idDevolucion;

            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, cmd))
                if (reader.Read()) return new ChequeGasto(reader);
            return null;
        }

        /// <summary>
        /// Permite obtener un cheque de gasto
        /// </summary>
        /// <param name="idBanco">Id del banco</param>
        /// <param name="folio">Folio del cheque</param>
        /// <param name="conexion">conexión que se desea utilizar para la operación</param>
        public static ChequeGasto ObtenerChequeGastoPorFolio(uint idBanco, string folio, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("ChequesGasto.ObtenerPorFolio");
            cmd["P_IdBanco"] = idBanco;
            // The cheque is looked up by the bank and folio pair. The first matching row is
            // returned, or null when there is none.
            cmd["P_Folio"] = folio;

            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, cmd))
                if (reader.Read()) return new ChequeGasto(reader);
            return null;
        }

        /// <summary>
        /// Permite obtener los cheques de un gasto
        /// </summary>
        /// <param name="idGasto">Id del gasto</param>
        /// <param name="conexion">conexión que se desea utilizar para la operación</param>
        public static ChequesGasto ObtenerChequesGastoPorGasto(uint idGasto, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("ChequesGasto.ObtenerPorGasto");
            cmd["P_IdGasto"] = idGasto;

            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, cmd))
                return new ChequesGasto(reader);
        }

        /// <summary>
        /// Permite obtener cheques de gasto
        /// </summary>
        /// <param name="idDevolucion">Id de la devolución</param>
        /// <param name="idBanco">Id del banco</param>
        /// <param name="status">Valor categórico del estado de los cheques a recuperar</param>
        /// <param name="fechaInicial">Fecha inicial para filtado</param>
        /// <param name="fechaFinal">Fecha final para filtado</param>
        /// <param name="conexion">conexión que se desea utilizar para la operación</param>
        public static ChequesGasto ObtenerChequesGasto(uint idDevolucion, uint idBanco, DateTime fechaInicial, DateTime fechaFinal,
            Status status = Status.Activo, uint pagina = 0, uint registros = 0, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("ChequesGasto.Obtener");
            cmd["P_IdDevolucion"] = idDevolucion;
            cmd["P_IdBanco"] = idBanco;
            cmd["P_FechaInicial"] = fechaInicial;
            cmd["P_FechaFinal"] = fechaFinal;
            // Defaults to active cheques. Dates bound the search, and paging follows the same 0
            // defaults as the other lists.
            cmd["P_CveStatus"] = StatusHelper.ToString(status);
            cmd["P_Pagina"] = pagina;
            cmd["P_Registros"] = registros;

            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, cmd))
                return new ChequesGasto(reader);
        }

        #endregion

        #region Instalaciones

        /// <summary>
        /// Permite obtener las instalaciones asignadas a un gasto
        /// </summary>
        /// <param name="idGasto">Id del gasto</param>
        /// <param name="conexion">conexión que se desea utilizar para la operación</param>
        public static Evlatia.Entities.Instalaciones ObtenerInstalacionesPorGasto(uint idGasto, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Gastos.ObtenerInstalaciones");
            cmd["P_IdGasto"] = idGasto;

            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, cmd))
                return new Evlatia.Entities.Instalaciones(reader);
        }

        /// <summary>
        /// Permite validar si la instalación se encuentra asignada
        /// </summary>
        /// <param name="id">identificador de la instalación</param>
        /// <param name="conexion">conexión que se desea utilizar para la operación</param>
        public static bool InstalacionAsignada(uint id, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Gastos.ValidarInstalacionAsignada");
            cmd["P_Id"] = id;

            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, cmd))
                return reader.Read();
        }

        /// <summary>
        /// Permite validar si el gasto tiene el listado de instalaciones
        /// </summary>
        /// <param name="idGasto">identificador del gasto</param>
        /// <param name="conexion">conexión que se desea utilizar para la operación</param>
        public static bool TieneInstalaciones(uint idGasto, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Gastos.TieneInstalaciones");
            cmd["P_IdGasto"] = idGasto;

            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            {
                object cuenta = SqlHelper.ExecuteScalar(wrapper, cmd);
                // The scalar is converted with Convert.ToInt32, so a NULL result counts as 0 and
                // the method returns false. Any positive count means the gasto has installations.
                return (Convert.ToInt32(cuenta) > 0);
            }
        }

        #endregion

        #region Centros de Costos

        /// <summary>
        /// Permite recuperar los datos de un elemento de tipo centro de costos a partir del id
        /// </summary>
        /// <param name="id">identificador del centro de costos</param>
        /// <param name="conexion">conexión que se desea utilizar para la operación</param>
        public static CentroCostos ObtenerCentroPorId(uint id, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("CentrosCostos.ObtenerPorId");
            cmd["P_Id"] = id;

            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, cmd))
                if (reader.Read()) return new CentroCostos(reader);
            return null;
        }

        /// <summary>
        /// Permite recuperar los datos de un elemento de tipo centro de costos a partir del id
        /// </summary>
        /// <param name="registro">objeto que se desea extraer</param>
        /// <param name="conexion">conexión que se desea utilizar para la operación</param>
        public static bool ObtenerCentroPorId(CentroCostos registro, DbConnection conexion = null)
        {
            Command cmd = CommandsHelper.GetCommand("CentrosCostos.ObtenerPorId");
            cmd["P_Id"] = registro.Id;

            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, cmd))
                if (reader.Read())
                {
                    registro.Extract(reader);
                    return true;
                }
            return false;
        }

        /// <summary>
        /// Permite recuperar los datos de uno o varios elementos de tipo centro de costos a partir de otros valores
        /// </summary>
        /// <param name="nivel">nivel que se desea filtrar</param>
        /// <param name="codigo">codigo que se desea filtrar</param>
        /// <param name="nombre">nombre que se desea filtrar</param>
        /// <param name="efecto">efecto que se desea filtrar</param>
        /// <param name="digitoAgrupador">digito agrupador que se desea filtrar</param>
        /// <param name="edoFinanciero">estado financiero que se desea filtrar</param>
        /// <param name="moneda">moneda que se desea filtrar</param>
        /// <param name="rubroNIF">rubro que se desea filtrar</param>
        /// <param name="agrupadorSAT">agrupador SAT que se desea filtrar</param>
        /// <param name="afectable">si es afectable</param>
        /// <param name="status">status que se desea filtrar</param>
        /// <param name="pagina">pagina que se desea listar</param>
        /// <param name="registros">registros por pagina que se desean listar</param>
        /// <param name="conexion">conexión que se desea utilizar para la operación</param>
        public static CentrosCostos ObtenerCentrosCostos(uint nivel, string codigo, string nombre, string efecto, uint digitoAgrupador,
            string edoFinanciero, string moneda, uint rubroNIF, string agrupadorSAT, Logical afectable = Logical.Ignorar,
            Status status = Status.Activo, uint pagina = 0, uint registros = 0, DbConnection conexion = null)
        {
            // Text filters are sent as given. How null or empty strings are treated is up to the
            // procedure.
            Command cmd = CommandsHelper.GetCommand("CentrosCostos.Obtener");
            cmd["P_Nivel"] = nivel;
            cmd["P_Codigo"] = codigo;
            cmd["P_Nombre"] = nombre;
            cmd["P_Efecto"] = efecto;
            cmd["P_DigitoAgrupador"] = digitoAgrupador;
            cmd["P_EdoFinanciero"] = edoFinanciero;
            cmd["P_Moneda"] = moneda;
            cmd["P_RubroNIF"] = rubroNIF;
            cmd["P_AgrupadorSAT"] = agrupadorSAT;
            cmd["P_CveAfectable"] = LogicalHelper.ToString(afectable);
            cmd["P_CveStatus"] = StatusHelper.ToString(status);
            cmd["P_Pagina"] = pagina;
            cmd["P_Registros"] = registros;

            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, cmd))
                return new CentrosCostos(reader);
        }

        /// <summary>
        /// Permite obtener los centros de costos asignados a un usuario
        /// </summary>
        /// <param name="idPersonal">identificador del personal para obtener los centros</param>
        /// <param name="conexion">conexión que se desea utilizar para la operación</param>
        public static CentrosCostos ObtenerCentrosPorIdPersonal(uint idPersonal, DbConnection conexion = null)
        {
            // Returns every cost center assigned to the given staff member, possibly an empty
            // collection.
            Command cmd = CommandsHelper.GetCommand("CentrosCostos.ObtenerPorIdPersonal");
            cmd["P_IdPersonal"] = idPersonal;

            using (ConnectionWrapper wrapper = new ConnectionWrapper(Globales.ConnectionString, conexion))
            using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, cmd))
                return new CentrosCostos(reader);
        }

        #endregion

        #region Setters

        #region Gastos

        /// <summary>
        /// Permite guardar la información de un gasto en la BD
        /// </summary>
        /// <param name="id">identificador del gasto</param>
        /// <param name="fechaInicio">fecha inicio del gasto</param>
        /// <param name="fechaFin">fecha fin del gasto</param>
        /// <param name="motivo">motivo del gasto</param>
        /// <param name="comentario">comentario del gasto</param>
        /// <param name="recibido">recibido del gasto</param>
        /// <param name="diferencia">diferencia</param>
        /// <param name="idAutoriza">id de la persona que autoriza</param>
        /// <param name="idSede">id de la sede que solicita</param>
        /// <param name="origen">valor categórico desde donde se realizó el gasto</param>
        /// <param name="status">valor categórico</param>
        /// <param name="idUsuario">usuario que realiza la operación</param>
        /// <param name="conexion">conexión con la BD</param>
        /// <param name="transaccion">transacción a la cual corresponde la ejecución del comando</param>
        public static Gasto GuardarGasto(uint id, DateTime fechaInicio, DateTime fechaFin, string motivo, string comentario,
            decimal recibido, decimal diferencia, uint idAutoriza, uint idSede, OrigenRegistro origen, StatusGasto status,
            ProcesoGasto proceso, ClasificacionGasto clasificacion, uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Gastos.Guardar");
            cmd["P_Id"] = id;
            cmd["P_FechaInicio"] = fechaInicio;
            cmd["P_FechaFin"] = fechaFin;
            cmd["P_Motivo"] = motivo;
            cmd["P_Comentario"] = comentario;
            cmd["P_Recibido"] = recibido;
            cmd["P_Diferencia"] = diferencia;
            cmd["P_IdAutoriza"] = idAutoriza;
            cmd["P_IdSede"] = idSede;
            cmd["P_CveOrigen"] = OrigenRegistroHelper.ToString(origen);
            cmd["P_CveStatus"] = StatusGastoHelper.ToString(status);
            cmd["P_CveProceso"] = ProcesoGastoHelper.ToString(proceso);
            cmd["P_CveClasificacion"] = ClasificacionGastoHelper.ToString(clasificacion);
            cmd["P_IdUsuario"] = idUsuario;

            // The auto-commit wrapper runs the command inside a transaction. A supplied
            // transaction lets the save take part in the caller's unit of work.
            using (AutoCommitTransactionWrapper wrapper = new AutoCommitTransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                // The command's output parameter P_Id carries the stored id. For an insert (id 0)
                // it is the new key. A result of 0 means nothing was saved, and the method then
                // returns null instead of re-reading.
                id = cmd.GetUInt(wrapper, "P_Id");
                if (id != 0)
                    return ObtenerGastoPorId(id, wrapper.Connection);
            }
            return null;
        }

        /// <summary>
        /// Permite guardar la información de un gasto en la BD
        /// </summary>
        /// <param name="registro">gasto que se desea guardar</param>
        /// <param name="conexion">conexión con la BD</param>
        /// <param name="transaccion">transacción a la cual corresponde la ejecución del comando</param>
        public static bool GuardarGasto(Gasto registro, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Gastos.Guardar");
            cmd["P_Id"] = registro.Id;
            cmd["P_FechaInicio"] = registro.FechaInicio;
            cmd["P_FechaFin"] = registro.FechaFin;
            cmd["P_Motivo"] = registro.Motivo;
            cmd["P_Comentario"] = registro.Comentario;
            cmd["P_Recibido"] = registro.Recibido;
            cmd["P_Diferencia"] = registro.Diferencia;
            cmd["P_IdAutoriza"] = registro.IdAutoriza;
            cmd["P_IdSede"] = registro.IdSede;
            cmd["P_CveOrigen"] = OrigenRegistroHelper.ToString(registro.Origen);
            cmd["P_CveStatus"] = StatusGastoHelper.ToString(registro.Status);
            cmd["P_CveProceso"] = ProcesoGastoHelper.ToString(registro.Proceso);
            cmd["P_CveClasificacion"] = ClasificacionGastoHelper.ToString(registro.Clasificacion);
            cmd["P_IdUsuario"] = registro.ModificadoPor;
            // These beneficiary and payment fields are sent only by the entity overload. The
            // positional overload above never sets them.
            cmd["P_Beneficiario"] = registro.Beneficiario;
            cmd["P_Numcuenta"] = registro.Numcuenta;
            cmd["P_Idbancobene"] = registro.Idbancobene;
            cmd["P_Idmetodopago"] = registro.Idmetodopago;

            using (AutoCommitTransactionWrapper wrapper = new AutoCommitTransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                // The record's Id is overwritten with the output value before the check. If the
                // save yields 0, the caller's object is left with Id 0.
                registro.Id = cmd.GetUInt(wrapper, "P_Id");
                if (registro.Id != 0)
                    return ObtenerGastoPorId(registro, wrapper.Connection);
            }

            return false;
        }

        #endregion

        #region Comprobaciones

        /// <summary>
        /// Permite guardar la información de una comprobacion en la BD
        /// </summary>
        /// <param name="id">identificador de la comprobacion</param>
        /// <param name="idGasto">id del gasto</param>
        /// <param name="idFactura">id de la factura</param>
        /// <param name="cantidad">cantidad del concepto a comprobar</param>
        /// <param name="descripcion">descripción del concepto a comprobar</param>
        /// <param name="valorUnitario">valor unitario del concepto a comprobar</param>
        /// <param name="descuento">descuento del concepto a comprobar</param>
        /// <param name="importe">importe del concepto a comprobar</param>
        /// <param name="origen">valor categórico desde donde se realizó la comprobacion</param>
        /// <param name="procesado">valor lógico que indica si la comprobacion ya fue procesada o no</param>
        /// <param name="status">valor categórico</param>
        /// <param name="idUsuario">usuario que realiza la operación</param>
        /// <param name="conexion">conexión con la BD</param>
        /// <param name="transaccion">transacción a la cual corresponde la ejecución del comando</param>
        public static Comprobacion GuardarComprobacion(uint id, uint idGasto, uint idFactura, decimal cantidad, string descripcion,
            decimal valorUnitario, decimal descuento, decimal importe, decimal impuestos, OrigenRegistro origen, TipoGasto tipo,
            Logical procesado, Status status, uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobaciones.Guardar");
            cmd["P_Id"] = id;
            cmd["P_IdGasto"] = idGasto;
            // A factura id of 0 is sent as a database NULL, so a comprobación can be saved without
            // an invoice link instead of pointing at id 0.
            cmd["P_IdFactura"] = idFactura > 0?(object)idFactura : System.Convert.DBNull;
            cmd["P_Cantidad"] = cantidad;
            cmd["P_Descripcion"] = descripcion;
            cmd["P_ValorUnitario"] = valorUnitario;
            cmd["P_Descuento"] = descuento;
            cmd["P_Importe"] = importe;
            cmd["P_Impuestos"] = impuestos;
            cmd["P_CveOrigen"] = OrigenRegistroHelper.ToString(origen);
            cmd["P_CveTipo"] = TipoGastoHelper.ToString(tipo);
            cmd["P_CveProcesado"] = LogicalHelper.ToString(procesado);
            cmd["P_CveStatus"] = StatusHelper.ToString(status);
            cmd["P_IdUsuario"] = idUsuario;

            using (AutoCommitTransactionWrapper wrapper = new AutoCommitTransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                // The output P_Id decides between reloading the saved comprobación and returning
                // null.
                id = cmd.GetUInt(wrapper, "P_Id");
                if (id != 0)
                    return ObtenerComprobacionPorId(id, wrapper.Connection);
            }
            return null;
        }

        /// <summary>
        /// Permite guardar la información de una comprobacion en la BD
        /// </summary>
        /// <param name="registro">comprobación que se desea guardar</param>
        /// <param name="conexion">conexión con la BD</param>
        /// <param name="transaccion">transacción a la cual corresponde la ejecución del comando</param>
        public static bool GuardarComprobacion(Comprobacion registro, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobaciones.Guardar");
            cmd["P_Id"] = registro.Id;
            cmd["P_IdGasto"] = registro.IdGasto;
            // Ids below 1, which for an unsigned value means exactly 0, are stored as NULL, the
            // same rule as the positional overload.
            cmd["P_Idfactura"] = registro.IdFactura < 1 ? System.Convert.DBNull : (object)registro.IdFactura;
            cmd["P_Cantidad"] = registro.Cantidad;
            cmd["P_Descripcion"] = registro.Descripcion;
            cmd["P_ValorUnitario"] = registro.ValorUnitario;
            cmd["P_Descuento"] = registro.Descuento;
            cmd["P_Importe"] = registro.Importe;
            cmd["P_Impuestos"] = registro.Impuestos;
            cmd["P_CveOrigen"] = OrigenRegistroHelper.ToString(registro.Origen);
            cmd["P_CveTipo"] = TipoGastoHelper.ToString(registro.Tipo);
            cmd["P_CveProcesado"] = LogicalHelper.ToString(registro.Procesado);
            cmd["P_CveStatus"] = StatusHelper.ToString(registro.Status);
            cmd["P_IdUsuario"] = registro.ModificadoPor;

            using (AutoCommitTransactionWrapper wrapper = new AutoCommitTransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                // The record's Id takes the output value. Zero makes the method return false
                // without a reload.
                registro.Id = cmd.GetUInt(wrapper, "P_Id");
                if (registro.Id != 0)
                    return ObtenerComprobacionPorId(registro, wrapper.Connection);
            }

            return false;
        }

        /// <summary>
        /// Permite aplicar una factura a la comprobación especificada
        /// </summary>
        /// <param name="id">identificador de la comprobacion</param>
        /// <param name="idFactura">factura con la que se realizará la afectación</param>
        /// <param name="idGasto">gasto que se desea afectar</param>
        /// <param name="conexion">conexión que se desea utilizar para la operación</param>
        /// <param name="transaccion">transacción a la cual corresponde la ejecución del comando</param>
        public static bool AsignarFactura(uint id, uint idFactura, uint idGasto, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Gastos.AsignarFactura");
            cmd["P_Id"] = id;
            cmd["P_IdFactura"] = idFactura;
            cmd["P_IdGasto"] = idGasto;

            using (AutoCommitTransactionWrapper wrapper = new AutoCommitTransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                // P_Id is read back as an output. A non-zero value is followed by a fresh check
                // that the factura now has a gasto assigned, so true means the link can be seen on
                // this connection.
                id = cmd.GetUInt(wrapper, "P_Id");
                if (id != 0)
                    return VerificarFacturaAsignada(idFactura, wrapper.Connection);
            }
            
            return false;
        }

        /// <summary>
        /// Permite aplicar prorrateo a la comprobación especificada
        /// </summary>
        /// <param name="id">identificador del prorrateo o 0 para insertar</param>
        /// <param name="idGasto">identificador del gasto</param>
        /// <param name="idConcepto">ifentificador del concepto</param>
        /// <param name="idSucursal">identificador de la sucursal</param>
        /// <param name="importe">importe del prorrateo</param>
        /// <param name="status">status del prorrateo</param>
        /// <param name="idUsuario">identificador del usuario</param>
        /// <param name="conexion">conexión en BD</param>
        /// <param name="transaccion">transacción SQL</param>
        public static Prorrateo AplicarProrrateo(uint id, uint idGasto, uint idConcepto, uint idSucursal, decimal importe,
            Status status, uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobaciones.AplicarProrrateo");
            cmd["P_Id"] = id;
            cmd["P_IdGasto"] = idGasto;
            cmd["P_IdConcepto"] = idConcepto;
            cmd["P_IdSucursal"] = idSucursal;
            cmd["P_Importe"] = importe;
            cmd["P_CveStatus"] = StatusHelper.ToString(status);
            cmd["P_IdUsuario"] = idUsuario;

            using (AutoCommitTransactionWrapper wrapper = new AutoCommitTransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                // The new or updated prorrateo id is expected as an output value, and 0 gives null.
                id = cmd.GetUInt(wrapper, "P_Id");
                if (id != 0)
                    return ObtenerProrrateoPorId(id, wrapper.Connection);
            }
            return null;
        }

        /// <summary>
        /// Permite aplicar prorrateo a la comprobación especificada
        /// </summary>
        /// <param name="registro">prorrateo que se desea aplicar</param>
        /// <param name="conexion">conexión en BD</param>
        /// <param name="transaccion">transacción SQL</param>
        public static bool AplicarProrrateo(Prorrateo registro, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobaciones.AplicarProrrateo");
            cmd["P_Id"] = registro.Id;
            cmd["P_IdGasto"] = registro.IdGasto;
            cmd["P_IdConcepto"] = registro.IdConcepto;
            cmd["P_IdSucursal"] = registro.IdSucursal;
            cmd["P_Importe"] = registro.Importe;
            cmd["P_CveStatus"] = StatusHelper.ToString(registro.Status);
            cmd["P_IdUsuario"] = registro.ModificadoPor;

            using (AutoCommitTransactionWrapper wrapper = new AutoCommitTransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                // The record's Id is replaced with the output value. A zero result returns false
                // and leaves the object's other fields unchanged.
                registro.Id = cmd.GetUInt(wrapper, "P_Id");
                if (registro.Id != 0)
                    return ObtenerProrrateoPorId(registro, wrapper.Connection);
            }

            return false;
        }

        #endregion

        #region Devoluciones

        /// <summary>
        /// Permite guardar la información de una devolución en la BD
        /// </summary>
        /// <param name="id">identificador de la devolución</param>
        /// <param name="idGasto">identificador del gasto</param>
        /// <param name="importe">importe del gasto</param>
        /// <param name="idMetodoPago">id del método de pago</param>
        /// <param name="origen">valor categórico desde donde se realizó la operación</param>
        /// <param name="flujo">flujo de la devolución</param>
        /// <param name="proceso">valor categórico del proceso</param>
        /// <param name="status">valor categórico</param>
        /// <param name="idUsuario">usuario que realiza la operación</param>
        /// <param name="conexion">conexión con la BD</param>
        /// <param name="transaccion">transacción a la cual corresponde la ejecución del comando</param>
        public static Devolucion GuardarDevolucion(uint id, uint idGasto, decimal importe, uint idMetodoPago, DateTime fechaAplicado,
            OrigenRegistro origen, FlujoDevolucion flujo, ProcesoDevolucion proceso, StatusDevolucion status, uint idUsuario,
            DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Devoluciones.Guardar");
            cmd["P_Id"] = id;
            cmd["P_IdGasto"] = idGasto;
            cmd["P_Importe"] = importe;
            cmd["P_IdMetodoPago"] = idMetodoPago;
            cmd["P_FechaAplicado"] = fechaAplicado;
            cmd["P_CveOrigen"] = OrigenRegistroHelper.ToString(origen);
            cmd["P_CveFlujo"] = FlujoDevolucionHelper.ToString(flujo);
            cmd["P_CveProceso"] = ProcesoDevolucionHelper.ToString(proceso);
            cmd["P_CveStatus"] = StatusDevolucionHelper.ToString(status);
            cmd["P_IdUsuario"] = idUsuario;

            using (AutoCommitTransactionWrapper wrapper = new AutoCommitTransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                // A zero output id means the refund was not saved, and null is returned.
                id = cmd.GetUInt(wrapper, "P_Id");
                if (id != 0)
                    return ObtenerDevolucionPorId(id, wrapper.Connection);
            }
            return null;
        }

        /// <summary>
        /// Permite guardar la información de una devolución en la BD
        /// </summary>
        /// <param name="registro">devolución que se desea guardar</param>
        /// <param name="conexion">conexión con la BD</param>
        /// <param name="transaccion">transacción a la cual corresponde la ejecución del comando</param>
        public static bool GuardarDevolucion(Devolucion registro, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Devoluciones.Guardar");
            cmd["P_Id"] = registro.Id;
            cmd["P_IdGasto"] = registro.IdGasto;
            cmd["P_Importe"] = registro.Importe;
            cmd["P_IdMetodoPago"] = registro.IdMetodoPago;
            cmd["P_CveOrigen"] = OrigenRegistroHelper.ToString(registro.Origen);
            cmd["P_CveFlujo"] = FlujoDevolucionHelper.ToString(registro.Flujo);
            cmd["P_CveProceso"] = ProcesoDevolucionHelper.ToString(registro.Proceso);
            cmd["P_CveStatus"] = StatusDevolucionHelper.ToString(registro.Status);
            cmd["P_IdUsuario"] = registro.ModificadoPor;

            using (AutoCommitTransactionWrapper wrapper = new AutoCommitTransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                // The output id is written into the record. A non-zero value reloads it so the
                // stored values replace the ones in memory.
                registro.Id = cmd.GetUInt(wrapper, "P_Id");
                if (registro.Id != 0)
                    return ObtenerDevolucionPorId(registro, wrapper.Connection);
            }
            return false;
        }

        #endregion

        #region ChequesGasto

        /// <summary>
        /// Permite guardar la información de un cheque en la BD
        /// </summary>
        /// <param name="registro">Cheque que se desea guardar</param>
        /// <param name="conexion">Conexión con la BD</param>
        /// <param name="transaccion">Transacción a la cual corresponde la ejecución del comando</param>
        public static bool GuardarChequeGasto(ChequeGasto registro, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command cmd = CommandsHelper.GetCommand("ChequesGasto.Guardar");
            cmd["P_Id"] = registro.Id;
            // The cheque is tied to its refund. The transfer fields (SPEI key, destination bank
            // and account, seal, certificate and CDA string) travel alongside the cheque data in
            // the same save.
            cmd["P_IdDevolucion"] = registro.IdDevolucion;
            cmd["P_IdBanco"] = registro.IdBanco;
            // The date sent is the one on the cheque or transfer record, not the time of the save.
            cmd["P_Fecha"] = registro.Fecha;
            cmd["P_Folio"] = registro.Folio;
            cmd["P_Spei"] = registro.Spei;
            cmd["P_Cuenta"] = registro.Cuenta;
            cmd["P_IdBancoDestino"] = registro.IdBancoDestino;
            cmd["P_CuentaDestino"] = registro.CuentaDestino;
            cmd["P_Sello"] = registro.Sello;
            cmd["P_NumeroCertificado"] = registro.NumeroCertificado;
            cmd["P_CadenaCDA"] = registro.CadenaCDA;
            cmd["P_Usuario"] = registro.ModificadoPor;

            bool result = false;

            // With this wrapper the commit is explicit. It is reached only after the id is read
            // and the cheque is re-read. An exception before it leaves the work uncommitted when
            // the wrapper is disposed.
            using (TransactionWrapper wrapper = new TransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                registro.Id = cmd.GetUInt(wrapper, "P_Id");
                if (registro.Id != 0)
                    result = ObtenerChequeGastoPorId(registro, wrapper.Connection);

                // Commit comes after the re-read so the reloaded cheque values come from inside
                // the same unit of work.
                wrapper.Commit();
            }

            return result;
        }

        #endregion

        #region Instalaciones

        /// <summary>
        /// Permite vincular una instalación al gasto especificado
        /// </summary>
        /// <param name="idGasto">Id del gasto que se desea afectar</param>
        /// <param name="idInstalacion">Id de la instalación con li que se realizará la afectación</param>
        /// <param name="conexion">conexión que se desea utilizar para la operación</param>
        /// <param name="transaccion">transacción a la cual corresponde la ejecución del comando</param>
        public static bool VincularInstalacion(uint idGasto, uint idInstalacion, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Gastos.VincularInstalacion");
            cmd["P_IdGasto"] = idGasto;
            cmd["P_IdInstalacion"] = idInstalacion;
            // TryCommit executes and commits through the given connection or transaction. Its
            // boolean is returned as is, with no re-read of the link.
            return cmd.TryCommit(Globales.ConnectionString, conexion, transaccion);
        }

        #endregion

        #region Centros de Costos

        /// <summary>
        /// Permite Guardar en la Base de Datos la información de un Centro de Costos
        /// </summary>
        /// <param name="id">Identificador del registro en BD o 0 para insertar</param>
        /// <param name="nivel">Nivel del Centro de Costos que se desea guardar</param>
        /// <param name="codigo">Código del Centro de Costos que se desea guardar</param>
        /// <param name="nombre">Nombre del Centro de Costos que se desea guardar</param>
        /// <param name="efecto">Efecto del Centro de Costos que se desea guardar</param>
        /// <param name="afectable">Valor lógico que indica si Centro de Costos es afectable o no</param>
        /// <param name="digitoAgrupador">Dígito agrupador del Centro de Costos que se desea guardar</param>
        /// <param name="edoFinanciero">Estado financiero del Centro de Costos que se desea guardar</param>
        /// <param name="moneda">Moneda del Centro de Costos que se desea guardar</param>
        /// <param name="segmentoNegocio">Segmento de Negocio del Centro de Costos que se desea guardar</param>
        /// <param name="rubroNIF">Rubro NIF del Centro de Costos que se desea guardar</param>
        /// <param name="agrupadorSAT">Agrupador SAT del Centro de Costos que se desea guardar</param>
        /// <param name="tipo">Tipo del Centro de Costos que se desea guardar</param>
        /// <param name="status">Status del Centro de Costos que se desea guardar</param>
        /// <param name="idUsuario">identificador del usuario</param>
        /// <param name="conexion">conexión en BD</param>
        /// <param name="transaccion">transacción SQL</param>
        public static CentroCostos GuardarCentroCostos(uint id, uint nivel, string codigo, string nombre, string efecto, Logical afectable,
            uint digitoAgrupador, string edoFinanciero, string moneda, string segmentoNegocio, uint rubroNIF, string agrupadorSAT,
            string tipo, Status status, uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command cmd = CommandsHelper.GetCommand("CentrosCostos.Guardar");
            cmd["P_Id"] = id;
            cmd["P_Nivel"] = nivel;
            cmd["P_Codigo"] = codigo;
            cmd["P_Nombre"] = nombre;
            cmd["P_CveEfecto"] = efecto;
            // Afectable is converted to its string key through LogicalHelper before sending.
            cmd["P_CveAfectable"] = LogicalHelper.ToString(afectable);
            cmd["P_DigitoAgrupador"] = digitoAgrupador;
            cmd["P_EdoFinanciero"] = edoFinanciero;
            cmd["P_Moneda"] = moneda;
            cmd["P_SegmentoNegocio"] = segmentoNegocio;
            cmd["P_RubroNIF"] = rubroNIF;
            cmd["P_AgrupadorSAT"] = agrupadorSAT;
            cmd["P_CveTipo"] = tipo;
            cmd["P_CveStatus"] = StatusHelper.ToString(status);
            cmd["P_IdUsuario"] = idUsuario;

            using (AutoCommitTransactionWrapper wrapper = new AutoCommitTransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                // The output id decides the result. A non-zero value returns the centro read back
                // from the database, and 0 returns null.
                id = cmd.GetUInt(wrapper, "P_Id");
                if (id != 0)
                    return ObtenerCentroPorId(id, wrapper.Connection);
            }
            return null;
        }

        /// <summary>
        /// Permite guardar la información de un centro de costos en la BD
        /// </summary>
        /// <param name="registro">objeto que se desea guardar a la BD</param>
        /// <param name="conexion">conexión con la BD</param>
        /// <param name="transaccion">transacción a la cual corresponde la ejecución del comando</param>
        public static bool GuardarCentroCostos(CentroCostos registro, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command cmd = CommandsHelper.GetCommand("CentrosCostos.Guardar");
            cmd["P_Id"] = registro.Id;
            cmd["P_Nivel"] = registro.Nivel;
            cmd["P_Codigo"] = registro.Codigo;
            cmd["P_Nombre"] = registro.Nombre;
            cmd["P_CveEfecto"] = registro.Efecto;
            cmd["P_CveAfectable"] = LogicalHelper.ToString(registro.Afectable);
            cmd["P_DigitoAgrupador"] = registro.DigitoAgrupador;
            cmd["P_EdoFinanciero"] = registro.EdoFinanciero;
            cmd["P_Moneda"] = registro.Moneda;
            cmd["P_SegmentoNegocio"] = registro.SegmentoNegocio;
            cmd["P_RubroNIF"] = registro.RubroNIF;
            cmd["P_AgrupadorSAT"] = registro.AgrupadorSAT;
            cmd["P_CveTipo"] = registro.Tipo;
            cmd["P_CveStatus"] = StatusHelper.ToString(registro.Status);
            cmd["P_IdUsuario"] = registro.ModificadoPor;

            using (AutoCommitTransactionWrapper wrapper = new AutoCommitTransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                // The caller's object receives the output id and is then refreshed in place from
                // the stored row.
                registro.Id = cmd.GetUInt(wrapper, "P_Id");
                if (registro.Id != 0)
                    return ObtenerCentroPorId(registro, wrapper.Connection);
            }

            return false;
        }

        #endregion

        #endregion

        #region Procesos

        #region Gastos

        /// <summary>
        /// Permite actualizar la información de un gasto como procesado
        /// </summary>
        /// <param name="registro">gasto que se desea procesar</param>
        /// <param name="conexion">conexión con la BD</param>
        /// <param name="transaccion">transacción a la cual corresponde la ejecución del comando</param>
        public static bool ProcesarGasto(Gasto registro, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Gastos.Procesar");
            cmd["P_Id"] = registro.Id;
            // Only status, process and user travel with the id. The reload then overwrites the
            // object with the stored state.
            cmd["P_CveStatus"] = StatusGastoHelper.ToString(registro.Status);
            cmd["P_CveProceso"] = ProcesoGastoHelper.ToString(registro.Proceso);
            cmd["P_IdUsuario"] = registro.ModificadoPor;

            using (AutoCommitTransactionWrapper wrapper = new AutoCommitTransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                registro.Id = cmd.GetUInt(wrapper, "P_Id");
                if (registro.Id != 0)
                    return ObtenerGastoPorId(registro, wrapper.Connection);
            }

            return false;
        }

        /// <summary>
        /// Permite autorizar un gasto
        /// </summary>
        /// <param name="idGasto">Identificador interno del gasto</param>
        /// <param name="idUsuario">Identificador interno del usuario</param>
        /// <param name="conexion">>conexión con la BD</param>
        /// <param name="transaccion">>transacción a la cual corresponde la ejecución del comando</param>
        public static bool AutorizarGasto(uint idGasto, uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Gastos.Autorizar");
            cmd["P_IdGasto"] = idGasto;
            cmd["P_IdUsuario"] = idUsuario;

            using (AutoCommitTransactionWrapper wrapper = new AutoCommitTransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, cmd))
                return reader.RecordsAffected > 0;
        }

        /// <summary>
        /// Permite cancela un gasto
        /// </summary>
        /// <param name="registro">gasto que se desea cancelar</param>
        /// <param name="conexion">>conexión con la BD</param>
        /// <param name="transaccion">>transacción a la cual corresponde la ejecución del comando</param>
        public static bool Cancelar(Gasto registro, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Gastos.Cancelar");
            cmd["P_Id"] = registro.Id;
            cmd["P_IdUsuario"] = registro.ModificadoPor;
            // Only the id and the modifying user are sent. Any other changes made to the object in
            // memory are not stored by this call.
            return cmd.TryCommit(Globales.ConnectionString, conexion, transaccion);
        }

        #endregion

        #region Comprobaciones

        /// <summary>
        /// Permite remover una comprobación del gasto
        /// </summary>
        /// <param name="registro">objeto que se desea eliminar de BD</param>
        /// <param name="conexion">conexión con la BD</param>
        /// <param name="transaccion">transacción a la cual corresponde la ejecución del comando</param>
        public static bool EliminarNoComprobable(Comprobacion registro, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Comprobaciones.EliminarNoComprobable");
            // Identified by Id alone. The rest of the comprobación object is not sent.
            cmd["P_Id"] = registro.Id;
            cmd["P_IdUsuario"] = registro.ModificadoPor;
            return cmd.TryCommit(Globales.ConnectionString, conexion, transaccion);
        }

        /// <summary>
        /// Permite desaplicar un prorrateo en la comprobación especificada
        /// </summary>
        /// <param name="registro">prorrateo que se desea desaplicar</param>
        /// <param name="conexion">conexión en BD</param>
        /// <param name="transaccion">transacción SQL</param>
        public static bool EliminarSucursalProrrateo(Prorrateo registro, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Prorrateos.EliminarSucursal");
            cmd["P_Id"] = registro.Id;
            cmd["P_IdUsuario"] = registro.ModificadoPor;

            using (AutoCommitTransactionWrapper wrapper = new AutoCommitTransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            using (DbDataReader reader = SqlHelper.ExecuteReader(wrapper, cmd))
                return reader.RecordsAffected > 0;
        }

        /// <summary>
        /// Permite desaplicar una factura a la comprobación especificada
        /// </summary>
        /// <param name="registro">registro que se desea desasignar</param>
        /// <param name="conexion">conexión que se desea utilizar para la operación</param>
        /// <param name="transaccion">transacción a la cual corresponde la ejecución del comando</param>
        public static bool DesasignarFactura(ComprobanteProveedor registro, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Gastos.DesasignarComprobante");
            cmd["P_IdFactura"] = registro.Id;
            // A purchase id of 0 is sent as NULL. The stored procedure then receives no gasto
            // filter for this factura.
            cmd["P_IdGasto"] = registro.IdCompra > 0 ? (object)registro.IdCompra : Convert.DBNull;
            cmd["P_IdUsuario"] = registro.ModificadoPor;
            return cmd.TryCommit(Globales.ConnectionString, conexion, transaccion);
        }

        #endregion

        #region Devoluciones

        /// <summary>
        /// Permite aplicar una devolución del gasto
        /// </summary>
        /// <param name="id">identificador interno de la devolución</param>
        /// <param name="importe">importe aplicado a la devolución</param>
        /// <param name="idMetodo">identificador del método de pago</param>
        /// <param name="idUsuario">identificador del usuario que realiza la operación</param>
        /// <param name="conexion">conexión con la BD</param>
        /// <param name="transaccion">transacción a la cual corresponde la ejecución del comando</param>
        public static Devolucion AplicarDevolucion(uint id, decimal importe, uint idMetodo, uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Devoluciones.Aplicar");
            cmd["P_Id"] = id;
            cmd["P_Importe"] = importe;
            cmd["P_IdMetodo"] = idMetodo;
            cmd["P_IdUsuario"] = idUsuario;

            using (AutoCommitTransactionWrapper wrapper = new AutoCommitTransactionWrapper(Globales.ConnectionString, conexion, transaccion))
            {
                // The procedure returns the refund id through P_Id. A non-zero value gives the
                // refund reloaded after the application, and 0 gives null.
                id = cmd.GetUInt(wrapper, "P_Id");
                if (id != 0)
                    return ObtenerDevolucionPorId(id, wrapper.Connection);
            }

            return null;
        }

        /// <summary>
        /// Permite remover una aplicación de una devolución del gasto
        /// </summary>
        /// <param name="id">identificador interno de la devolución</param>
        /// <param name="idUsuario">identificador del usuario que realiza la operación</param>
        /// <param name="conexion">conexión con la BD</param>
        /// <param name="transaccion">transacción a la cual corresponde la ejecución del comando</param>
        public static bool DesaplicarDevolucion(uint id, uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Devoluciones.Desaplicar");
            // Only the refund id and user are sent. The amount and method stay as stored.
            cmd["P_Id"] = id;
            cmd["P_IdUsuario"] = idUsuario;
            return cmd.TryCommit(Globales.ConnectionString, conexion, transaccion);
        }

        #endregion

        #region ChequesGasto

        /// <summary>
        /// Permite eliminar un cheque de gasto
        /// </summary>
        /// <param name="idDevolucion">Id de la devolución</param>
        /// <param name="idUsuario">Id del usuario que realiza la operación</param>
        /// <param name="conexion">Conexión con la BD</param>
        /// <param name="transaccion">Transacción a la cual corresponde la ejecución del comando</param>
        public static bool EliminarChequeGasto(uint idDevolucion, uint idUsuario, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command cmd = CommandsHelper.GetCommand("ChequesGasto.Eliminar");
            // The cheque is addressed by its refund id, not by the cheque's own id.
            cmd["P_IdDevolucion"] = idDevolucion;
            return cmd.TryCommit(Globales.ConnectionString, conexion, transaccion);
        }

        #endregion

        #region Instalaciones

        /// <summary>
        /// Permite remover las instalaciones asignadas al gasto
        /// </summary>
        /// <param name="idGasto">Identificador del gasto</param>
        /// <param name="conexion">conexión que se desea utilizar para la operación</param>
        /// <param name="transaccion">transacción a la cual corresponde la ejecución del comando</param>
        public static bool DesasignarInstalaciones(uint idGasto, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Command cmd = CommandsHelper.GetCommand("Gastos.DesasignarInstalaciones");
            // All installations linked to the gasto are targeted by a single call.
            cmd["P_IdGasto"] = idGasto;
            return cmd.TryCommit(Globales.ConnectionString, conexion, transaccion);
        }

        #endregion

        #endregion
    }
}
