// WmsConn.IniReader example (scripts/example.sh ini): writes an INI file, reads it back and lists a section's keys.
using System;
using System.IO;

class Example
{
    static void Main()
    {
        string path = Path.Combine(Path.GetTempPath(), "wms-example.ini");
        File.WriteAllText(path, "[db]\nServer = 127.0.0.1\n");
        var ini = new WmsConn.IniReader(path);
        ini.SetValue("db", "Database", "wms");
        ini.SetValue("log", "Level", "2");
        Console.WriteLine("db.Server = " + ini.GetValue("db", "Server"));
        Console.WriteLine("db.Port (missing) = \"" + ini.GetValue("db", "Port") + "\"");
        Console.WriteLine("keys of [db]: " + string.Join(", ", ini.ReadKeys("db").ToArray()));
        Console.Write(path + ":\n" + File.ReadAllText(path));
    }
}
