/*
 * Runs KNmDespa against an AppServerService host opened in this process on a loopback net.tcp
 * port, one host per test instance, and checks what each call returns, what reaches the server and
 * how failures surface. ConServidor opens the host and points the client at it, and most test
 * classes log in first because the service faults every call but ProgramLogin in a session without
 * a user. Reiniciar drops the client's session while the static packet store and call log survive,
 * and Llamado reads that log, which keeps lines from every earlier test in the run.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using Xunit;

// The stand-in hosts of Mono's WCF are opened and closed one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KNmDespaBD.Tests
{
    /// <summary>
    /// Each test gets the stand-in application server on a free loopback port and a KNmDespa
    /// pointed at it, as the desktop client does.
    /// </summary>
    public abstract class ConServidor : IDisposable
    {
        private readonly int puerto;
        private ServiceHost host;
        protected readonly KNmDespa despa = new KNmDespa();
        protected object datos;
        protected string error;
        protected object propietario = "dueño";

        protected ConServidor()
        {
            // Port 0 lets the OS pick a free loopback port; the listener is stopped so the host
            // can take it, and the number is kept so Reiniciar can reopen on the same port.
            TcpListener escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            this.puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
            escucha.Stop();
            this.host = AppServerService.Abrir(this.puerto);
            this.despa.Set_Appserver("localhost", this.puerto.ToString());
        }

        protected void Ingresar(string usuario = "ana")
        {
            Assert.Equal(0, this.despa.ProgramLogin(new object[] { usuario }, out this.datos, out this.error));
        }

        /// <summary>
        /// Closes the stand-in and opens it again on the same port: the channel's session is gone.
        /// </summary>
        protected void Reiniciar()
        {
            // Closing the host ends the session that held usuario and empresa, while the static
            // paquetes and Llamadas in AppServerService keep their contents.
            this.host.Close();
            this.host = AppServerService.Abrir(this.puerto);
        }

        protected static bool Llamado(string linea)
        {
            lock (AppServerService.Llamadas)
            {
                // The service adds to this list under the same lock, so a read cannot race a call
                // being logged; lines use the service's format, with strings quoted, byte arrays
                // as byte[n] and arrays in brackets.
                return AppServerService.Llamadas.Contains(linea);
            }
        }

        public void Dispose()
        {
            this.host.Close();
        }
    }

    public class Login : ConServidor
    {
        [Fact]
        public void ProgramLogin_DevuelveElUsuario()
        {
            Assert.Equal(0, this.despa.ProgramLogin(new object[] { "ana" }, out this.datos, out this.error));
            Assert.Equal(new object[] { "ana" }, this.datos);
        }

        [Fact]
        public void ProgramLogin_SinUsuario_DevuelveUnoConElMotivo()
        {
            Assert.Equal(1, this.despa.ProgramLogin(new object[] { "" }, out this.datos, out this.error));
            Assert.Equal("Falta el usuario", this.error);
        }

        [Fact]
        public void ProgramLogin_ServidorCaido_DevuelveCeroConElTextoDeWCF()
        {
            this.Ingresar();
            this.Reiniciar();
            // The old session is gone, yet ProgramLogin is expected to return 0, with datos set to
            // the integer 0 and the failure text in error, rather than returning 1.
            Assert.Equal(0, this.despa.ProgramLogin(new object[] { "ana" }, out this.datos, out this.error));
            Assert.Equal(0, this.datos);
            Assert.False(string.IsNullOrEmpty(this.error));
        }
    }

    public class LlamadasAlServidor : ConServidor
    {
        public LlamadasAlServidor()
        {
            this.Ingresar();
        }

        [Fact]
        public void Generic_EnviaElArregloYDBNullComoVacio()
        {
            Assert.Equal(2, this.despa.Generic(new object[] { "CONSULTA", 1 }, out this.datos));
            Assert.Equal(new object[] { "CONSULTA", 1 }, this.datos);
            // DBNull.Value reaches the service as the one-element array { "" }, which it echoes
            // back along with its length 1.
            Assert.Equal(1, this.despa.Generic(DBNull.Value, out this.datos));
            Assert.Equal(new object[] { "" }, this.datos);
        }

        [Fact]
        public void EjecutarSQL_DevuelveResultadoYError()
        {
            Assert.Equal(0, this.despa.EjecutarSQL(new object[] { "SELECT 1" }, out this.datos, out this.error));
            Assert.Equal(new object[] { "SELECT 1" }, this.datos);
            Assert.Equal(1, this.despa.EjecutarSQL(new object[] { "" }, out this.datos, out this.error));
            Assert.Equal("Falta el texto SQL", this.error);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaHora()
        {
            Assert.InRange(this.despa.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void GenerarRMT_DevuelveElResultado()
        {
            Assert.Equal(3, this.despa.GenerarRMT(new object[] { "RMT", 2026, 12 }));
        }

        [Fact]
        public void AsignaEmpresa_SeUsaEnBuscarPathProgramaArreglo()
        {
            this.despa.AsignaEmpresa(new object[] { "EMP01" });
            // empresa is kept per server session, so EMP01/NM001?modo=1, built as empresa + "/" +
            // programa + "?" + pStParams, comes back only if both calls use the same session.
            this.despa.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "modo=1", "A", "ana", out this.datos);
            Assert.Equal(new object[] { "EMP01/NM001?modo=1", "EMP01/NM002?modo=1" }, this.datos);
        }

        [Fact]
        public void ActualizarSalidas_LlegaAlServidor()
        {
            this.despa.ActualizarSalidas("SALIDA-PRUEBA");
            // The call returns nothing, so only the call log shows that it arrived.
            Assert.True(Llamado("ActualizarSalidas(\"SALIDA-PRUEBA\")"));
        }
    }

    public class ProveedoresDeDatos : ConServidor
    {
        private int cuenta;

        public ProveedoresDeDatos()
        {
            this.Ingresar();
        }

        [Fact]
        public void AS_ApplyUpdates_YAS_GetRecords_GuardanYDevuelvenElPaquete()
        {
            // The service stores the bytes under Paquete and returns null, which the client is
            // expected to hand back as DBNull.Value.
            Assert.Equal(DBNull.Value, this.despa.AS_ApplyUpdates("Paquete", new byte[] { 1, 2, 3 }, 0, out this.cuenta, ref this.propietario));
            Assert.Equal(0, this.cuenta);
            object parametros = 5;
            // The value 5 travels as the array [5] and comes back as { 5 }, and the null
            // CommandText is logged as an empty string, as the Llamado line below spells out.
            Assert.Equal(new byte[] { 1, 2, 3 }, this.despa.AS_GetRecords("Paquete", -1, out this.cuenta, 0, null, ref parametros, ref this.propietario));
            Assert.Equal(1, this.cuenta);
            Assert.Equal(new object[] { 5 }, parametros);
            Assert.True(Llamado("AS_GetRecords(\"Paquete\", -1, 0, \"\", [5], \"dueño\")"));
        }

        [Fact]
        public void AS_GetProviderNames_NombraLosProveedoresConPaquete()
        {
            this.despa.AS_ApplyUpdates("Nombrado", new byte[] { 1 }, 0, out this.cuenta, ref this.propietario);
            // Every test in the run shares the packet store, so other names may be listed and only
            // the presence of Nombrado is checked.
            Assert.Contains("Nombrado", ((string)this.despa.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void AS_DataRequest_EnviaDBNullComoVacio()
        {
            Assert.Equal(1, this.despa.AS_DataRequest("Paquete", DBNull.Value));
        }

        [Fact]
        public void AS_GetParams_DevuelveLosParametros()
        {
            Assert.Equal("dueño", this.despa.AS_GetParams("Paquete", ref this.propietario));
        }

        [Fact]
        public void AS_RowRequest_DevuelveLaFila()
        {
            Assert.Equal(7, this.despa.AS_RowRequest("Paquete", 7, 0, ref this.propietario));
        }

        [Fact]
        public void AS_Execute_DevuelveLosParametros()
        {
            object parametros = "";
            // The service writes CommandText into the ref Params, and the client is expected to
            // copy that value back into parametros.
            this.despa.AS_Execute("Paquete", "DELETE FROM EMPLEADOS", ref parametros, ref this.propietario);
            Assert.Equal("DELETE FROM EMPLEADOS", parametros);
        }
    }

    public class Reconexion : ConServidor
    {
        private int cuenta;

        [Fact]
        public void AS_GetRecords_TrasReiniciarElServidor_ReconectaYVuelveAIngresar()
        {
            this.Ingresar("reconecta");
            this.despa.AS_ApplyUpdates("Reconexion", new byte[] { 4 }, 0, out this.cuenta, ref this.propietario);
            this.Reiniciar();
            object parametros = DBNull.Value;
            // The packet outlives the restart in the static store, but the new session has no
            // user, so the service would fault this call unless the client reconnected and sent
            // ProgramLogin again; getting { 4 } back shows that both happened.
            Assert.Equal(new byte[] { 4 }, this.despa.AS_GetRecords("Reconexion", -1, out this.cuenta, 0, "", ref parametros, ref this.propietario));
        }

        [Fact]
        public void EjecutarSQL_TrasReiniciarElServidor_NoReenviaLaSentencia()
        {
            this.Ingresar();
            this.Reiniciar();
            // Unlike AS_GetRecords, this statement is expected not to be retried: the client
            // raises the inactivity text, and the UPDATE never appears in the log.
            COMException excepcion = Assert.Throws<COMException>(() => this.despa.EjecutarSQL(new object[] { "UPDATE NOMINA" }, out this.datos, out this.error));
            Assert.Equal("System.TimeoutException  El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", excepcion.Message);
            Assert.False(Llamado("EjecutarSQL([\"UPDATE NOMINA\"])"));
        }

        [Fact]
        public void AS_ApplyUpdates_TrasReiniciarElServidor_NoReenviaLosCambios()
        {
            this.Ingresar();
            this.Reiniciar();
            // The change set is likewise expected never to reach the new session, which is checked
            // through its byte[1] log line.
            Assert.Throws<COMException>(() => this.despa.AS_ApplyUpdates("NoReenviado", new byte[] { 9 }, 0, out this.cuenta, ref this.propietario));
            Assert.False(Llamado("AS_ApplyUpdates(\"NoReenviado\", byte[1], 0, \"dueño\")"));
        }
    }

    public class Errores : ConServidor
    {
        [Fact]
        public void SinIngresar_DevuelveElTextoDelServidor()
        {
            // The service faults calls from a session without a user, and the client is expected
            // to pass that fault text on inside a COMException.
            COMException excepcion = Assert.Throws<COMException>(() => this.despa.Generic(new object[] { 1 }, out this.datos));
            Assert.StartsWith("Debe ingresar con ProgramLogin", excepcion.Message);
        }

        [Fact]
        public void SinSet_Appserver_NombraNullReferenceException()
        {
            // A client that never got Set_Appserver is expected to report a COMException naming
            // NullReferenceException rather than letting that exception through.
            COMException excepcion = Assert.Throws<COMException>(() => new KNmDespa().GenerarRMT(new object[] { 1 }));
            Assert.Contains("NullReferenceException", excepcion.Message);
        }

        [Fact]
        public void EjecutarSQL_SinArreglo_NombraInvalidCastException()
        {
            this.Ingresar();
            // A bare string is accepted here and is expected to fail as an InvalidCastException
            // reported through a COMException.
            COMException excepcion = Assert.Throws<COMException>(() => this.despa.EjecutarSQL("SELECT 1", out this.datos, out this.error));
            Assert.Contains("InvalidCastException", excepcion.Message);
        }

        [Fact]
        public void TiempoAgotado_SinReintento_DevuelveElMensajeDeInactividad()
        {
            this.Ingresar();
            this.Reiniciar();
            COMException excepcion = Assert.Throws<COMException>(() => this.despa.AS_GetParams("Paquete", ref this.propietario));
            // Here the type name and the text are expected to be joined with no space, unlike the
            // two spaces in the EjecutarSQL case.
            Assert.Equal("System.TimeoutException" + "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", excepcion.Message);
        }
    }

    public class Cierre : ConServidor
    {
        [Fact]
        public void Dispose_CierraElCanal()
        {
            this.Ingresar();
            this.despa.Dispose();
            // After Dispose, the next call is expected to fail with a COMException.
            Assert.Throws<COMException>(() => this.despa.Generic(new object[] { 1 }, out this.datos));
        }

        [Fact]
        public void Dispose_SinSet_Appserver_NoHaceNada()
        {
            // This passes as long as Dispose throws nothing on a client that was never given a
            // server.
            new KNmDespa().Dispose();
        }
    }
}
