/*
 * Reads an installation's id and status from the current row, and Instalaciones lists every row;
 * DAInstalaciones.Obtener returns one, or null when no row comes back.
 */
using System.Data.Common;

namespace Evlatia.Entities
{
    /// <summary>
    /// Instalación que puede vincularse a un gasto.
    /// </summary>
    public class Instalacion : Registro
    {
        public uint Id { get; set; }
        public Status Status { get; set; }

        public Instalacion() { }

        public Instalacion(DbDataReader reader)
        {
            Extract(reader);
        }

        public override void Extract(DbDataReader reader)
        {
            Id = reader.UInt("Id");
            Status = StatusHelper.Parse(reader.Texto("CveStatus"));
        }
    }

    /// <summary>Lista de instalaciones.</summary>
    public class Instalaciones : Listado<Instalacion>
    {
        public Instalaciones(DbDataReader reader) : base(reader) { }
    }
}
