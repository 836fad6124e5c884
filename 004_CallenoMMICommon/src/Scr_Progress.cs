/*
 * Runs a list of items through a subclass one at a time, while a small dialog shows a progress bar
 * and an "(index/count) name" caption. The subclass starts each item in DoTransfer, reports
 * progress through UpdataProgress, and calls Finished with the outcome when the item ends. It may
 * call these from any thread, because the progress setters and Finished move themselves onto the
 * form's thread with Invoke. Finished either starts the next item or, after the last item or a
 * failure, clears the list, closes the form and raises Stopped with Successed or Failed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Calleno.MMICommon
{
    public abstract partial class Scr_Progress<Item> : Form
    {
        protected internal Scr_Progress()
        {
            //
            // 初始化 Form 的新執行個體。
            //
            InitializeComponent();

            // Centres the form on the primary screen, using the size set by InitializeComponent.
            Location = new System.Drawing.Point(
                Screen.PrimaryScreen.Bounds.Width / 2 - this.Width / 2,
                Screen.PrimaryScreen.Bounds.Height / 2 - this.Height / 2);
        }
        public void Start(IList<Item> ItemList)
        {
            // Shows the dialog modally by default.
            Start(ItemList, true);
        }
        public void Start(IList<Item> ItemList, bool ShowDialog)
        {
            System.String ItemName = "";
            UInt32 ItemSize = 0;
            // An empty list does nothing: no dialog is shown and Stopped is not raised.
            if (ItemList.Count > 0)
            {
                _ItemIndex = 0;
                // The list is copied, so later changes to the caller's list do not affect the run.
                _ItemList = new List<Item>(ItemList);
                // The window's handle exists before the transfer starts, so a transfer that ends at
                // once reports through this thread when the dialog runs, not before it is shown.
                CreateHandle();
                if (DoTransfer(_ItemList[_ItemIndex], ref ItemName, ref ItemSize))
                {
                    this.CurrentProgress = 0;
                    this.TotalProgress = ItemSize;
                    lbMessageText.Text =
                        "(" + (_ItemIndex + 1).ToString() + "/" + _ItemList.Count.ToString() + ") " + ItemName;

                    if (ShowDialog)
                    {
                        // Blocks until OnStopped closes the form, then disposes it. With
                        // ShowDialog false, the form is neither shown nor disposed here.
                        this.ShowDialog();
                        Dispose();
                    }
                }
                else
                {
                    // If the first item cannot start, the run ends at once with Failed.
                    Finished(false);
                }
            }
        }

        protected UInt32 CurrentProgress
        {
            get
            {
                // ProgressBar throws if Value is set outside the range from Minimum to Maximum.
                return (UInt32)this.pbTransfer.Value;
            }
            set
            {
                SetCurrentProgress((int)value);
            }
        }

        private delegate void SetCurrentProgressCallback(int value);
        void SetCurrentProgress(int value)
        {
            if (this.pbTransfer.InvokeRequired)
            {
                SetCurrentProgressCallback d = new SetCurrentProgressCallback(SetCurrentProgress);
                // Invoke blocks the calling thread until the UI thread has set the value.
                this.Invoke(d, new object[] { value });
            }
            else
                this.pbTransfer.Value = value;
        }

        protected UInt32 TotalProgress
        {
            get
            {
                return (UInt32)this.pbTransfer.Maximum;
            }
            set
            {
                SetTotalProgress((int)value);
            }
        }
        private delegate void SetTotalProgressCallback(int value);
        void SetTotalProgress(int value)
        {
            if (this.pbTransfer.InvokeRequired)
            {
                SetTotalProgressCallback d = new SetTotalProgressCallback(SetTotalProgress);
                this.Invoke(d, new object[] { value });
            }
            else
                this.pbTransfer.Maximum = (int)value;
        }

        private delegate void FinishedCallback(bool Flag);
        protected void Finished(bool Flag)
        {
            // Flag is true when the item that just ended succeeded.
            if (this.InvokeRequired)
            {
                FinishedCallback d = new FinishedCallback(Finished);
                this.Invoke(d, new object[] { Flag });
                return;
            }
            if (Flag)
            {
                _ItemIndex++;
                // Example with three items: after the third success the index reaches 3, no item
                // remains, and Stopped reports Successed.
                if (_ItemIndex < _ItemList.Count)
                {
                    String ItemName = "";
                    UInt32 ItemSize = 0;
                    if (DoTransfer(_ItemList[_ItemIndex], ref ItemName, ref ItemSize))
                    {
                        this.CurrentProgress = 0;
                        this.TotalProgress = ItemSize;
                        lbMessageText.Text =
                            "(" + (_ItemIndex + 1).ToString() + "/" + _ItemList.Count.ToString() + ") " + ItemName;
                        this.Refresh();
                        // Returning here keeps the form open until the next item's Finished call.
                        return;
                    }
                    else
                    {
                        // If the next item cannot start, the whole run ends as Failed.
                        Flag = false;
                    }
                }
            }
            // The list is released before Stopped is raised.
            _ItemList = null;
            OnStopped(new StoppedArgs(Flag ? TFinish.Successed : TFinish.Failed, StoppedParameter));
        }

        protected abstract bool DoTransfer(Item File, ref String ItemName, ref UInt32 ItemSize);
        protected abstract void TerminateTransfer();

        public object StoppedParameter = null;

        protected void UpdataProgress(UInt32 Progress)
        {
            CurrentProgress = Progress;
        }

        private int _ItemIndex;
        private IList<Item> _ItemList;

        #region events
        public enum TFinish
        {
            Successed = 0,
            Failed = 1,
            UserStopped = 2,
        }

        public delegate void StoppedEventHandler();

        private EventHandler<StoppedArgs> ap;

        public event EventHandler<StoppedArgs> Stopped
        {
            // Synchronized locks on the instance, so adds and removes made from several threads do
            // not lose handlers.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                ap += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                ap -= value;
            }
        }

        protected virtual void OnStopped(StoppedArgs FinishArg)
        {
            // The form is closed before the handlers run, which also ends the modal ShowDialog in
            // Start.
            Close();
            if (ap != null)
                ap(this, FinishArg);
        }
        /// <summary>
        /// Carries the outcome together with StoppedParameter as it stood when the run stopped.
        /// </summary>
        public class StoppedArgs : EventArgs
        {
            public readonly TFinish FinishStatus;
            public readonly object CallBackParameter;
            protected internal StoppedArgs(TFinish Status, object Parameter)
            {
                FinishStatus = Status;
                CallBackParameter = Parameter;
            }
        }
        #endregion
    }
}
