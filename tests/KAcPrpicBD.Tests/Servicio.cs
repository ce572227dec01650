namespace KAcPrpicBD.Tests
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Reflection;
    using Xunit;

    /// <summary>
    /// Runs the stand-in service under Mono on a free port of this machine for the tests, and
    /// joins KAcPrpic to it as the legacy client does.
    /// </summary>
    public sealed class Servicio : IDisposable
    {
        public readonly string Puerto;
        private Process proceso;

        public Servicio()
        {
            var libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            Inicia();
        }

        private void Inicia()
        {
            var exe = typeof(Servicio).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "BridgeService").Value;
            proceso = Process.Start(new ProcessStartInfo("mono", exe + " " + Puerto) { RedirectStandardOutput = true });
            // The service prints one line once it listens.
            Assert.NotNull(proceso.StandardOutput.ReadLine());
        }

        public void Reinicia()
        {
            Dispose();
            Inicia();
        }

        public KAcPrpic Conecta()
        {
            var kactus = new KAcPrpic();
            kactus.Set_Appserver("localhost", Puerto);
            Assert.Equal(0, kactus.ProgramLogin(new object[] { "ana", "clave" }, out _, out _));
            return kactus;
        }

        public void Dispose()
        {
            proceso.Kill();
            proceso.WaitForExit();
        }
    }
}
