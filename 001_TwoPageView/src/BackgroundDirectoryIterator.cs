/*
 * Runs a per-file job over every file of one folder on a fixed pool of workers, driven by a
 * control BackgroundWorker that reports progress and honours cancel. The control thread sorts the
 * folder's files by name and hands each one to a free worker. A worker's RunWorkerCompleted sets
 * that worker's AutoResetEvent, and the control thread waits on these events to find the next free
 * slot. Before finishing it waits for all events, so progress 100 and completion come only after
 * every file job ends. bwControlThreadId holds a value only while the control loop runs, which
 * lets QueryCancel answer for that thread alone.
 */
using System;
using System.Collections.Generic;
using System.IO;

using System.ComponentModel;
using System.Threading;
using System.Diagnostics;

using System.Windows.Forms;//debug message

namespace TwoPageView
{
    public class BackgroundDirectoryIterator
    {
        int bwControlThreadId = -1;
        BackgroundWorker bwControl = null;

        BackgroundWorkerWithProcess[] bws = null;
        AutoResetEvent[] loadCompleteEvents = null;

        public int ChildProcessNum { get { return bws.Length; } }

        /// <summary>
        /// Returns null for an index outside 0..ChildProcessNum-1.
        /// </summary>
        public BackgroundWorkerWithProcess.Status ChildProcessWorkStatusGet(int nthChild)
        {
            if (nthChild < 0 || ChildProcessNum <= nthChild)
            {
                return null;
            }
            return bws[nthChild].StatusGet();
        }

        /// <summary>
        /// Each worker's Index equals its slot, so Bw_RunWorkerCompleted can signal the matching
        /// event. The events start unset, and the first nWorkerThread files go straight to workers
        /// by position.
        /// </summary>
        public BackgroundDirectoryIterator(int nWorkerThread, DoWorkEventHandler DoWorkOnOneFile,
            ProgressChangedEventHandler IterateProgressChanged,
            RunWorkerCompletedEventHandler IterateCompleted)
        {
            this.bws = new BackgroundWorkerWithProcess[nWorkerThread];
            this.loadCompleteEvents = new AutoResetEvent[nWorkerThread];
            for (var idx = 0; idx < nWorkerThread; idx++)
            {
                var bw = new BackgroundWorkerWithProcess();
                bw.Index = idx;
                bw.ChildProcessStart();
                bw.DoWork += DoWorkOnOneFile;
                bw.RunWorkerCompleted += Bw_RunWorkerCompleted;

                this.bws[idx] = bw;
                this.loadCompleteEvents[idx] = new AutoResetEvent(false);
            }

            this.bwControl = new BackgroundWorker();
            this.bwControl.WorkerSupportsCancellation = true;
            this.bwControl.WorkerReportsProgress = true;
            this.bwControl.DoWork += this.BwControl_DoWork;
            this.bwControl.ProgressChanged += IterateProgressChanged;
            this.bwControl.RunWorkerCompleted += IterateCompleted;
        }

        public void RunWorkerAsync(DirectoryOrZipDirInfo di)
        {
            this.bwControl.RunWorkerAsync(di);
        }

        /// <summary>
        /// ファイル一覧取得のキャンセル
        /// </summary>
        /// <remarks>ファイル一覧取得が実行されているとき、
        /// キャンセル信号を送り、ファイル一覧取得は終了するが、
        /// キャンセルはすぐに完了しない。</remarks>
        /// <param name="bBlock">true=キャンセル完了を待つ、false=待たない</param>
        /// <returns>true=ファイル一覧取得がキャンセルされた, false=そうでない</returns>
        public bool CancelFromUIThread(bool bBlock)
        {
            System.Console.WriteLine("D: BackgroundDirectoryIterator.CancelFromUIThread(bBlock={0})", bBlock);
            if (!this.bwControl.IsBusy)
            {
                return false;
            }

            // Cancelling only sets CancellationPending; the loop in IterateFiles stops at its next
            // check, after it has handed off the current file.
            bwControl.CancelAsync();
            // If RunWorkerAsync was called from the UI thread, its completion is posted back
            // there, so pumping messages is what lets IsBusy clear.
            if (bBlock)
            {
                while (bwControl.IsBusy)
                {
                    System.Windows.Forms.Application.DoEvents();
                    Thread.Sleep(100);
                }
            }

            return true;
        }

