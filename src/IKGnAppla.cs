using System;
using System.Runtime.InteropServices;
using System.Runtime;


namespace KGnApplaBD
{
    /// <summary>
    /// COM interface for the desktop client. Set_Appserver must be called before any other member,
    /// and ProgramLogin before any data call. The login input is also reused when the connection is
    /// rebuilt.
    /// </summary>
    [ComVisible(true)]
    [Guid("AE25AE32-548F-4A05-87EC-6D4DFADE7184")]
    public interface IKGnAppla
    {
        #region Sevidor de aplicaciones

        /// <summary>
        /// Define la dirección base y el nombre del servicio de la conexion del servidor de aplicaciones
        /// </summary>
        /// <param name="pStDireccion">Dirección base del servidor de aplicaciones (net.tcp://host:puerto/)</param>
        /// <param name="pStServicio">Nombre del servicio bajo la dirección base</param>
        void Set_Appserver(string pStDireccion, string pStServicio);

        /// <summary>
        /// INICIAR SESIÓN. Ingresar Username y Password para ingresar a Kactus
        /// </summary>
        /// <param name="p_data_in">Arreglo de entrada</param>
        /// <param name="p_data_out">Arreglo de salida</param>
        /// <param name="p_txtError">Campo de error</param>
        /// <returns>Valor del error</returns>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        #endregion

        #region KactusWebFunc

        /// <summary>
        /// Genérico. Método por el cual se pueden llamar diferentes datasets, dependiendo del Origen de datos
        /// </summary>
        /// <param name="pDataIN">Arreglo de entrada</param>
        /// <param name="pDataOUT">Arreglo de salida</param>
        /// <returns>Valor de error</returns>
        int Generic(object pDataIN, out object pDataOUT);

        /// <summary>
        /// Fecha especial del servidor
        /// </summary>
        /// <returns>Fecha del servidor</returns>
        DateTime BuscarFechaServidor();

        /// <summary>
        /// Reiniciar el número de salidas de los programas
        /// </summary>
        /// <param name="pStCodProg">Código de seguridad del prorama</param>
        void ActualizarSalidas(string pStCodProg);
                
        /// <summary>
        /// Extraer el path desde un arreglo de params en el servidor
        /// </summary>
        /// <param name="pArrPrograma">Arreglo Programa</param>
        /// <param name="pStParams">paramámetros de la ruta</param>
        /// <param name="pStTipUsua">Tipo de usuario</param>
        /// <param name="pStCodUsua">Código del usuario</param>
        /// <param name="pDataOUT">Arreglo de salida</param>
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        /// <summary>
        /// Ejecutar sp de generación de nomina
        /// </summary>
        /// <param name="pDataIN">Arreglo de entrada</param>
        /// <returns>Afectados de codemp</returns>
        int GenerarRMT(object pDataIN);

        /// <summary>
        /// Asignación de empresa
        /// </summary>
        /// <param name="pDataIN">Arreglo de entrada</param>
        void AsignaEmpresa(object pDataIN);

        /// <summary>
        /// Ejecutar el SQLStatement
        /// </summary>
        /// <param name="pDataIN">Arreglo de entrada</param>
        /// <param name="pDataOUT">Arreglo de salida</param>
        /// <param name="pStError">Campo de error</param>
        /// <returns>Valor del error</returns>
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

        #endregion

    }
}
