/*
 * Makes one call of each main kind through a KBpMejet client and prints each result. It points the
 * client at the server named in the first argument and logs in with the second and third. It then
 * reads the server date, sets company 01, runs a SQL statement, writes two rows to CLIENTES, reads
 * them back and disposes the client.
 */
using System;
using KBpMejetBD;

namespace Example
{
    /// <summary>
    /// dotnet run --project examples/Example -- servidor usuario clave
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var cliente = new KBpMejet();
            cliente.Set_Appserver("Example", args[0]);
            object datos;
            string error;
            Console.WriteLine("ProgramLogin: " + cliente.ProgramLogin(new object[] { args[1], args[2] }, out datos, out error) + " " + Texto(datos) + " " + error);
            Console.WriteLine("BuscarFechaServidor: " + cliente.BuscarFechaServidor());
            cliente.AsignaEmpresa(new object[] { "01" });
            Console.WriteLine("EjecutarSQL: " + cliente.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error) + " " + Texto(datos));
            object owner = null;
            int errores, filas;
            cliente.AS_ApplyUpdates("CLIENTES", new object[] { "Ana", "Luis" }, 0, out errores, ref owner);
            object parametros = DBNull.Value;
            object registros = cliente.AS_GetRecords("CLIENTES", -1, out filas, 0, null, ref parametros, ref owner);
            Console.WriteLine("AS_GetRecords: " + filas + " " + Texto(registros));
            cliente.Dispose();
        }

        private static string Texto(object valor)
        {
            // Arrays print element by element inside braces; anything else goes through
            // Convert.ToString, which gives an empty string for null.
            return valor is object[] ? "{" + string.Join(", ", (object[])valor) + "}" : Convert.ToString(valor);
        }
    }
}
