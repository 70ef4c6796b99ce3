// Stand-in: a plain app server for the contract IKBpMejetWCF, in place of the maker's app server,
// which can't be had. It speaks .NET Message Framing over TCP on 127.0.0.1, as the client's
// NetTcpBinding(SecurityMode.None) does, and hands each message to a ServicioKBpMejet per connection.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel.Channels;
using System.Threading;

namespace AppServer
{
    public static class ServidorApp
    {
        /// <summary>
        /// dotnet run --project stubs/AppServer -- puerto [segundos de inactividad]
        /// </summary>
        public static void Main(string[] args)
        {
            int puerto = Iniciar(int.Parse(args[0]), args.Length > 1 ? int.Parse(args[1]) : 0, Console.Out);
            Console.WriteLine("Appserver de prueba en net.tcp://127.0.0.1:" + puerto + "/IKBpMejetWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Atiende en 127.0.0.1 (puerto 0: uno libre) y retorna el puerto. Una conexion inactiva
        /// segundosInactivo segundos se cierra (0: nunca).
        /// </summary>
        public static int Iniciar(int puerto, int segundosInactivo, TextWriter log)
        {
            var escucha = new TcpListener(IPAddress.Loopback, puerto);
            escucha.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient cliente = escucha.AcceptTcpClient();
                    cliente.ReceiveTimeout = segundosInactivo * 1000;
                    new Thread(() => Atender(cliente, new ServicioKBpMejet(log))) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)escucha.LocalEndpoint).Port;
        }

        private static void Atender(TcpClient cliente, ServicioKBpMejet servicio)
        {
            MessageEncoder codificador = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
            using (cliente)
            using (NetworkStream flujo = cliente.GetStream())
            {
                try
                {
                    while (true)
                    {
                        switch (flujo.ReadByte())
                        {
                            // Version, mode and encoding values are read and ignored; a WCF
                            // net.tcp listener checks them and answers an unsupported one with a
                            // fault record.
                            case 0x00: Leer(flujo, 2); break;                     // version
                            case 0x01: case 0x03: Leer(flujo, 1); break;          // modo, codificacion
                            case 0x02: Leer(flujo, LeerTamano(flujo)); break;     // via
                            case 0x0C: flujo.WriteByte(0x0B); break;              // fin del preambulo
                            case 0x06:                                            // mensaje
                                Message pedido = codificador.ReadMessage(new ArraySegment<byte>(Leer(flujo, LeerTamano(flujo))), buffers);
                                ArraySegment<byte> salida = codificador.WriteMessage(servicio.Atender(pedido), int.MaxValue, buffers);
                                flujo.WriteByte(0x06);
                                for (int n = salida.Count; ; n >>= 7)
                                {
                                    flujo.WriteByte((byte)(n < 0x80 ? n : n & 0x7F | 0x80));
                                    if (n < 0x80) break;
                                }
                                flujo.Write(salida.Array, salida.Offset, salida.Count);
                                break;
                            case 0x07:                                            // fin de la sesion
                                servicio.Terminar("cerrada por el cliente");
                                flujo.WriteByte(0x07);
                                return;
                            default:
                                servicio.Terminar("conexion perdida");
                                return;
                        }
                    }
                }
                catch (IOException)
                {
                    servicio.Terminar("inactiva");
                }
            }
        }

        private static int LeerTamano(Stream flujo)
        {
            int tamano = 0;
            for (int corrimiento = 0; ; corrimiento += 7)
            {
                int b = flujo.ReadByte();
                tamano |= (b & 0x7F) << corrimiento;
                if (b < 0x80) return tamano;
            }
        }

        private static byte[] Leer(Stream flujo, int tamano)
        {
            byte[] datos = new byte[tamano];
            flujo.ReadExactly(datos);
            return datos;
        }
    }
}
