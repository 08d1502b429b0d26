// Parte del sustituto del servidor de aplicaciones: cada respuesta se calcula de la entrada.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KGnApplaBD.ServiceReference;

namespace AppServer
{
    /// <summary>
    /// Una instancia por sesión. Los registros de los proveedores son comunes a todas las sesiones.
    /// </summary>
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class ServidorAplicaciones : IKGnApplaWCF
    {
        /// <summary>
        /// Nombre del proveedor y los textos de sus registros.
        /// </summary>
        private static readonly Dictionary<string, List<string>> gDicProveedores = new Dictionary<string, List<string>>();

        /// <summary>
        /// Verdadero tras un ProgramLogin exitoso en esta sesión.
        /// </summary>
        private bool gBoSesion;

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("ProgramLogin", (object)pDataIN);
            string lStUsuario = Convert.ToString(pDataIN[0]);
            gBoSesion = lStUsuario != "" && Convert.ToString(pDataIN[1]) != "";
            pDataOUT = gBoSesion ? new object[] { lStUsuario } : new object[0];
            pStError = gBoSesion ? "" : "Usuario o clave vacíos";
            return gBoSesion ? 0 : 1;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Verificar("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            lock (gDicProveedores)
            {
                if (!gDicProveedores.ContainsKey(ProviderName))
                    gDicProveedores[ProviderName] = new List<string>();
                gDicProveedores[ProviderName].Add(Convert.ToString(Delta));
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Verificar("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            object[] lObjArrParams = Params;
            IEnumerable<string> lRegistros = Registros(ProviderName).Where(r => lObjArrParams.All(p => r.Contains(Convert.ToString(p))));
            if (Count >= 0)
                lRegistros = lRegistros.Take(Count);
            List<string> lLista = lRegistros.ToList();
            RecsOut = lLista.Count;
            return string.Join("\n", lLista);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Verificar("AS_DataRequest", ProviderName, Data);
            return string.Join("\n", Data);
        }

        public object AS_GetProviderNames()
        {
            Verificar("AS_GetProviderNames");
            lock (gDicProveedores)
                return string.Join("\n", gDicProveedores.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Verificar("AS_GetParams", ProviderName, OwnerData);
            return Registros(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Verificar("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return string.Join("\n", Registros(ProviderName).Where(r => r.Contains(Convert.ToString(Row))));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Verificar("AS_Execute", ProviderName, CommandText, Params, OwnerData);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Verificar("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Verificar("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Verificar("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Verificar("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Concat(new object[] { pStParams, pStTipUsua, pStCodUsua }).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Verificar("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Verificar("AsignaEmpresa", (object)pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Verificar("EjecutarSQL", (object)pDataIN);
            bool lBoVacia = Convert.ToString(pDataIN[0]) == "";
            pDataOUT = lBoVacia ? new object[0] : pDataIN;
            pStError = lBoVacia ? "Sentencia vacía" : "";
            return lBoVacia ? 1 : 0;
        }

        /// <summary>
        /// Copia de los registros del proveedor; vacía si no existe.
        /// </summary>
        private static List<string> Registros(string pStProveedor)
        {
            lock (gDicProveedores)
                return gDicProveedores.ContainsKey(pStProveedor) ? gDicProveedores[pStProveedor].ToList() : new List<string>();
        }

        /// <summary>
        /// Imprime la llamada y exige una sesión iniciada.
        /// </summary>
        private void Verificar(string pStOperacion, params object[] pArgs)
        {
            Registrar(pStOperacion, pArgs);
            if (!gBoSesion)
                throw new FaultException("Sesión no iniciada");
        }

        /// <summary>
        /// Imprime una línea con la operación y sus argumentos.
        /// </summary>
        private static void Registrar(string pStOperacion, params object[] pArgs)
        {
            Console.WriteLine(pStOperacion + "(" + string.Join(", ", pArgs.Select(Texto)) + ")");
        }

        private static string Texto(object pObj)
        {
            object[] lObjArr = pObj as object[];
            return lObjArr == null ? Convert.ToString(pObj) : "{" + string.Join(", ", lObjArr.Select(Texto)) + "}";
        }
    }
}
