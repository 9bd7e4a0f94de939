// Stand-in for the application server behind IKNmHejecWCF, which cannot be had here. It keeps its
// providers in memory and computes every answer from what it receives and holds. Runs under Mono:
//   mono KNmHejecServer.exe <port> <user>=<password> [<user>=<password> ...]
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Text.RegularExpressions;
using KNmHejecBD.ServiceReference;

namespace KNmHejecServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    class Server : IKNmHejecWCF
    {
        public static readonly Dictionary<string, string> Passwords = new Dictionary<string, string>();
        // A provider's name to its rows; a row is an object[] whose first value is its key.
        static readonly Dictionary<string, List<object[]>> Providers = new Dictionary<string, List<object[]>>();

        string user;
        object company;

        // Every operation but ProgramLogin needs a session that has signed in.
        string SignedInUser()
        {
            if (user == null) { throw new FaultException("Debe iniciar sesión"); }
            return user;
        }

        // A provider's rows; one that holds none yet is not added by a read.
        static List<object[]> Rows(string provider)
        {
            List<object[]> rows;
            return Providers.TryGetValue(provider, out rows) ? rows : new List<object[]>();
        }

        // Returns the provider's number of rows afterwards.
        static int Store(string provider, object[] row)
        {
            lock (Providers)
            {
                var rows = Providers[provider] = Rows(provider);
                int i = rows.FindIndex(r => Equals(r[0], row[0]));
                if (i >= 0) { rows[i] = row; } else { rows.Add(row); }
                return rows.Count;
            }
        }

        static object[] Find(string provider, Func<object, bool> key)
        {
            lock (Providers) { return Rows(provider).Where(r => key(r[0])).ToArray<object>(); }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string password;
            if (Passwords.TryGetValue((string)pDataIN[0], out password) && password == (string)pDataIN[1])
            {
                user = (string)pDataIN[0];
                pDataOUT = new object[] { user };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Usuario o clave no válidos";
            return 1;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            SignedInUser();
            var errors = new List<object>();
            foreach (var item in (object[])Delta)
            {
                if (item is object[]) { Store(ProviderName, (object[])item); } else { errors.Add(item); }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : errors.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            SignedInUser();
            object key = Params[0];
            var rows = Find(ProviderName, k => "".Equals(key) || Equals(k, key));
            if (Count >= 0) { rows = rows.Take(Count).ToArray(); }
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            SignedInUser();
            return Find(ProviderName, k => Data.Contains(k));
        }

        public object AS_GetProviderNames()
        {
            SignedInUser();
            lock (Providers) { return string.Join(",", Providers.Keys); }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            SignedInUser();
            return Find(ProviderName, k => true).Select(r => ((object[])r)[0]).ToArray();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            SignedInUser();
            return Find(ProviderName, k => Equals(k, Row)).FirstOrDefault();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            SignedInUser();
            if (!"DELETE".Equals(CommandText, StringComparison.OrdinalIgnoreCase))
            {
                throw new FaultException("Comando no soportado: " + CommandText);
            }
            var keys = Params as object[] ?? new[] { Params };
            lock (Providers) { Rows(ProviderName).RemoveAll(r => keys.Contains(r[0])); }
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            SignedInUser();
            company = pDataIN[0];
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new object[] { SignedInUser(), company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            SignedInUser();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Store("SALIDAS", new object[] { pStCodProg, SignedInUser() });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            SignedInUser();
            pDataOUT = pArrPrograma.Select(p =>
            {
                var row = (object[])Find("PROGRAMAS", k => Equals(k, p)).FirstOrDefault();
                return row == null ? "" : row[1];
            }).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            SignedInUser();
            return Store("RMT", pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            SignedInUser();
            var select = Regex.Match((string)pDataIN[0], @"^\s*SELECT\s+\*\s+FROM\s+(\S+)\s*$", RegexOptions.IgnoreCase);
            pDataOUT = select.Success ? Find(select.Groups[1].Value, k => true) : new object[0];
            pStError = select.Success ? "" : "Sentencia no soportada: " + pDataIN[0];
            return select.Success ? 0 : 1;
        }
    }

    // Mono reads no [ServiceKnownType]: each operation's serializer is told of object[] here.
    class ArraySerializerBehavior : DataContractSerializerOperationBehavior
    {
        public ArraySerializerBehavior(OperationDescription operation) : base(operation) { }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            var known = new List<Type>(knownTypes ?? new Type[0]) { typeof(object[]) };
            return base.CreateSerializer(type, name, ns, known);
        }
    }

    // Mono's own fault reply has no RelatesTo and loses the text, so the reply is built here.
    class FaultReplyHandler : IErrorHandler
    {
        public bool HandleError(Exception error) { return true; }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Sender"), error.Message),
                "http://www.w3.org/2005/08/addressing/soap/fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            foreach (var pair in args.Skip(1).Select(a => a.Split(new[] { '=' }, 2)))
            {
                Server.Passwords[pair[0]] = pair[1];
            }
            string address = "net.tcp://localhost:" + args[0] + "/KNmHejecWCF";
            var host = new ServiceHost(typeof(Server));
            var endpoint = host.AddServiceEndpoint(typeof(IKNmHejecWCF), new NetTcpBinding(SecurityMode.None), address);
            foreach (var operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new ArraySerializerBehavior(operation));
            }
            host.Open();
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
            {
                dispatcher.ErrorHandlers.Add(new FaultReplyHandler());
            }
            Console.WriteLine("Escuchando en " + address);
            Console.ReadLine();
            host.Abort();
        }
    }
}
