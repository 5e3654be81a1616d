// Replacement of the outside data library's wrappers (Zeion.Data.Wrappers), written for this
// project on MySqlConnector: called members only.
using System;
using System.Data.Common;
using MySqlConnector;

namespace Zeion.Data.Wrappers
{
    /// <summary>
    /// Conexión de trabajo: la del llamador si la da (o la de su transacción); si no, una propia
    /// abierta desde la cadena de conexión, que se cierra al desechar el wrapper.
    /// </summary>
    public class ConnectionWrapper : IDisposable
    {
        private readonly bool conexionPropia;

        public DbConnection Connection { get; }

        public DbTransaction Transaction { get; protected set; }

        public ConnectionWrapper(string connectionString, DbConnection conexion = null, DbTransaction transaccion = null)
        {
            Transaction = transaccion;
            Connection = conexion ?? transaccion?.Connection;
            if (Connection != null) return;

            Connection = new MySqlConnection(connectionString);
            Connection.Open();
            conexionPropia = true;
        }

        public virtual void Dispose()
        {
            if (conexionPropia) Connection.Dispose();
        }
    }

    /// <summary>
    /// Transacción de trabajo: se une a la del llamador, que la confirma o revierte; si no se le da
    /// una, abre la suya, que confirma Commit() y que se revierte si se desecha sin confirmar.
    /// </summary>
    public class TransactionWrapper : ConnectionWrapper
    {
        private readonly bool transaccionPropia;

        public TransactionWrapper(string connectionString, DbConnection conexion = null, DbTransaction transaccion = null)
            : base(connectionString, conexion, transaccion)
        {
            if (Transaction != null) return;

            Transaction = Connection.BeginTransaction();
            transaccionPropia = true;
        }

        public void Commit()
        {
            if (transaccionPropia) Transaction.Commit();
        }

        public override void Dispose()
        {
            if (transaccionPropia) Transaction.Dispose();
            base.Dispose();
        }
    }

    /// <summary>
    /// Transacción de trabajo que confirma la suya propia al desecharse.
    /// </summary>
    public class AutoCommitTransactionWrapper : TransactionWrapper
    {
        public AutoCommitTransactionWrapper(string connectionString, DbConnection conexion = null, DbTransaction transaccion = null)
            : base(connectionString, conexion, transaccion)
        {
        }

        public override void Dispose()
        {
            Commit();
            base.Dispose();
        }
    }
}
