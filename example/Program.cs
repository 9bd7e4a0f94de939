// Plays the desktop client's part: there is no COM here, so it creates KNmHejec directly.
// dotnet run --project example -- <server> <service> <user> <password> [<provider> <key>=<value> ...]
using System;
using System.Linq;
using KNmHejecBD;

var client = new KNmHejec();
client.Set_Appserver(args[0], args[1]);
int res = client.ProgramLogin(new object[] { args[2], args[3] }, out _, out string error);
Console.WriteLine($"{res} {error}");
if (res == 0)
{
    Console.WriteLine(client.BuscarFechaServidor());
    if (args.Length > 4)
    {
        object owner = null, delta = args.Skip(5).Select(kv => (object)kv.Split('=', 2).ToArray<object>()).ToArray();
        client.AS_ApplyUpdates(args[4], delta, -1, out _, ref owner);
        object pars = DBNull.Value;
        foreach (object[] row in (object[])client.AS_GetRecords(args[4], -1, out _, 0, "", ref pars, ref owner))
        {
            Console.WriteLine(string.Join(" ", row));
        }
    }
}
client.Dispose();