        /// <summary>
        /// Returns True or False only on the control thread; every other thread, including the file
        /// workers, gets Indeterminate.
        /// </summary>
        public MyTriBool QueryCancel()
        {
            if (Thread.CurrentThread.ManagedThreadId == this.bwControlThreadId)
            {
                if (!this.bwControl.CancellationPending)
                {
                    return MyTriBool.False;
                }
                else
                {
                    return MyTriBool.True;
                }
            }
            return MyTriBool.Indeterminate;
        }

        private void BwControl_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;

            BackgroundWorker bw = (BackgroundWorker)sender;
            DirectoryOrZipDirInfo rootFolder = (DirectoryOrZipDirInfo)e.Argument;

            Console.WriteLine("D: BwControl_DoWork() Start {0}", rootFolder.FullName);

            // Recorded so QueryCancel can recognise calls made from inside this iteration; it is
            // reset to -1 at the end.
            this.bwControlThreadId = Thread.CurrentThread.ManagedThreadId;

            e.Result = true;

            // Result stays true even when an exception ends the walk; access errors are dropped
            // silently and others are only logged.
            try
            {
                //停止要求があるかどうかを調べるために、BackgroundWorkerを渡す
                IterateFiles(ref bw, rootFolder);
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            if (bw.CancellationPending)
            {
                //キャンセルされたときは、ここに来る
                Console.WriteLine("D: BwControl_DoWork() Cancelled");
                e.Cancel = true;
            }

            this.bwControlThreadId = -1;
            Console.WriteLine("D: BwControl_DoWork() End");
        }
        private void IterateFiles(ref BackgroundWorker bw, DirectoryOrZipDirInfo d)
        {
            Console.WriteLine("D: IterateFiles({0}) start", d.FullName);
            bw.ReportProgress(0);

            FileInfo[] ff = d.GetFiles();
            if (ff == null) return;

            // Files are handed out in the default string comparer's order. SortedList.Add throws
            // on a duplicate name, which ends the walk through the catch in BwControl_DoWork.
            SortedList<string, FileInfo> simpleSortList = new SortedList<string, FileInfo>();
            foreach (var fi in ff)
            {
                simpleSortList.Add(fi.Name, fi);
            }

            {
                Stopwatch sw = new Stopwatch();
                sw.Start();


                int idx = 0;
                foreach (var kVal in simpleSortList)
                {
                    DoWorkOnOneFileArg arg = new DoWorkOnOneFileArg();
                    arg.workId = idx;
                    arg.fi = kVal.Value;
                    arg.isDragDropDir = d.IsDragDropDir;
                    arg.dFullName = d.FullName;
                    // The first Length files take workers by position. Later ones wait for any
                    // completion event, and WaitAny both picks that worker and resets its event.
                    if (idx < this.bws.Length)
                    {
                        bws[idx].RunWorkerAsync(arg);
                    }
                    else
                    {
                        var iThreadEvent = EventWaitHandle.WaitAny(this.loadCompleteEvents);
                        bws[iThreadEvent].RunWorkerAsync(arg);
                    }

                    idx++;

                    // The percentage counts files handed out, not files finished: 3 of 10 gives
                    // 30. Progress is sent for the first file and after that at most about every
                    // 500 ms.
                    var curPercentage = (100 * idx / ff.Length);
                    if (1 == idx || 500 < sw.ElapsedMilliseconds)
                    {
                        bw.ReportProgress(curPercentage);
                        sw.Reset();
                        sw.Start();
                    }
                    if (bw.CancellationPending)
                    {
                        //Exit for; without any ReportProgress();
                        Console.WriteLine("D: IterateFiles() Cancel");
                        break;
                    }
                }
                sw.Stop();
                // Workers that never started would never signal, so their events are set here.
                // WaitAll then returns once every running job finishes, and because it consumes
                // all signals the next run starts with unset events.
                if (idx < loadCompleteEvents.Length)
                {
                    for (var idx2 = idx; idx2 < loadCompleteEvents.Length; idx2++)
                    {
                        loadCompleteEvents[idx2].Set();
                    }
                }
                EventWaitHandle.WaitAll(this.loadCompleteEvents);

                bw.ReportProgress(100);

                Console.WriteLine("D: IterateFiles() End");
            }
        }

        public class DoWorkOnOneFileArg
        {
            public int workId;

            public bool isDragDropDir;

            public FileInfo fi;
            public String dFullName;
        }

        void Bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            BackgroundWorkerWithProcess senderBw = (sender as BackgroundWorkerWithProcess);

            loadCompleteEvents[senderBw.Index].Set();
        }
    }
}
