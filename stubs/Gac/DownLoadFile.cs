// Stand-in for the Gac.DownLoadFile download helper, written for this project: a queue of files run on at
// most ThreadNum threads over HttpWebRequest, reporting start, length, progress, end and error through doSendMsg.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;

namespace Gac
{
    public enum DownStatus { Start, GetLength, DownLoad, End, Error }

    public class DownMsg
    {
        public int Id;
        public DownStatus Tag;
        public long Length, Size;
        /// <summary>Bytes a second.</summary>
        public double Speed;
        public string ErrMessage;

        public double Progress => Length > 0 ? Size * 100.0 / Length : 0;
    }

    public class DownLoadFile
    {
        public delegate void dlgSendMsg(DownMsg msg);

        public event dlgSendMsg doSendMsg;

        public int ThreadNum { get; set; } = 3;

        private readonly Queue<string[]> queue = new Queue<string[]>();
        private int running;

        public void AddDown(string DownUrl, string Dir, int Id, string FileName)
        {
            lock (queue) queue.Enqueue(new[] { DownUrl, Path.Combine(Dir, FileName), Id.ToString() });
        }

        public void StartDown()
        {
            lock (queue)
            {
                while (running < ThreadNum && queue.Count > 0)
                {
                    string[] job = queue.Dequeue();
                    running++;
                    new Thread(() => Run(job)) { IsBackground = true }.Start();
                }
            }
        }

        private void Run(string[] job)
        {
            var msg = new DownMsg { Id = int.Parse(job[2]), Tag = DownStatus.Start };
            try
            {
                doSendMsg?.Invoke(msg);
                using (WebResponse response = WebRequest.Create(job[0]).GetResponse())
                using (Stream input = response.GetResponseStream())
                using (FileStream output = File.Create(job[1]))
                {
                    msg.Length = response.ContentLength;
                    msg.Tag = DownStatus.GetLength;
                    doSendMsg?.Invoke(msg);
                    var clock = Stopwatch.StartNew();
                    var buffer = new byte[16384];
                    int n;
                    while ((n = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, n);
                        msg.Size += n;
                        msg.Speed = msg.Size / Math.Max(0.001, clock.Elapsed.TotalSeconds);
                        msg.Tag = DownStatus.DownLoad;
                        doSendMsg?.Invoke(msg);
                    }
                }
                msg.Tag = DownStatus.End;
                doSendMsg?.Invoke(msg);
            }
            catch (Exception err)
            {
                msg.Tag = DownStatus.Error;
                msg.ErrMessage = err.Message;
                doSendMsg?.Invoke(msg);
            }
            finally
            {
                lock (queue) running--;
                StartDown();
            }
        }
    }
}
