/*
 * Tests KNmRfoce end to end against the AppServer process that Servidor runs. Each test builds a
 * client, usually logged in through Servidor.Conectar, calls one group of its methods, and
 * compares the returned strings, counts and arrays with what the server's SQLite database holds.
 * Tests in this class share one server process and so one database, which is why each creates a
 * table under its own name. The reconnection tests start a private Servidor, stop and restart it,
 * and expect the client to log in again by itself before retrying the call.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmRfoceBD.Tests
{
	/// <summary>
	/// xUnit builds one Servidor for all tests in this class and disposes it at the end, so one
	/// test's tables and server output are visible to the others.
	/// </summary>
	public class KNmRfoceTests : IClassFixture<Servidor>
	{
		private readonly Servidor servidor;

		public KNmRfoceTests(Servidor servidor)
		{
			this.servidor = servidor;
		}

		/// <summary>
		/// Logs in and creates a table of its own, with rows (1, Ana) and (2, Luis).
		/// </summary>
		private KNmRfoce ConTabla(string tabla)
		{
			KNmRfoce cliente = this.servidor.Conectar();
			object datos;
			string error;
			// The PRIMARY KEY on id makes a second row with id 1 fail, which the AS_ApplyUpdates
			// test relies on. The table name must be unused in the shared database, or CREATE
			// TABLE returns 1.
			Assert.Equal(0, cliente.EjecutarSQL(new object[] { "CREATE TABLE " + tabla + " (id INTEGER PRIMARY KEY, nombre TEXT)" }, out datos, out error));
			Assert.Equal(0, cliente.EjecutarSQL(new object[] { "INSERT INTO " + tabla + " VALUES (?, ?), (?, ?)", 1, "Ana", 2, "Luis" }, out datos, out error));
			return cliente;
		}

		[Fact]
		public void ProgramLogin_AceptaElParYRechazaUnaClaveErrada()
		{
			KNmRfoce cliente = new KNmRfoce();
			cliente.Set_Appserver("localhost", this.servidor.Puerto);
			object datos;
			string error;
			// A refused login still allows a second attempt on the same client, because the server
			// sets its session user only when the pair matches.
			Assert.Equal(1, cliente.ProgramLogin(new object[] { "ana", "mala" }, out datos, out error));
			Assert.Contains("contraseña", error);
			Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "secreta" }, out datos, out error));
			Assert.Equal(new object[] { "ana" }, (object[])datos);
		}

		[Fact]
		public void AS_GetRecords_EnvuelveUnValorNormalizaDBNullYLimpiaParams()
		{
			KNmRfoce cliente = this.ConTabla("lectura");
			int filas;
			object parametros = 2;
			object dueno = null;
			// A single value as Params is expected to reach the server as a one-element array.
			// With id = 2 the packet is the header nombre and the single row Luis, so RecsOut is
			// 1, and the ref argument comes back as an empty string.
			Assert.Equal("nombre\nLuis", cliente.AS_GetRecords("lectura", -1, out filas, 0, "SELECT nombre FROM lectura WHERE id = ?", ref parametros, ref dueno));
			Assert.Equal(1, filas);
			Assert.Equal("", parametros);
			parametros = new object[] { 1, "Ana" };
			Assert.Equal("id\n1", cliente.AS_GetRecords("lectura", -1, out filas, 0, "SELECT id FROM lectura WHERE id = ? AND nombre = ?", ref parametros, ref dueno));
			parametros = DBNull.Value;
			// A null command text with DBNull params is expected to read the whole table. The
			// server does that only for an empty command text, so null must arrive as empty: the
			// header id, nombre, then rows 1 Ana and 2 Luis.
			Assert.Equal("id\tnombre\n1\tAna\n2\tLuis", cliente.AS_GetRecords("lectura", -1, out filas, 0, null, ref parametros, ref dueno));
			Assert.Equal(2, filas);
			Assert.Equal("", parametros);
		}

		[Fact]
		public void LecturasDelProveedor()
		{
			KNmRfoce cliente = this.ConTabla("proveedor");
			object dueno = null;
			Assert.Contains("proveedor", ((string)cliente.AS_GetProviderNames()).Split('\n'));
			Assert.Equal("id\tnombre", cliente.AS_GetParams("proveedor", ref dueno));
			// AS_RowRequest matches Row against the first column, id, so 2 selects Luis;
			// AS_DataRequest counts the table's rows, here 2.
			Assert.Equal("id\tnombre\n2\tLuis", cliente.AS_RowRequest("proveedor", 2, 0, ref dueno));
			Assert.Equal(2, cliente.AS_DataRequest("proveedor", DBNull.Value));
		}

		[Fact]
		public void AS_ApplyUpdates_DevuelveDBNullSinRechazosYCuentaLosRechazados()
		{
			KNmRfoce cliente = this.ConTabla("escritura");
			int errores;
			object dueno = null;
			// The server returns null when no insert failed, and the client is expected to turn
			// that into DBNull.
			Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("escritura", "id\tnombre\n3\tEva", -1, out errores, ref dueno));
			Assert.Equal(0, errores);
			// Of the rows 1 Otra and 4 Ivan, id 1 breaks the primary key and is rejected with
			// SQLite's message, while 4 is inserted. That gives one error and rows 1, 2, 3 and 4,
			// for a count of 4.
			Assert.IsType<string>(cliente.AS_ApplyUpdates("escritura", "id\tnombre\n1\tOtra\n4\tIvan", -1, out errores, ref dueno));
			Assert.Equal(1, errores);
			Assert.Equal(4, cliente.AS_DataRequest("escritura", DBNull.Value));
		}

		[Fact]
		public void AS_Execute_CambiaLoQueLeeAS_GetRecords()
		{
			KNmRfoce cliente = this.ConTabla("ejecucion");
			object parametros = 1;
			object dueno = null;
			cliente.AS_Execute("ejecucion", "DELETE FROM ejecucion WHERE id = ?", ref parametros, ref dueno);
			int filas;
			parametros = DBNull.Value;
			// An empty command text reads the whole table, and only Luis is left after the delete
			// of id 1.
			Assert.Equal("id\tnombre\n2\tLuis", cliente.AS_GetRecords("ejecucion", -1, out filas, 0, "", ref parametros, ref dueno));
		}

		[Fact]
		public void EjecutarSQL_DevuelveLasFilasOUnoConElMensaje()
		{
			KNmRfoce cliente = this.ConTabla("sql");
			object datos;
			string error;
			Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT nombre FROM sql WHERE id > ?", 0 }, out datos, out error));
			// Each row comes back as its own object array, and id > 0 matches both rows.
			Assert.Equal(new object[] { new object[] { "Ana" }, new object[] { "Luis" } }, (object[])datos);
			Assert.Equal(1, cliente.EjecutarSQL(new object[] { "SELECT * FROM no_existe" }, out datos, out error));
			Assert.Contains("no_existe", error);
		}

		[Fact]
		public void LlamadasDelServidor()
		{
			KNmRfoce cliente = this.servidor.Conectar();
			object datos;
			// DBNull as input is expected to become a one-element array holding an empty string,
			// which the server echoes back and counts as 1.
			Assert.Equal(1, cliente.Generic(DBNull.Value, out datos));
			Assert.Equal(new object[] { "" }, (object[])datos);
			Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
			cliente.ActualizarSalidas("P7");
			// Recibio looks through the server's printed lines for the one this call produces,
			// dropping every earlier line it reads.
			Assert.True(this.servidor.Recibio("ActualizarSalidas P7"));
			cliente.AsignaEmpresa(new object[] { "E1" });
			cliente.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "", "U", "u1", out datos);
			// The server joins the company set by AsignaEmpresa, the user code and each program
			// with slashes.
			Assert.Equal(new object[] { "E1/u1/P1", "E1/u1/P2" }, (object[])datos);
			Assert.Equal(3, cliente.GenerarRMT(new object[] { "a", "b", "c" }));
		}

		[Fact]
		public void UnFalloDelServidorLlegaComoCOMExceptionConSuTexto()
		{
			KNmRfoce cliente = new KNmRfoce();
			cliente.Set_Appserver("localhost", this.servidor.Puerto);
			// Without a login, the server refuses the call with a fault naming ProgramLogin, which
			// is expected to surface as a COMException carrying that text.
			COMException ex = Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
			Assert.Contains("ProgramLogin", ex.Message);
		}

		[Fact]
		public void Dispose_CierraElCanal()
		{
			KNmRfoce cliente = this.servidor.Conectar();
			cliente.Dispose();
			object datos;
			COMException ex = Assert.Throws<COMException>(() => cliente.Generic(DBNull.Value, out datos));
			Assert.Contains("Disposed", ex.Message);
		}

		[Fact]
		public void Reconexion_RepiteElIngresoYReintenta()
		{
			using (Servidor propio = new Servidor())
			{
				KNmRfoce cliente = propio.Conectar();
				// Stopping and restarting on the same port drops the session and the in-memory
				// database. The next call can succeed only if the client logs in again and
				// retries; here it selects the parameter 5 as column x.
				propio.Dispose();
				propio.Iniciar();
				int filas;
				object parametros = 5;
				object dueno = null;
				Assert.Equal("x\n5", cliente.AS_GetRecords("", -1, out filas, 0, "SELECT ? AS x", ref parametros, ref dueno));
				propio.Dispose();
				propio.Iniciar();
				object datos;
				string error;
				Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT 7" }, out datos, out error));
				// SQLite returns integers as Int64, hence 7L.
				Assert.Equal(new object[] { new object[] { 7L } }, (object[])datos);
			}
		}

		[Fact]
		public void Reconexion_ConUnIngresoRechazadoLanzaElTextoDelServidor()
		{
			using (Servidor propio = new Servidor())
			{
				// Conectar ignores the login result, so this client holds a rejected password.
				// When it logs in again after the restart, the server's refusal text is expected
				// in the exception.
				KNmRfoce cliente = propio.Conectar("mala");
				propio.Dispose();
				propio.Iniciar();
				int filas;
				object parametros = DBNull.Value;
				object dueno = null;
				COMException ex = Assert.Throws<COMException>(() => cliente.AS_GetRecords("", -1, out filas, 0, "SELECT 1", ref parametros, ref dueno));
				Assert.Contains("contraseña", ex.Message);
			}
		}

		[Fact]
		public void ProgramLogin_SinServidorDevuelveUnoConElMensaje()
		{
			// The server is disposed without a restart, so nothing listens on the port.
			// ProgramLogin is expected to report this as 1 with a message rather than throw.
			Servidor propio = new Servidor();
			KNmRfoce cliente = propio.Conectar();
			propio.Dispose();
			object datos;
			string error;
			Assert.Equal(1, cliente.ProgramLogin(new object[] { "ana", "secreta" }, out datos, out error));
			Assert.False(string.IsNullOrEmpty(error));
		}
	}
}
