using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Crea el canal de sesion hacia el appserver: net.tcp://valueB/nombre del contrato.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// Canal del contrato; tambien es el IClientChannel que se cierra en Dispose.
        /// </summary>
        public T Channel { get; private set; }

        /// <param name="valueA">Cualquier texto; no forma parte de la direccion.</param>
        /// <param name="valueB">Nombre del servidor del appserver, con puerto opcional (localhost:8523).</param>
        public ServiceWrapper(string valueA, string valueB)
        {
            // El contrato exige sesion, por eso net.tcp; sin seguridad de Windows.
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueB + "/" + typeof(T).Name));
            Channel = factory.CreateChannel();
        }
    }
}
