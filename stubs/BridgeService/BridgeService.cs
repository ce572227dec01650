// Stand-in for the remote service that KAcPrpic calls: a ServiceHost under Mono that answers
// every operation of IBridgeServiceContract from its input and from one in-memory SQLite
// database, which lives as long as the process. Start: mono BridgeService.exe PORT
namespace KAcPrpicBD.BridgeService
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.ServiceModel.Dispatcher;
    using System.Threading;
    using System.Xml;
    using Mono.Data.Sqlite;
    using KAcPrpicBD.ServiceReference;

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class BridgeService : IBridgeServiceContract
    {
        private static readonly SqliteConnection db = new SqliteConnection("Data Source=:memory:");
        private string usuario;
        private string empresa;

        static void Main(string[] args)
        {
            db.Open();
            var host = new ServiceHost(typeof(BridgeService));
            var endpoint = host.AddServiceEndpoint(typeof(IBridgeServiceContract), new NetTcpBinding(SecurityMode.None),
                                                   "net.tcp://localhost:" + args[0] + "/KAcPrpicWCF");
            foreach (var operacion in endpoint.Contract.Operations)
            {
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new SerializadorConTipos(operacion));
            }
            endpoint.Behaviors.Add(new Correlacion());
            host.Open();
            Console.WriteLine("BridgeService escuchando en " + endpoint.Address);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Mono ignores [ServiceKnownType] on synchronous operations, so each operation's
        /// serializer is handed its known types here.
        /// </summary>
        private class SerializadorConTipos : DataContractSerializerOperationBehavior
        {
            private readonly OperationDescription operacion;

            public SerializadorConTipos(OperationDescription operacion) : base(operacion)
            {
                this.operacion = operacion;
            }

            public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
            {
                return new DataContractSerializer(type, name, ns, knownTypes.Concat(operacion.KnownTypes));
            }
        }

        /// <summary>
        /// Mono sends a fault without RelatesTo, and the .NET client can match no reply to its
        /// request without it: the request's MessageId is put there.
        /// </summary>
        private class Correlacion : IEndpointBehavior, IDispatchMessageInspector
        {
            public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
            {
                return request.Headers.MessageId;
            }

            public void BeforeSendReply(ref Message reply, object correlationState)
            {
                if (reply.Headers.RelatesTo == null)
                    reply.Headers.RelatesTo = (UniqueId)correlationState;
            }

            public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
            {
                endpointDispatcher.DispatchRuntime.MessageInspectors.Add(this);
            }

            public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
            public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }
            public void Validate(ServiceEndpoint endpoint) { }
        }

        #region Base de datos
        /// <summary>
        /// Runs the work on the shared database for a logged-in session; any error of the work
        /// reaches the client as a FaultException with its message (IncludeExceptionDetailInFaults).
        /// </summary>
        private T Sesion<T>(Func<T> trabajo)
        {
            if (usuario == null)
                throw new FaultException("No hay sesión: llame primero a ProgramLogin");
            lock (db)
                return trabajo();
        }

        private static SqliteCommand Comando(string sql, object[] valores)
        {
            var cmd = new SqliteCommand(sql, db);
            foreach (var valor in valores ?? new object[0])
                cmd.Parameters.Add(new SqliteParameter { Value = valor });
            return cmd;
        }

        /// <summary>
        /// Runs sql with the values as positional parameters: its rows as object[], at most max of
        /// them (-1: all), SQL NULL as null; for a statement without rows, [rows affected].
        /// </summary>
        private static object[] Ejecutar(string sql, object[] valores, int max)
        {
            using (var cmd = Comando(sql, valores))
            using (var lector = cmd.ExecuteReader())
            {
                if (lector.FieldCount == 0)
                    return new object[] { lector.RecordsAffected };
                var filas = new List<object>();
                while ((max < 0 || filas.Count < max) && lector.Read())
                {
                    var fila = new object[lector.FieldCount];
                    lector.GetValues(fila);
                    filas.Add(fila.Select(v => v is DBNull ? null : v).ToArray());
                }
                return filas.ToArray();
            }
        }

        private static string Tabla(string nombre)
        {
            return "\"" + nombre.Replace("\"", "\"\"") + "\"";
        }

        private static string[] Columnas(string tabla)
        {
            using (var cmd = Comando("select * from " + Tabla(tabla) + " limit 0", null))
            using (var lector = cmd.ExecuteReader())
                return Enumerable.Range(0, lector.FieldCount).Select(lector.GetName).ToArray();
        }
        #endregion

        #region IBridgeServiceContract
        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            if (pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "Falta el usuario o la contraseña";
                return 1;
            }
            usuario = (string)pDataIN[0];
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pStError = "";
            try
            {
                pDataOUT = Sesion(() => Ejecutar((string)pDataIN[0], pDataIN.Skip(1).ToArray(), -1));
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }

        /// <summary>
        /// The contract declares no known types for this operation, so the table names travel as
        /// one string, separated by commas.
        /// </summary>
        public object AS_GetProviderNames()
        {
            return Sesion(() => string.Join(",", Ejecutar("select name from sqlite_master where type = 'table'", null, -1)
                                                 .Select(fila => ((object[])fila)[0])));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            var valores = Params;
            var filas = Sesion(() => string.IsNullOrEmpty(CommandText)
                ? Ejecutar("select * from " + Tabla(ProviderName), null, Count)
                : Ejecutar(CommandText, valores, Count));
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            var errores = Sesion(() =>
            {
                var mensajes = new List<object>();
                foreach (object[] fila in (object[])Delta)
                {
                    try
                    {
                        var marcas = string.Join(", ", fila.Select(v => "?"));
                        Ejecutar("insert or replace into " + Tabla(ProviderName) + " values (" + marcas + ")", fila, -1);
                    }
                    catch (SqliteException ex)
                    {
                        mensajes.Add(ex.Message);
                    }
                }
                return mensajes.ToArray();
            });
            ErrorCount = errores.Length;
            return errores.Length == 0 ? null : errores;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Sesion(() => Ejecutar("select * from " + Tabla(ProviderName) + " where " + Tabla(Columnas(ProviderName)[0]) + " = ?",
                                         new[] { Row }, 1).FirstOrDefault());
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Sesion(() => Columnas(ProviderName).Cast<object>().ToArray());
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Sesion(() => Data);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            var valores = Params as object[] ?? new[] { Params };
            Params = Sesion(() => Ejecutar(CommandText, valores, -1)[0]);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = Sesion(() => (string)pDataIN[0]);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = Sesion(() => new object[] { usuario, empresa }.Concat(pDataIN).ToArray());
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return Sesion(() => DateTime.Now);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion(() =>
            {
                Ejecutar("create table if not exists SALIDAS (PROGRAMA, USUARIO, FECHA)", null, -1);
                return Ejecutar("insert into SALIDAS values (?, ?, ?)", new object[] { pStCodProg, usuario, DateTime.Now }, -1);
            });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = Sesion(() => pArrPrograma.Select(codigo => (object)Path.Combine(AppDomain.CurrentDomain.BaseDirectory, codigo + ".exe")).ToArray());
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return Sesion(() => pDataIN.Length);
        }
        #endregion
    }
}
