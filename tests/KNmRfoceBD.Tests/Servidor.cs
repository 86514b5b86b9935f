/*
 * Runs AppServer.exe under mono as a child process on a loopback port chosen once. Each line the
 * process prints goes into a blocking queue, which Iniciar and Recibio read to learn that the
 * server is listening or has handled a call. Dispose ends the process by closing its standard
 * input, and Iniciar can then start a new one on the same port, which is how tests simulate a
 * restart.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace KNmRfoceBD.Tests
{
	/// <summary>
	/// Runs the stand-in application server (stubs/AppServer) on a free loopback port, with the
	/// user ana:secreta.
	/// </summary>
	public sealed class Servidor : IDisposable
	{
		private readonly BlockingCollection<string> lineas = new BlockingCollection<string>();

		private Process proceso;

		public readonly string Puerto;

		public Servidor()
		{
			// Binding to port 0 lets the system pick a free port, which is read back and released
			// before the server binds it.
			TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
			libre.Start();
			this.Puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
			libre.Stop();
			this.Iniciar();
		}

		public void Iniciar()
		{
			ProcessStartInfo inicio = new ProcessStartInfo("mono", "AppServer.exe " + this.Puerto + " ana:secreta");
			inicio.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
			inicio.UseShellExecute = false;
			inicio.RedirectStandardInput = true;
			inicio.RedirectStandardOutput = true;
			this.proceso = Process.Start(inicio);
			this.proceso.OutputDataReceived += (s, e) => { if (e.Data != null) this.lineas.Add(e.Data); };
			this.proceso.BeginOutputReadLine();
			if (!this.Recibio("Servidor de aplicaciones escuchando"))
			{
				throw new InvalidOperationException("El servidor no inició en el puerto " + this.Puerto);
			}
		}

		/// <summary>
		/// Waits for a line of the server's output that starts with the text.
		/// </summary>
		public bool Recibio(string texto)
		{
			string linea;
			// Each wait for a line lasts up to 10 seconds, and lines that don't match are
			// consumed, so a later call can't find them.
			while (this.lineas.TryTake(out linea, 10000))
			{
				if (linea.StartsWith(texto))
				{
					return true;
				}
			}
			return false;
		}

		public KNmRfoce Conectar(string clave = "secreta")
		{
			KNmRfoce cliente = new KNmRfoce();
			cliente.Set_Appserver("localhost", this.Puerto);
			object datos;
			string error;
			// The login result is ignored, so a client with a wrong password can still be built.
			cliente.ProgramLogin(new object[] { "ana", clave }, out datos, out error);
			return cliente;
		}

		public void Dispose()
		{
			this.proceso.StandardInput.Close();
			this.proceso.WaitForExit();
		}
	}
}
