// Sustituto simple del servidor de aplicaciones, que es otro programa y aquí no existe: atiende el
// contrato IKGnApplaWCF por net.tcp para que KGnAppla, el ejemplo y las pruebas puedan correr.
using System;
using System.ServiceModel;
using System.Threading;
using KGnApplaBD.ServiceReference;

namespace AppServer
{
    /// <summary>
    /// Programa del servidor sustituto.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Abre el servicio en la dirección que el cliente pasa a Set_Appserver.
        /// </summary>
        /// <param name="pStDireccion">Dirección base (net.tcp://host:puerto/)</param>
        /// <param name="pStServicio">Nombre del servicio bajo la dirección base</param>
        /// <returns>El host abierto</returns>
        public static ServiceHost Abrir(string pStDireccion, string pStServicio)
        {
            var host = new ServiceHost(typeof(ServidorAplicaciones), new Uri(pStDireccion));
            host.AddServiceEndpoint(typeof(IKGnApplaWCF), new NetTcpBinding(SecurityMode.None), pStServicio);
            host.Open();
            return host;
        }

        /// <summary>
        /// Argumentos: dirección base y nombre del servicio. Atiende hasta que se detiene el proceso.
        /// </summary>
        public static void Main(string[] args)
        {
            ServiceHost host = Abrir(args[0], args[1]);
            Console.WriteLine("Escuchando en " + host.Description.Endpoints[0].Address.Uri);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
