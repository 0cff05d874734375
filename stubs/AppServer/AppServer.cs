// Stand-in for the application server that KNmDespa calls: it hosts the contract of
// src/ServiceReference/IAppServerService.cs with a session, and answers from the arguments of each
// call and from what earlier calls stored. It runs no SQL and has no data of its own.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmDespaBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IAppServerService
    {
        /// <summary>
        /// One line a call served, operation and arguments, as they are printed.
        /// </summary>
        public static readonly List<string> Llamadas = new List<string>();
        /// <summary>
        /// The data packet stored for each provider name, shared by all sessions.
        /// </summary>
        private static readonly ConcurrentDictionary<string, object> paquetes = new ConcurrentDictionary<string, object>();
        private string usuario;
        private string empresa;

        public static void Main(string[] args)
        {
            Abrir(int.Parse(args[0]));
            Console.WriteLine("Servidor de aplicaciones en net.tcp://localhost:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Opens the host on net.tcp://localhost:puerto/; it serves until it is closed.
        /// </summary>
        public static ServiceHost Abrir(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + puerto + "/");
            host.Open();
            return host;
        }

        private static string Texto(object valor)
        {
            if (valor == null)
            {
                return "null";
            }
            if (valor is string)
            {
                return "\"" + valor + "\"";
            }
            if (valor is byte[])
            {
                return "byte[" + ((byte[])valor).Length + "]";
            }
            if (valor is object[])
            {
                return "[" + string.Join(", ", ((object[])valor).Select(Texto)) + "]";
            }
            return valor.ToString();
        }

        /// <summary>
        /// Records the call and, but for ProgramLogin, refuses it in a session that has not logged in.
        /// </summary>
        private void Atender(string operacion, params object[] argumentos)
        {
            string linea = operacion + "(" + string.Join(", ", argumentos.Select(Texto)) + ")";
            Console.WriteLine(linea);
            lock (Llamadas)
            {
                Llamadas.Add(linea);
            }
            if (this.usuario == null && operacion != "ProgramLogin")
            {
                throw new FaultException("Debe ingresar con ProgramLogin antes de llamar " + operacion);
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            this.Atender("ProgramLogin", (object)pDataIN);
            object usuario = (pDataIN == null || pDataIN.Length == 0) ? null : pDataIN[0];
            pDataOUT = new object[0];
            if (usuario == null || usuario.ToString() == "")
            {
                pStError = "Falta el usuario";
                return 1;
            }
            this.usuario = usuario.ToString();
            pDataOUT = new object[] { this.usuario };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            this.Atender("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN == null ? 0 : pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            this.Atender("EjecutarSQL", (object)pDataIN);
            if (pDataIN == null || pDataIN.Length == 0 || Convert.ToString(pDataIN[0]) == "")
            {
                pDataOUT = new object[0];
                pStError = "Falta el texto SQL";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            this.Atender("GenerarRMT", (object)pDataIN);
            return pDataIN == null ? 0 : pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            this.Atender("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            this.Atender("ActualizarSalidas", pStCodProg);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            this.Atender("AsignaEmpresa", (object)pDataIN);
            this.empresa = (pDataIN == null || pDataIN.Length == 0) ? null : Convert.ToString(pDataIN[0]);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            this.Atender("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = (pArrPrograma ?? new object[0]).Select(programa => (object)(this.empresa + "/" + programa + "?" + pStParams)).ToArray();
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            this.Atender("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            paquetes[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            this.Atender("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            object paquete;
            paquetes.TryGetValue(ProviderName, out paquete);
            RecsOut = paquete == null ? 0 : 1;
            return paquete;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            this.Atender("AS_DataRequest", ProviderName, Data);
            return Data == null ? 0 : Data.Length;
        }

        public object AS_GetProviderNames()
        {
            this.Atender("AS_GetProviderNames");
            return string.Join(",", paquetes.Where(p => p.Value != null).Select(p => p.Key).OrderBy(n => n));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            this.Atender("AS_GetParams", ProviderName, OwnerData);
            return OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            this.Atender("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            this.Atender("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            Params = CommandText;
        }
    }
}
