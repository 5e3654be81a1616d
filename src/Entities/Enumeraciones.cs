using System;
using System.ComponentModel;

namespace Evlatia.Entities
{
    // Each value carries, as its Description, the code that is stored in the database. None and
    // Todos carry the empty code: as filters they mean no filter.

    /// <summary>Origen del registro.</summary>
    public enum OrigenRegistro
    {
        [Description("")] None,
        [Description("")] Todos,
        [Description("C")] Compras
    }

    /// <summary>Status de un gasto.</summary>
    public enum StatusGasto
    {
        [Description("")] None,
        [Description("")] Todos,
        [Description("C")] Capturando,
        [Description("R")] ReCreado,
        [Description("O")] Comprobando,
        [Description("D")] Devuelto,
        [Description("A")] Autorizado,
        [Description("V")] ADevolver,
        [Description("P")] Procesado,
        [Description("X")] Cancelado
    }

    /// <summary>Operación que se realiza sobre un gasto.</summary>
    public enum TipoOperacion
    {
        [Description("G")] Guardar,
        [Description("C")] Comprobar,
        [Description("P")] Procesar
    }

    /// <summary>Proceso de una devolución.</summary>
    public enum ProcesoDevolucion
    {
        [Description("")] None,
        [Description("")] Todos,
        [Description("D")] Descripcion,
        [Description("A")] Anticipo
    }

    /// <summary>Status de una devolución; como filtro se combinan varios.</summary>
    [Flags]
    public enum StatusDevolucion
    {
        [Description("")] None = 0,
        [Description("P")] Pendiente = 1,
        [Description("A")] Autorizado = 2,
        [Description("E")] EnPausa = 4,
        [Description("L")] Aplicado = 8,
        [Description("R")] Parcial = 16,
        [Description("X")] Cancelado = 32,
        [Description("")] Todos = 63
    }

    /// <summary>Status de un registro.</summary>
    public enum Status
    {
        [Description("A")] Activo,
        [Description("I")] Inactivo,
        [Description("")] Todos
    }

    /// <summary>Valor lógico.</summary>
    public enum Logical
    {
        [Description("N")] No,
        [Description("S")] Si,
        [Description("")] Ignorar
    }

    /// <summary>Flujo del dinero de una devolución.</summary>
    public enum FlujoDevolucion
    {
        [Description("")] None,
        [Description("P")] Positivo,
        [Description("N")] Negativo
    }

    /// <summary>Proceso de un gasto.</summary>
    public enum ProcesoGasto
    {
        [Description("")] None,
        [Description("E")] Expense
    }

    /// <summary>Clasificación de un gasto.</summary>
    public enum ClasificacionGasto
    {
        [Description("")] None,
        [Description("I")] Instalacion
    }

    /// <summary>Tipo de un renglón de gasto.</summary>
    public enum TipoGasto
    {
        [Description("F")] Facturado,
        [Description("N")] NoFacturado,
        [Description("")] Todos
    }

    /// <summary>Tipo de un impuesto de factura: trasladado o retenido.</summary>
    public enum TipoImpuesto
    {
        [Description("T")] Traslado,
        [Description("R")] Retencion
    }
}
