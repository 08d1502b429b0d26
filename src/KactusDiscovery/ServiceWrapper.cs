using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Conecta KGnAppla con el servidor de aplicaciones: crea el canal de sesión net.tcp del
    /// contrato T en la dirección formada por la base y el nombre del servicio.
    /// </summary>
    /// <typeparam name="T">Contrato del servicio</typeparam>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// Crea el canal hacia el servicio bajo la dirección base.
        /// </summary>
        /// <param name="pStDireccion">Dirección base del servidor de aplicaciones (net.tcp://host:puerto/)</param>
        /// <param name="pStServicio">Nombre del servicio bajo la dirección base</param>
        public ServiceWrapper(string pStDireccion, string pStServicio)
        {
            // El contrato exige sesiones, que net.tcp da; el servidor no usa seguridad de transporte.
            var binding = new NetTcpBinding(SecurityMode.None);
            var address = new EndpointAddress(new Uri(new Uri(pStDireccion), pStServicio));
            Channel = ChannelFactory<T>.CreateChannel(binding, address);
        }

        /// <summary>
        /// Canal hacia el servidor de aplicaciones
        /// </summary>
        public T Channel { get; private set; }
    }
}
