// Stand-in for the controller's FTP service, which the PC tool (001) uses for its NC files, PARAM.DAT and
// cnc.lad. Serves a folder (the device root: /DiskC/OpenCnc/NcFiles/ is \DiskC\OpenCNC\NcFiles) to one user
// and password, passive mode only, and lists directories in the DOS format that the tool parses:
// "MM-dd-yyyy  HH:mm  <size or <DIR>> name". Names match without regard to case, as on the device's disk.
// Usage: mono FtpService.exe <ip> <port> <root folder> <user> <password>
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>
/// Serves each accepted client on its own control connection. The three static fields are set once
/// in Main before any session starts and are only read afterwards.
/// </summary>
static class FtpService
{
    static string root, user, password;

    /// <summary>
    /// Arguments are positional: address, port, root folder, user name and password. A missing
    /// argument throws before the listener starts. The accept loop never ends, so the process runs
    /// until it is killed.
    /// </summary>
    static void Main(string[] args)
    {
        root = Path.GetFullPath(args[2]);
        user = args[3];
        password = args[4];
        var listener = new TcpListener(IPAddress.Parse(args[0]), int.Parse(args[1]));
        listener.Start();
        while (true)
        {
            var client = listener.AcceptTcpClient();
            // Background threads do not keep the process alive. Sessions share only the read-only
            // fields, so any number of them can run at once.
            new Thread(() => Session(client)) { IsBackground = true }.Start();
        }
    }

