/*
 * A BackgroundWorker that owns one TwoPageViewThumbnailCreator child process. A request is five
 * lines on the child's standard input (Base64 of the path's UTF-16LE bytes, rotation, width,
 * height, interpolation mode name); the answer comes back on a pipe as an Int32 length (0 = no
 * thumbnail), the original width and height, then the JPEG bytes. Under Mono the child cannot
 * inherit a pipe handle, so it is given "2" and writes its answers to its standard error.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace TwoPageView
{
    public class BackgroundWorkerWithProcess : BackgroundWorker
    {
        /// <summary>子プロセスの作業状態。</summary>
        public class Status
        {
            /// <summary>実行中の要求を始めた時刻(ticks)。</summary>
            public long StartTick;
        }

        private const string ChildProcessFileName = "TwoPageViewThumbnailCreator.exe";

        private Process process = null;
        private BinaryReader answerReader = null;
        private long startTick = 0;

        /// <summary>BackgroundDirectoryIteratorの中の位置。</summary>
        public int Index { get; set; }

        public Status StatusGet()
        {
            Status status = new Status();
            status.StartTick = startTick;
            return status;
        }

        /// <summary>このワーカー用の子プロセスを起動する。</summary>
        public void ChildProcessStart()
        {
            string exePath = Path.Combine(Path.GetDirectoryName(typeof(BackgroundWorkerWithProcess).Assembly.Location), ChildProcessFileName);
            bool isMono = (null != Type.GetType("Mono.Runtime"));

            ProcessStartInfo psi = new ProcessStartInfo(exePath);
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            psi.RedirectStandardInput = true;
            if (isMono)
            {
                psi.Arguments = "2";
                psi.RedirectStandardError = true;
                process = Process.Start(psi);
                answerReader = new BinaryReader(process.StandardError.BaseStream);
            }
            else
            {
                var pipeServer = new AnonymousPipeServerStream(PipeDirection.In, HandleInheritability.Inheritable);
                psi.Arguments = pipeServer.GetClientHandleAsString();
                process = Process.Start(psi);
                pipeServer.DisposeLocalCopyOfClientHandle();
                answerReader = new BinaryReader(pipeServer);
            }
            System.Console.WriteLine("D: BackgroundWorkerWithProcess.ChildProcessStart() Index={0} pid={1}", Index, process.Id);
        }

        /// <summary>
        /// 子プロセスにサムネイルを作らせる。画像でない、読めない、複数フレームのときはnull。
        /// </summary>
        public Bitmap ThumbnailCreate(string filePath, UserPreference up, out Size originalWH)
        {
            originalWH = new Size(0, 0);
            startTick = DateTime.Now.Ticks;
            string rotate = "0";
            if (PageViewModeSelection.Always1PageHorizontal == up.PageViewModeSelectionProperty)
            {
                rotate = "90";
            }
            else if (PageViewModeSelection.Always1PageHorizontal270 == up.PageViewModeSelectionProperty)
            {
                rotate = "270";
            }
            try
            {
                StreamWriter writer = process.StandardInput;
                writer.WriteLine(Convert.ToBase64String(Encoding.Unicode.GetBytes(filePath)));
                writer.WriteLine(rotate);
                writer.WriteLine(up.ThumbnailSize);
                writer.WriteLine(up.ThumbnailSize);
                writer.WriteLine(up.ThumbnailInterpolationModeProperty);
                writer.Flush();

                int len = answerReader.ReadInt32();
                if (0 == len)
                {
                    return null;
                }
                originalWH = new Size(answerReader.ReadInt32(), answerReader.ReadInt32());
                using (MemoryStream ms = new MemoryStream(answerReader.ReadBytes(len)))
                {
                    using (Bitmap bm = new Bitmap(ms))
                    {
                        return new Bitmap(bm);
                    }
                }
            }
            catch (IOException e)
            {
                // the child process has gone: start a new one for the next request
                System.Console.WriteLine("D: BackgroundWorkerWithProcess.ThumbnailCreate({0}) {1}", filePath, e.Message);
                ChildProcessStart();
                return null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && null != process)
            {
                // the child ends when its standard input closes
                process.StandardInput.Close();
                answerReader.Close();
                process = null;
            }
            base.Dispose(disposing);
        }
    }
}
