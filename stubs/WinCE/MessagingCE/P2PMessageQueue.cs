// Stands in for System.MessagingCE.P2PMessageQueue (CE point-to-point message queues, coredll CreateMsgQueue...):
// a named queue between processes kept as a spool folder <temp>/P2PMessageQueue/<name>, one file per message in
// send order and one file per open handle; as on CE the queue and its messages go when no handle is open.
// Compiled into Calleno.MMICommon beside the System.MessagingCE.Message it carries.
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace System.MessagingCE
{
    public enum ReadWriteResult { Success, Timeout, InvalidHandle }

    public class P2PMessageQueue
    {
        static int counter;
        readonly bool readAccess;
        readonly string dir, handle;
        volatile bool closed;

        public P2PMessageQueue(bool readAccess, string name)
        {
            this.readAccess = readAccess;
            dir = Path.Combine(Path.Combine(Path.GetTempPath(), "P2PMessageQueue"), name);
            Directory.CreateDirectory(dir);
            if (!AnyHandle()) Purge();
            handle = Path.Combine(dir, Process.GetCurrentProcess().Id + "_" + Guid.NewGuid().ToString("N") + ".handle");
            File.WriteAllText(handle, "");
        }

        // Drops the handle files of processes that have ended; true when a live handle remains.
        bool AnyHandle()
        {
            bool any = false;
            foreach (string h in Directory.GetFiles(dir, "*.handle"))
            {
                string pid = Path.GetFileName(h).Split('_')[0];
                if (Directory.Exists("/proc/" + pid)) any = true; else File.Delete(h);
            }
            return any;
        }
        void Purge() { foreach (string m in Directory.GetFiles(dir, "*.msg")) File.Delete(m); }

        public ReadWriteResult Send(Message msg, int timeout)
        {
            if (closed || readAccess) return ReadWriteResult.InvalidHandle;
            string name = string.Format("{0:D19}_{1}_{2:D10}", DateTime.UtcNow.Ticks, Process.GetCurrentProcess().Id, Interlocked.Increment(ref counter));
            string tmp = Path.Combine(dir, name + ".tmp");
            File.WriteAllBytes(tmp, msg.MessageBytes ?? new byte[0]);
            File.Move(tmp, Path.Combine(dir, name + ".msg"));
            return ReadWriteResult.Success;
        }

        /// <summary>Waits up to timeout ms (-1: no limit) for the oldest message; InvalidHandle once closed.</summary>
        public ReadWriteResult Receive(Message msg, int timeout)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!closed && readAccess)
            {
                string[] msgs = Directory.GetFiles(dir, "*.msg");
                Array.Sort(msgs, StringComparer.Ordinal);
                foreach (string m in msgs)
                {
                    string claim = Path.ChangeExtension(m, ".rcv");
                    try { File.Move(m, claim); }
                    catch (IOException) { continue; }
                    byte[] bytes = File.ReadAllBytes(claim);
                    File.Delete(claim);
                    if (bytes.Length > 0) msg.MessageBytes = bytes;
                    return ReadWriteResult.Success;
                }
                if (timeout >= 0 && sw.ElapsedMilliseconds >= timeout) return ReadWriteResult.Timeout;
                Thread.Sleep(20);
            }
            return ReadWriteResult.InvalidHandle;
        }

        public void Close()
        {
            if (closed) return;
            closed = true;
            File.Delete(handle);
            if (!AnyHandle()) Purge();
        }
    }
}