    static void Session(TcpClient client)
    {
        using (client)
        using (var stream = client.GetStream())
        {
            var reader = new StreamReader(stream, Encoding.UTF8);
            // Replies are sent without a byte order mark and end in CRLF. They are flushed at
            // once, so the client sees each reply before it sends its next command.
            var writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };
            string cwd = "/", userName = null, renameFrom = null;
            bool loggedIn = false;
            // Holds the listener opened by the last PASV. Transfer consumes and clears it, so each
            // PASV serves one data transfer.
            TcpListener pasv = null;
            writer.WriteLine("220 FTP service ready");
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int sp = line.IndexOf(' ');
                    // The verb is the text before the first space, upper-cased, and the argument
                    // is everything after that space. For example, "retr my file.nc" gives RETR
                    // with "my file.nc". A line with no space gives an empty argument.
                    string cmd = (sp < 0 ? line : line.Substring(0, sp)).ToUpperInvariant(), arg = sp < 0 ? "" : line.Substring(sp + 1);
                    // A USER command never changes the login state. A failed PASS leaves the
                    // session logged out.
                    if (!loggedIn && cmd != "USER" && cmd != "PASS" && cmd != "QUIT")
                    {
                        writer.WriteLine("530 Not logged in");
                        continue;
                    }
                    // Every argument is resolved, even where it is not a path. An empty argument
                    // resolves to the current directory, so a bare LIST lists cwd.
                    string path = Resolve(cwd, arg), local = Local(path);
                    try
                    {
                    switch (cmd)
                    {
                        case "USER": userName = arg; writer.WriteLine("331 Password required"); break;
                        case "PASS":
                            loggedIn = userName == user && arg == password;
                            writer.WriteLine(loggedIn ? "230 Logged in" : "530 Login incorrect");
                            break;
                        case "QUIT": writer.WriteLine("221 Bye"); return;
                        case "SYST": writer.WriteLine("215 Windows_NT"); break;
                        case "PWD": writer.WriteLine("257 \"" + cwd + "\""); break;
                        case "CWD":
                            if (Directory.Exists(local)) { cwd = path; writer.WriteLine("250 OK"); }
                            else writer.WriteLine("550 No such directory");
                            break;
                        case "CDUP": cwd = Resolve(cwd, ".."); writer.WriteLine("250 OK"); break;
                        case "TYPE": case "MODE": case "STRU": case "NOOP": case "OPTS": writer.WriteLine("200 OK"); break;
                        case "PASV":
                            // Port 0 lets the system pick a free port on the address that the
                            // client used for the control connection.
                            pasv = new TcpListener(((IPEndPoint)client.Client.LocalEndPoint).Address, 0);
                            pasv.Start();
                            int port = ((IPEndPoint)pasv.LocalEndpoint).Port;
                            // The port is sent as its high and low byte: 50000 goes out as 195,80,
                            // because 195*256+80 = 50000.
                            writer.WriteLine("227 Entering Passive Mode (" + ((IPEndPoint)pasv.LocalEndpoint).Address.ToString().Replace('.', ',') + "," + port / 256 + "," + port % 256 + ")");
                            break;
                        case "LIST": case "NLST":
                            // An argument such as "-la" is taken as a flag, and the current
                            // directory is listed instead.
                            if (arg.StartsWith("-")) local = Local(path = cwd);
                            if (!Directory.Exists(local)) { writer.WriteLine("550 No such directory"); break; }
                            var text = new StringBuilder();
                            foreach (var info in new DirectoryInfo(local).GetFileSystemInfos().OrderBy(i => i.Name, StringComparer.Ordinal))
                                text.Append(cmd == "NLST" ? info.Name : info.LastWriteTime.ToString("MM-dd-yyyy  HH:mm", System.Globalization.CultureInfo.InvariantCulture)
                                    + (info is DirectoryInfo ? "       <DIR>          " : ((FileInfo)info).Length.ToString().PadLeft(20) + " ") + info.Name).Append("\r\n");
                            Transfer(writer, ref pasv, s => { var b = Encoding.UTF8.GetBytes(text.ToString()); s.Write(b, 0, b.Length); });
                            break;
                        case "RETR":
                            if (!File.Exists(local)) { writer.WriteLine("550 No such file"); break; }
                            Transfer(writer, ref pasv, s => { using (var f = File.OpenRead(local)) f.CopyTo(s); });
                            break;
                        case "STOR":
                            // Because Local matches names without regard to case, storing "o1234"
                            // over an existing "O1234" overwrites that file and keeps its
                            // spelling.
                            Transfer(writer, ref pasv, s => { using (var f = File.Create(local)) s.CopyTo(f); });
                            break;
                        case "SIZE":
                            writer.WriteLine(File.Exists(local) ? "213 " + new FileInfo(local).Length : "550 No such file");
                            break;
                        case "DELE":
                            if (File.Exists(local)) { File.Delete(local); writer.WriteLine("250 Deleted"); }
                            else writer.WriteLine("550 No such file");
                            break;
                        case "RNFR":
                            renameFrom = File.Exists(local) || Directory.Exists(local) ? local : null;
                            writer.WriteLine(renameFrom != null ? "350 Ready for RNTO" : "550 No such file");
                            break;
                        case "RNTO":
                            // Renaming onto an existing entry is refused, as is an RNTO without a
                            // successful RNFR before it.
                            if (renameFrom == null || File.Exists(local) || Directory.Exists(local)) { writer.WriteLine("550 Cannot rename"); break; }
                            Directory.Move(renameFrom, local);
                            renameFrom = null;
                            writer.WriteLine("250 Renamed");
                            break;
                        default: writer.WriteLine("502 Command not implemented"); break;
                    }
                    }
                    catch (Exception e) when (e is UnauthorizedAccessException || e is IOException && !(e.InnerException is SocketException))
                    {
                        writer.WriteLine("550 " + e.Message);
                    }
                }
            }
            catch (IOException) { }
            finally { if (pasv != null) pasv.Stop(); }
        }
    }

    // Sends or receives one file or listing over the passive data connection.
    static void Transfer(StreamWriter writer, ref TcpListener pasv, Action<Stream> work)
    {
        if (pasv == null) { writer.WriteLine("425 Use PASV first"); return; }
        writer.WriteLine("150 Opening data connection");
        try
        {
            // Blocks until the client opens the data connection. Closing the stream afterwards
            // marks the end of the data.
            using (var data = pasv.AcceptTcpClient())
            using (var s = data.GetStream())
                work(s);
            // The 226 reply follows only a completed transfer. The finally stops the listener in
            // every case, so the next transfer needs a new PASV.
            writer.WriteLine("226 Transfer complete");
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { writer.WriteLine("550 " + e.Message); }
        finally { pasv.Stop(); pasv = null; }
    }

    // The absolute virtual path of an argument, taken from the current directory; ".." stops at the root.
    static string Resolve(string cwd, string arg)
    {
        // Example: cwd "/NcFiles/sub" with "../O1.nc" splits into NcFiles, sub, .., O1.nc. The
        // ".." removes itself and "sub", which gives "/NcFiles/O1.nc". At the root, "/.." removes
        // only itself and gives "/".
        var parts = (arg.StartsWith("/") ? arg : cwd + "/" + arg).Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        for (int i = 0; i < parts.Count; i++)
        {
            if (parts[i] == ".") parts.RemoveAt(i--);
            else if (parts[i] == "..") { parts.RemoveAt(i--); if (i >= 0) parts.RemoveAt(i--); }
        }
        return "/" + string.Join("/", parts);
    }

    /// <summary>
    /// Walks the virtual path one part at a time under root. Where the exact name is missing but
    /// the folder reached so far exists, the first entry whose name matches without regard to case
    /// is taken. Otherwise the part is kept as written, so paths to new files still resolve.
    /// </summary>
    static string Local(string path)
    {
        string p = root;
        foreach (var part in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
        {
            string q = Path.Combine(p, part);
            if (!File.Exists(q) && !Directory.Exists(q) && Directory.Exists(p))
                q = Directory.EnumerateFileSystemEntries(p).FirstOrDefault(e => string.Equals(Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase)) ?? q;
            p = q;
        }
        return p;
    }
}
