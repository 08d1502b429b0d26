using System;
using KGnApplaBD;

namespace Example
{
    /// <summary>
    /// Hace la parte del cliente de escritorio: inicia sesión, guarda registros en un proveedor y
    /// los vuelve a leer.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Argumentos: dirección base y nombre del servicio para Set_Appserver, usuario, clave, proveedor y uno o más registros.
        /// </summary>
        public static int Main(string[] args)
        {
            using (var lAppla = new KGnAppla())
            {
                lAppla.Set_Appserver(args[0], args[1]);

                object lObjSalida;
                string lStError;
                int lIntErr = lAppla.ProgramLogin(new object[] { args[2], args[3] }, out lObjSalida, out lStError);
                Console.WriteLine("ProgramLogin: " + lIntErr + " " + lStError);
                if (lIntErr != 0)
                    return lIntErr;

                object lObjOwnerData = null;
                int lIntErrores;
                for (int i = 5; i < args.Length; i++)
                    lAppla.AS_ApplyUpdates(args[4], args[i], 0, out lIntErrores, ref lObjOwnerData);

                object lObjParams = DBNull.Value;
                int lIntRegistros;
                object lObjRegistros = lAppla.AS_GetRecords(args[4], -1, out lIntRegistros, 0, null, ref lObjParams, ref lObjOwnerData);
                Console.WriteLine("Registros: " + lIntRegistros);
                Console.WriteLine(lObjRegistros);

                Console.WriteLine("Fecha del servidor: " + lAppla.BuscarFechaServidor());
            }
            return 0;
        }
    }
}
