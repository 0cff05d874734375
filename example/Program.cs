// The desktop client's part: mono Example.exe HOST PORT USER
using System;
using KNmDespaBD;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Builds the console text for a reply: object arrays recursively in brackets, byte arrays
        /// as hyphen-separated hex pairs, and null kept apart from DBNull; for example { "a", new
        /// byte[] { 1, 2 } } prints as [a, 01-02].
        /// </summary>
        private static string Texto(object valor)
        {
            if (valor is object[])
            {
                return "[" + string.Join(", ", Array.ConvertAll((object[])valor, Texto)) + "]";
            }
            if (valor is byte[])
            {
                return BitConverter.ToString((byte[])valor);
            }
            return valor == null ? "null" : valor is DBNull ? "DBNull" : valor.ToString();
        }

        /// <summary>
        /// args are read by index as host, port and user name, so fewer than three arguments ends
        /// in an IndexOutOfRangeException.
        /// </summary>
        public static void Main(string[] args)
        {
            KNmDespa despa = new KNmDespa();
            despa.Set_Appserver(args[0], args[1]);
            object datos;
            string error;
            // A result of 1 means the login failed; the reason comes back in error and the run
            // stops there, so none of the later calls is made.
            if (despa.ProgramLogin(new object[] { args[2] }, out datos, out error) == 1)
            {
                Console.WriteLine("ProgramLogin: " + error);
                return;
            }
            Console.WriteLine("ProgramLogin: " + Texto(datos));
            // datos is reused as the out target of each call, so each print shows only the latest
            // reply.
            int resultado = despa.Generic(new object[] { "CONSULTA", 1 }, out datos);
            Console.WriteLine("Generic: " + resultado + " " + Texto(datos));
            resultado = despa.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error);
            Console.WriteLine("EjecutarSQL: " + resultado + " " + Texto(datos) + " " + error);
            Console.WriteLine("BuscarFechaServidor: " + despa.BuscarFechaServidor());
            despa.AsignaEmpresa(new object[] { "EMP01" });
            Console.WriteLine("AsignaEmpresa: EMP01");
            despa.ActualizarSalidas("NM001");
            Console.WriteLine("ActualizarSalidas: NM001");
            despa.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "modo=1", "A", args[2], out datos);
            Console.WriteLine("BuscarPathProgramaArreglo: " + Texto(datos));
            Console.WriteLine("GenerarRMT: " + despa.GenerarRMT(new object[] { "RMT", 2026 }));

            int cuenta;
            // cuenta is overwritten by each out argument, and propietario goes by ref, so whatever
            // a call hands back is what the next provider call sends.
            object propietario = "";
            object paquete = new byte[] { 1, 2, 3 };
            Console.WriteLine("AS_ApplyUpdates: " + Texto(despa.AS_ApplyUpdates("Empleados", paquete, 0, out cuenta, ref propietario)) + " errores " + cuenta);
            // parametros starts as DBNull for AS_GetRecords and is later set to an empty string
            // for AS_Execute, whose ref value is printed afterwards.
            object parametros = DBNull.Value;
            Console.WriteLine("AS_GetRecords: " + Texto(despa.AS_GetRecords("Empleados", -1, out cuenta, 0, null, ref parametros, ref propietario)) + " registros " + cuenta);
            Console.WriteLine("AS_GetProviderNames: " + Texto(despa.AS_GetProviderNames()));
            Console.WriteLine("AS_DataRequest: " + Texto(despa.AS_DataRequest("Empleados", new object[] { 1, 2 })));
            propietario = "dueño";
            Console.WriteLine("AS_GetParams: " + Texto(despa.AS_GetParams("Empleados", ref propietario)));
            Console.WriteLine("AS_RowRequest: " + Texto(despa.AS_RowRequest("Empleados", 7, 0, ref propietario)));
            parametros = "";
            despa.AS_Execute("Empleados", "DELETE FROM EMPLEADOS", ref parametros, ref propietario);
            Console.WriteLine("AS_Execute: " + Texto(parametros));
            // Dispose runs only when no call above has thrown, since nothing here catches
            // exceptions.
            despa.Dispose();
        }
    }
}
