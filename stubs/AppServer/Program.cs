// Stand-in for the application server that KNmRfoceBD talks to. It hosts IAppServerService over
// net.tcp on localhost and answers from one in-memory SQLite database shared by all sessions.
// Start: mono AppServer.exe PORT USER:PASSWORD...; it stops when its standard input ends.
using AppServerBridge.ServiceReference;
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace AppServer
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
	public class AppServerService : IAppServerService
	{
		internal static readonly Dictionary<string, string> usuarios = new Dictionary<string, string>();

		internal static readonly SqliteConnection db = new SqliteConnection("Data Source=:memory:");

		private string usuario;

		private string empresa;

		/// <summary>
		/// Prints the call and refuses it with a fault while the session has not logged in.
		/// </summary>
		private void Registrar(string operacion, object argumento)
		{
			object[] arreglo = argumento as object[];
			Console.WriteLine(operacion + " " + (arreglo != null && arreglo.Length > 0 ? arreglo[0] : argumento));
			if (this.usuario == null && operacion != "ProgramLogin")
			{
				throw new FaultException("La sesión no ha iniciado: llame a ProgramLogin antes de " + operacion);
			}
		}

		/// <summary>
		/// Runs sql with the values bound in order to its ? parameters and returns the rows read.
		/// </summary>
		private static List<object[]> Consultar(string sql, object[] valores, out string[] columnas)
		{
			List<object[]> filas = new List<object[]>();
			lock (db)
			{
				using (SqliteCommand comando = new SqliteCommand(sql, db))
				{
					foreach (object valor in valores)
					{
						comando.Parameters.Add(new SqliteParameter { Value = valor });
					}
					using (SqliteDataReader lector = comando.ExecuteReader())
					{
						columnas = new string[lector.FieldCount];
						for (int i = 0; i < columnas.Length; i++)
						{
							columnas[i] = lector.GetName(i);
						}
						while (lector.Read())
						{
							object[] fila = new object[columnas.Length];
							lector.GetValues(fila);
							filas.Add(Array.ConvertAll(fila, v => v is DBNull ? null : v));
						}
					}
				}
			}
			return filas;
		}

		/// <summary>
		/// A data packet: a line of column names, then one line a row, values separated by tabs.
		/// </summary>
		private static string Paquete(string sql, object[] valores, out int filas)
		{
			string[] columnas;
			List<object[]> leidas = Consultar(sql, valores, out columnas);
			filas = leidas.Count;
			List<string> lineas = new List<string> { string.Join("\t", columnas) };
			foreach (object[] fila in leidas)
			{
				lineas.Add(string.Join("\t", fila));
			}
			return string.Join("\n", lineas);
		}

		private static string Tabla(string nombre)
		{
			return "\"" + nombre.Replace("\"", "\"\"") + "\"";
		}

		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			this.Registrar("AS_ApplyUpdates", ProviderName);
			string[] lineas = ((string)Delta).Split('\n');
			string[] columnas = Array.ConvertAll(lineas[0].Split('\t'), Tabla);
			string sql = "INSERT INTO " + Tabla(ProviderName) + " (" + string.Join(", ", columnas) + ") VALUES (" + string.Join(", ", Array.ConvertAll(columnas, c => "?")) + ")";
			List<string> rechazos = new List<string>();
			for (int i = 1; i < lineas.Length; i++)
			{
				try
				{
					Consultar(sql, lineas[i].Split('\t'), out columnas);
				}
				catch (SqliteException ex)
				{
					rechazos.Add(ex.Message);
				}
			}
			ErrorCount = rechazos.Count;
			return rechazos.Count == 0 ? null : string.Join("\n", rechazos);
		}

		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
		{
			this.Registrar("AS_GetRecords", ProviderName);
			if (CommandText == "")
			{
				return Paquete("SELECT * FROM " + Tabla(ProviderName), new object[0], out RecsOut);
			}
			return Paquete(CommandText, Params, out RecsOut);
		}

		public object AS_DataRequest(string ProviderName, object[] Data)
		{
			this.Registrar("AS_DataRequest", ProviderName);
			string[] columnas;
			return Convert.ToInt32(Consultar("SELECT COUNT(*) FROM " + Tabla(ProviderName), new object[0], out columnas)[0][0]);
		}

		public object AS_GetProviderNames()
		{
			this.Registrar("AS_GetProviderNames", null);
			string[] columnas;
			List<object[]> tablas = Consultar("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", new object[0], out columnas);
			return string.Join("\n", tablas.ConvertAll(t => t[0]));
		}

		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			this.Registrar("AS_GetParams", ProviderName);
			int filas;
			return Paquete("SELECT * FROM " + Tabla(ProviderName) + " LIMIT 0", new object[0], out filas);
		}

		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			this.Registrar("AS_RowRequest", ProviderName);
			string[] columnas;
			Consultar("SELECT * FROM " + Tabla(ProviderName) + " LIMIT 0", new object[0], out columnas);
			int filas;
			return Paquete("SELECT * FROM " + Tabla(ProviderName) + " WHERE " + Tabla(columnas[0]) + " = ?", new object[] { Row }, out filas);
		}

		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			this.Registrar("AS_Execute", ProviderName);
			string[] columnas;
			Consultar(CommandText, new object[] { Params }, out columnas);
		}

		public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			this.Registrar("ProgramLogin", pDataIN);
			string clave;
			if (usuarios.TryGetValue((string)pDataIN[0], out clave) && clave == (string)pDataIN[1])
			{
				this.usuario = (string)pDataIN[0];
				pDataOUT = new object[] { this.usuario };
				pStError = "";
				return 0;
			}
			pDataOUT = new object[0];
			pStError = "El usuario o la contraseña son incorrectos";
			return 1;
		}

		public int Generic(object[] pDataIN, out object[] pDataOUT)
		{
			this.Registrar("Generic", pDataIN);
			pDataOUT = pDataIN;
			return pDataIN.Length;
		}

		public DateTime BuscarFechaServidor()
		{
			this.Registrar("BuscarFechaServidor", null);
			return DateTime.Now;
		}

		public void ActualizarSalidas(string pStCodProg)
		{
			this.Registrar("ActualizarSalidas", pStCodProg);
		}

		public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
		{
			this.Registrar("BuscarPathProgramaArreglo", pArrPrograma);
			pDataOUT = Array.ConvertAll(pArrPrograma, p => (object)(this.empresa + "/" + pStCodUsua + "/" + p));
		}

		public int GenerarRMT(object[] pDataIN)
		{
			this.Registrar("GenerarRMT", pDataIN);
			return pDataIN.Length;
		}

		public void AsignaEmpresa(object[] pDataIN)
		{
			this.Registrar("AsignaEmpresa", pDataIN);
			this.empresa = (string)pDataIN[0];
		}

		public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			this.Registrar("EjecutarSQL", pDataIN);
			try
			{
				string[] columnas;
				object[] valores = new object[pDataIN.Length - 1];
				Array.Copy(pDataIN, 1, valores, 0, valores.Length);
				pDataOUT = Consultar((string)pDataIN[0], valores, out columnas).ConvertAll(f => (object)f).ToArray();
				pStError = "";
				return 0;
			}
			catch (SqliteException ex)
			{
				pDataOUT = new object[0];
				pStError = ex.Message;
				return 1;
			}
		}
	}

	public static class Program
	{
		public static void Main(string[] args)
		{
			for (int i = 1; i < args.Length; i++)
			{
				string[] par = args[i].Split(new[] { ':' }, 2);
				AppServerService.usuarios[par[0]] = par[1];
			}
			AppServerService.db.Open();
			string direccion = "net.tcp://localhost:" + args[0] + "/";
			ServiceHost host = new ServiceHost(typeof(AppServerService));
			host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None), direccion);
			host.Open();
			Console.WriteLine("Servidor de aplicaciones escuchando en " + direccion);
			while (Console.ReadLine() != null)
			{
			}
			host.Close();
		}
	}
}
