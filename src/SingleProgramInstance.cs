/*
 * Keeps one running copy of a Windows Forms application per assembly name and GUID by means of a
 * named mutex. RunApplication creates the instance and runs the form if this process took
 * ownership of the mutex. Otherwise it brings an already running process with the same name to the
 * foreground. Dispose releases the mutex, with the finalizer as a fallback.
 */
using System;

using System.Threading;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Diagnostics;

public class SingleProgramInstance : IDisposable
{
    private Mutex ProcessSync;
    private const int SW_RESTORE = 9;

    [DllImport("user32.dll")]
    static extern bool SetForegroundWindow(IntPtr hWnd);
    [DllImport("user32.dll")]
    static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
    [DllImport("user32.dll")]
    static extern bool IsIconic(IntPtr hWnd);

    public static void RunApplication(Form form, Guid identifier)
    {
        using (SingleProgramInstance instance = new SingleProgramInstance(identifier))
        {
            if (instance.IsSingleInstance)
            {
                Application.Run(form);
            }
            else
            {
                instance.RaiseOtherProcess();
            }
        }
    }

    bool Owned = false;

    private SingleProgramInstance(Guid identifier)
    {
        // The mutex name joins the assembly name with the GUID text. Owned comes back true only
        // when this call created the mutex and was granted ownership, and that is what
        // IsSingleInstance reports.
        ProcessSync = new Mutex(true, Assembly.GetExecutingAssembly().GetName().Name + identifier.ToString(), out Owned);
    }

    ~SingleProgramInstance()
    {
        Release();
    }

    public bool IsSingleInstance 
    {
        get { return Owned; }
    }

    public void RaiseOtherProcess()
    {
       Process current = Process.GetCurrentProcess();
       // Takes the first other process with the same executable name, restores its main window if
       // minimized, then brings it to the front; the break stops after that one.
       foreach(Process process in Process.GetProcessesByName(current.ProcessName))
       {
           if(current.Id != process.Id)
           {
               IntPtr wHandle = process.MainWindowHandle;

               if( IsIconic(wHandle) )
                   ShowWindowAsync(wHandle, SW_RESTORE);
               
               SetForegroundWindow(wHandle);
               break;
           }
       }
    }

    void Release()
    {
        if ( Owned )
        {
            try
            {
                // ReleaseMutex throws if the calling thread does not own the mutex, as happens
                // when the finalizer thread runs this. The exception is ignored, and Owned is
                // cleared either way.
                ProcessSync.ReleaseMutex();
            }
            catch (Exception)
            {
            }
            Owned = false;
        }
    }

    public void Dispose()
    {
        Release();
        // Release runs before Close so the mutex is handed back before its handle is closed;
        // SuppressFinalize keeps the finalizer from repeating this.
        ProcessSync.Close();
        GC.SuppressFinalize(this);
    }
}
