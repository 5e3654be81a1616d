using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Evlatia.Entities
{
    /// <summary>
    /// Convierte los valores de una enumeración en los códigos con que se guardan en la base de
    /// datos, y los códigos de vuelta en valores.
    /// </summary>
    public class CodigoHelper<T> where T : struct, Enum
    {
        private static string Codigo(T valor)
        {
            return typeof(T).GetField(valor.ToString()).GetCustomAttribute<DescriptionAttribute>().Description;
        }

        private static bool EsBandera(T valor)
        {
            ulong numero = Convert.ToUInt64(valor);
            return numero != 0 && (numero & (numero - 1)) == 0;
        }

        /// <summary>
        /// Código del valor; de una combinación de banderas, el de cada bandera presente separados por comas.
        /// </summary>
        public static string ToString(T valor)
        {
            if (Enum.IsDefined(valor)) return Codigo(valor);
            return string.Join(",", Enum.GetValues<T>().Where(b => EsBandera(b) && valor.HasFlag(b)).Select(Codigo));
        }

        /// <summary>
        /// Valor del código (o de los códigos separados por comas) dado.
        /// </summary>
        public static T Parse(string codigo)
        {
            ulong valor = 0;
            foreach (string parte in (codigo ?? "").Split(','))
                valor |= Convert.ToUInt64(Enum.GetValues<T>().First(v => Codigo(v) == parte));
            return (T)Enum.ToObject(typeof(T), valor);
        }
    }

    public class OrigenRegistroHelper : CodigoHelper<OrigenRegistro> { }
    public class StatusGastoHelper : CodigoHelper<StatusGasto> { }
    public class TipoOperacionHelper : CodigoHelper<TipoOperacion> { }
    public class ProcesoDevolucionHelper : CodigoHelper<ProcesoDevolucion> { }
    public class StatusDevolucionHelper : CodigoHelper<StatusDevolucion> { }
    public class TipoGastoHelper : CodigoHelper<TipoGasto> { }
    public class StatusHelper : CodigoHelper<Status> { }
    public class FlujoDevolucionHelper : CodigoHelper<FlujoDevolucion> { }
    public class ProcesoGastoHelper : CodigoHelper<ProcesoGasto> { }
    public class ClasificacionGastoHelper : CodigoHelper<ClasificacionGasto> { }
    public class LogicalHelper : CodigoHelper<Logical> { }
}
