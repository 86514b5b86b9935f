// Plays the desktop client's part: mono Client.exe HOST PORT USER PASSWORD
using KNmRfoceBD;
using System;

namespace Client
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			// Without COM, the object is created directly, as COM would create it.
			KNmRfoce servidor = new KNmRfoce();
			servidor.Set_Appserver(args[0], args[1]);
			object datos;
			string error;
			int resultado = servidor.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
			Console.WriteLine("ProgramLogin: " + resultado + " " + error);
			if (resultado == 0)
			{
				Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());
				servidor.EjecutarSQL(new object[] { "CREATE TABLE clientes (id INTEGER, nombre TEXT)" }, out datos, out error);
				servidor.EjecutarSQL(new object[] { "INSERT INTO clientes VALUES (?, ?), (?, ?)", 1, "Ana", 2, "Luis" }, out datos, out error);
				int filas;
				object parametros = DBNull.Value;
				object dueno = null;
				Console.WriteLine("AS_GetRecords:\n" + servidor.AS_GetRecords("clientes", -1, out filas, 0, null, ref parametros, ref dueno));
			}
			servidor.Dispose();
		}
	}
}
