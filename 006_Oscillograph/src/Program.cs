/*
 * Starts the oscillograph form on Windows CE, refusing the 3A model and allowing one running
 * instance. Main first checks the model, then creates an event named by the assembly's code base.
 * If that event already existed, another instance holds it and no form is shown. The handle is
 * closed once the form's loop ends, or at once on a duplicate launch.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Oscillograph
{
    static class Program
    {
        #region Map acplt coredll Window Calls
        /// <summary>
        /// 使用COREDLL.DLL。函数名为CreateEvent的调用建立或打开一个已命名或无命名的、可事件对象。
        /// 事件对象可用于允许一个线程向另一个线程发信号
        /// parameter: lpEventAttributes  [in] 指向一个SECURITY_ATTRIBUTES结构体的指针，
        ///                               该结构体决定返回的句柄是否可由子进程继承。
        ///                               如果lpEventAttributes为NULL，子进程不能继承句柄。
        ///                               
        /// parameter: bManualReset       [in] 指明所建的是一个手动复位事件对象还是一个自动复位事件对象。
        ///                               如为TRUE，必须使用ResetEvent函数手动将事件状态复位为无信号状态。
        ///                               如为FALSE，当一个等待线程被释放后，系统将自动将事件状态复位为无信号状态。
        ///                               
        /// parameter: bInitialState      [in] 指明事件对象的初始状态。如为TRUE，初始状态为有信号状态；
        ///                               否则为无信号状态。
        /// parameter: lpName             [in] 指向一个以空结尾的字串的指针，该字串用来设定对象的名字。
        /// return:    返回值为建立对象的句柄，如果该命名的对象在函数调用前已经存在，函数返回先前对象的句柄
        ///          如果函数失败，返回NULL，通过使用Marshal.GetLastError()可获得更多的错误信息
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        static extern IntPtr CreateEvent(IntPtr lpEventAttributes, bool bManualReset,
            bool bInitialState, String lpName);
        [DllImport("coredll.dll", SetLastError = true)]
        static extern Boolean CloseHandle(IntPtr hObject);
        #endregion
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [MTAThread]
        static void Main()
        {
            if (Calleno.OpenCNC.Cnc.OptionProtect.Model == "3A")
            {
                MessageBox.Show("3A not support Oscillograph Function");
                return;
            }

            //****ERROR_ALREADY_EXISTS=183
            const int ERROR_ALREADY_EXISTS = 183;

            String strModulePath = Assembly.GetExecutingAssembly().GetName().CodeBase;
            // The same executable path gives the same event name, so a second launch opens the
            // first instance's event instead of creating one.
            IntPtr hWndMain = CreateEvent(IntPtr.Zero, false, false, strModulePath);
            // This is read straight after CreateEvent because SetLastError keeps that call's
            // error, and another P/Invoke could replace it.
            int iRet = Marshal.GetLastWin32Error();
            if (iRet != ERROR_ALREADY_EXISTS)
            {
                Application.Run(new frmMain());
            }

            // This also runs on a duplicate launch, releasing this process's handle to the
            // existing event.
            CloseHandle(hWndMain);
        }
    }
}
