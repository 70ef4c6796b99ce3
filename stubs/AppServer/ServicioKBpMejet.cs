// Stand-in: the app server's side of IKBpMejetWCF, one object per connection (the session). Every
// answer is worked out from what the call sent; there is no database behind EjecutarSQL.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KBpMejetBD.ServiceReference;

namespace AppServer
{
    public class ServicioKBpMejet : IKBpMejetWCF
    {
        private const string Ns = "http://kactus";
        private static int g_sesiones;
        /// <summary>
        /// Tablas de los proveedores, compartidas por todas las sesiones.
        /// </summary>
        private static readonly Dictionary<string, List<object>> g_tablas = new Dictionary<string, List<object>>();
        private readonly TextWriter log;
        private string g_usuario;
        private object g_empresa;
        private int g_sesion;

        public ServicioKBpMejet(TextWriter log)
        {
            this.log = log;
        }

        #region "Despacho"

        /// <summary>
        /// Lee los parametros del mensaje, llama la operacion de su Action y arma la respuesta o la falla.
        /// </summary>
        public Message Atender(Message pedido)
        {
            string accion = pedido.Headers.Action;
            string op = accion.Substring(accion.LastIndexOf('/') + 1);
            // An Action that names no operation leaves metodo null and throws here; a WCF service
            // answers it with an action-not-supported fault instead.
            MethodInfo metodo = typeof(IKBpMejetWCF).GetMethod(op);
            ParameterInfo[] parametros = metodo.GetParameters();
            object[] args = new object[parametros.Length];
            using (XmlDictionaryReader lector = pedido.GetReaderAtBodyContents())
            {
                lector.ReadStartElement(op, Ns);
                foreach (ParameterInfo p in parametros.Where(p => !p.IsOut))
                {
                    args[p.Position] = Serializador(p.ParameterType, p.Name).ReadObject(lector);
                }
            }
            Message respuesta;
            try
            {
                object resultado;
                lock (g_tablas)
                {
                    resultado = metodo.Invoke(this, args);
                }
                Escribir(op + " " + g_usuario + " " + Texto(args));
                respuesta = Message.CreateMessage(pedido.Version, accion + "Response", new Cuerpo(op, metodo, resultado, args));
            }
            catch (TargetInvocationException e)
            {
                Escribir(op + " " + g_usuario + " falla: " + e.InnerException.Message);
                // Every exception's message goes back as the fault reason; WCF by default sends it
                // only for a FaultException and hides others behind a generic fault.
                respuesta = Message.CreateMessage(pedido.Version, new FaultCode("Sender"), e.InnerException.Message, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            respuesta.Headers.RelatesTo = pedido.Headers.MessageId;
            return respuesta;
        }

        public void Terminar(string motivo)
        {
            Escribir("Sesion " + g_sesion + " de " + g_usuario + " terminada: " + motivo);
        }

        private static DataContractSerializer Serializador(Type tipo, string nombre)
        {
            return new DataContractSerializer(tipo.IsByRef ? tipo.GetElementType() : tipo, nombre, Ns, new[] { typeof(object[]) });
        }

        private static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            return arreglo != null ? "{" + string.Join(", ", arreglo.Select(Texto)) + "}" : valor is string ? "\"" + valor + "\"" : Convert.ToString(valor);
        }

        private void Escribir(string linea)
        {
            lock (log)
            {
                log.WriteLine(linea);
                log.Flush();
            }
        }

        /// <summary>
        /// Cuerpo de la respuesta: OpResult y luego cada parametro ref/out, en orden.
        /// </summary>
        private class Cuerpo : BodyWriter
        {
            private readonly string op;
            private readonly MethodInfo metodo;
            private readonly object resultado;
            private readonly object[] args;

            public Cuerpo(string op, MethodInfo metodo, object resultado, object[] args) : base(true)
            {
                this.op = op;
                this.metodo = metodo;
                this.resultado = resultado;
                this.args = args;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter escritor)
            {
                escritor.WriteStartElement(op + "Response", Ns);
                if (metodo.ReturnType != typeof(void))
                {
                    Serializador(metodo.ReturnType, op + "Result").WriteObject(escritor, resultado);
                }
                foreach (ParameterInfo p in metodo.GetParameters().Where(p => p.ParameterType.IsByRef))
                {
                    Serializador(p.ParameterType, p.Name).WriteObject(escritor, args[p.Position]);
                }
                escritor.WriteEndElement();
            }
        }

        #endregion

        #region "IKBpMejetWCF"

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave incorrectos";
                return 1;
            }
            g_usuario = (string)pDataIN[0];
            g_sesion = Interlocked.Increment(ref g_sesiones);
            pDataOUT = new object[] { g_usuario, g_sesion };
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Verificar();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Verificar();
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Verificar();
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe" + (string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams))).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Verificar();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Verificar();
            g_empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Verificar();
            pDataOUT = new object[] { pDataIN[0], g_usuario, g_empresa, g_sesion };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Tabla(ProviderName).AddRange((object[])Delta);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            List<object> tabla = Tabla(ProviderName);
            object[] filas = tabla.Take(Count == -1 ? tabla.Count : Count).ToArray();
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Verificar();
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Verificar();
            return string.Join(",", g_tablas.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Tabla(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Verificar();
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Verificar();
            Params = CommandText;
        }

        #endregion

        /// <summary>
        /// Toda llamada, salvo el login y la fecha, exige una sesion con login aceptado.
        /// </summary>
        private void Verificar()
        {
            if (g_usuario == null)
            {
                throw new FaultException("La sesion no ha iniciado con un login aceptado");
            }
        }

        private List<object> Tabla(string proveedor)
        {
            Verificar();
            if (!g_tablas.ContainsKey(proveedor))
            {
                g_tablas[proveedor] = new List<object>();
            }
            return g_tablas[proveedor];
        }
    }
}
