/*
 * Wraps User32, PSAPI and Kernel32 calls to find a running process by executable name and raise
 * one of its windows. IsProcessRunning lists process IDs and checks the file name of each
 * process's first module. BringToTheTop passes the ID it finds to a nested helper, which walks the
 * top-level windows and shows and raises the first window of that process whose class matches.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace Win32Application
{
	/// <summary>
	/// Description résumée de Win32.
	/// </summary>
	public class Win32
	{
		/// <summary>
		/// Combined as the access mask for OpenProcess in IsProcessRunning, so the process's
		/// modules can be listed and their file names read.
		/// </summary>
		public const int PROCESS_QUERY_INFORMATION= 0x00000400;
		public const int PROCESS_VM_READ       = 0x00000010; 

		public const int MAX_PATH=260;
		/// <summary>
		/// Values for the nCmdShow argument of ShowWindow, passed through BringToTheTop.
		/// </summary>
		public const int SW_SHOWNORMAL         =  1;
		public const int SW_SHOWMINIMIZED      =  2;
		public const int SW_SHOWMAXIMIZED      =  3;
		public const int SW_SHOWNOACTIVATE     =  4;
		public const int SW_SHOW               =  5;
		public const int SW_SHOWMINNOACTIVE    =  7;
		public const int SW_SHOWNA             =  8;
		public const int SW_RESTORE            =  9;
		public const int SW_SHOWDEFAULT        = 10;

		/// <summary>
		/// Flags for the uFlags argument of ExitWindowsEx; SHTDN_REASON_MAJOR_APPLICATION goes in
		/// its dwReason argument.
		/// </summary>
		public const int  EWX_LOGOFF= 0x00000000;
		public const int  EWX_POWEROFF= 0x00000008;
		public const int  EWX_REBOOT= 0x00000002;
		public const int  EWX_RESTARTAPPS= 0x00000040;
		public const int  EWX_SHUTDOWN= 0x00000001;
		public const int  EWX_FORCE= 0x00000004;
		public const int  EWX_FORCEIFHUNG= 0x00000010;
		public const int SHTDN_REASON_MAJOR_APPLICATION = 0x00040000;

		[DllImport("User32.dll")]
		public static extern int FindWindow(string lpClassName, string lpWindowName);

		[DllImport("User32.dll")]
		public static extern int SetForegroundWindow(int hWnd);

		[DllImport("User32.dll")]
		public static extern bool EnumChildWindows(Int32 hWndParent,Delegate lpEnumFunc, Int32 lParam);
	
		[DllImport("User32.dll")]
		public static extern Int32 GetWindowText(Int32 hWnd, StringBuilder s, Int32 nMaxCount);

		[DllImport("User32.dll")]
		public static extern Int32 GetWindowTextLength(Int32 hwnd);

		[DllImport("user32.dll")]
		public static extern int GetDesktopWindow();

		[DllImport("User32.dll")]
		public static extern Int32 GetWindowThreadProcessId(Int32 hwnd, ref Int32 lpdwProcessId);

		[DllImport("user32.dll", EntryPoint = "GetClassNameA")]
		public static extern Int32 GetClassName(Int32 hwnd,byte [] className, Int32 nMaxCount);

		[DllImport("user32.dll")]
		public static extern bool  BringWindowToTop(Int32 hwnd);

		[DllImport("user32.dll")]
		public static extern bool ShowWindow(Int32 hwnd, Int32 nCmdShow);

		[DllImport("user32.dll")]
		public static extern bool ExitWindowsEx(Int32 uFlags,Int32 dwReason);

		[DllImport("PSAPI.DLL")]
		public static extern bool EnumProcesses(Int32[] pProcessIds,Int32 cb,ref Int32 pBytesReturned);

		[DllImport("PSAPI.DLL")]
		public static extern bool EnumProcessModules(Int32 hProcess,Int32[] lphModule, Int32 cb,ref Int32 cbNeeded);
	
		[DllImport("PSAPI.DLL")]
		public static extern Int32 GetModuleFileNameExA(Int32 hProcess,Int32 hModule,byte [] moduleName,Int32 nSize);

		[DllImport("Kernel32.dll")]
		public static extern Int32 OpenProcess(Int32 dwDesiredAccessas,bool bInheritHandle,Int32 dwProcId);

		[DllImport("Kernel32.dll")]
		public static extern bool CloseHandle(Int32 hObject);

		/// <summary>
		/// Returns the ID of the first process whose executable file name starts with strProcess,
		/// ignoring case, or 0 when none matches or none can be opened.
		/// </summary>
		public static Int32 IsProcessRunning(string strProcess)
		{
			Int32 [] lpidProcess = new Int32 [PROCESS_QUERY_INFORMATION];	
			Int32 cb= 256;
			Int32 cbNeeded=cb+1;
			// EnumProcesses reports only how many bytes it wrote, so a buffer that comes back full
			// may have cut the list; the size doubles until fewer bytes come back than were
			// offered. With 200 processes, 512 bytes come back full, then 1024 gives 800 and the
			// loop ends.
			while(cb<=cbNeeded) //à cause de la condition de sortie sur la boucle suivante on passe 2 fois ici
			{			
				cb= cb*2;
				lpidProcess = new Int32 [cb/4];
				
				EnumProcesses(lpidProcess,cb,ref cbNeeded);
			}
		
			// Count the number of processes returned by the api
			Int32 iProcessCount = cbNeeded / 4;		  
			for(int i = 0; i < iProcessCount; ++i) 
			{
			
				Int32 lpidProcess_i = lpidProcess[i];
	        
				Int32 QUERY_DESIRE = (PROCESS_QUERY_INFORMATION | PROCESS_VM_READ);
				
				// Processes that refuse these access rights return 0 and are skipped.
				Int32 iPHandle = OpenProcess(QUERY_DESIRE, false, lpidProcess_i);
				if (iPHandle != 0) 
				{
					Int32 int32_cbNeeded = 0;
			
					Int32 []int32_lphModule = new Int32 [1000];
					

					// The first module handle listed is the executable itself, so only element 0
					// is read; the 1000 is a byte count.
					if (EnumProcessModules(iPHandle, int32_lphModule, 1000, ref int32_cbNeeded) )  
					{
						byte [] bModuleInformation = new byte [MAX_PATH];
						Int32 int_retGetModuleFileNameExA = GetModuleFileNameExA(iPHandle,int32_lphModule[0], bModuleInformation,MAX_PATH);
						// The returned character count limits the decoded text to the name
						// actually copied.
						string strModuleInformation = Encoding.Latin1.GetString(bModuleInformation, 0, int_retGetModuleFileNameExA);
						
						// Compares strProcess.Length characters starting just after the last
						// backslash, so both "notepad" and "notepad.exe" match
						// C:\Windows\notepad.exe.
						if(string.Compare(strModuleInformation,strModuleInformation.LastIndexOf('\\')+1,strProcess,0,strProcess.Length,true) ==0)
						{	
							CloseHandle(iPHandle);
							return lpidProcess_i;
						}
					}
					CloseHandle(iPHandle);
				}
			}
			return 0;
		}
		
		/// <summary>
		/// Holds the process ID, class name and show command that the enumeration callback needs,
		/// since the callback is given only a window handle and the 0 passed in Do.
		/// </summary>
		private class BringProcessToTheTop
		{
			public delegate bool EnumFunc(Int32 hWnd,Int32 lParam);
			
			private string  _ClassName;
			private Int32 _ProcessId;
			private Int32 _CmdShow;
			
			public BringProcessToTheTop(Int32 processId, string className, Int32 cmdShow)
			{
				_ProcessId = processId;
				_ClassName = className;
				_CmdShow   = cmdShow;
			}
		
			public void Do()
			{	  
				
				// Children of the desktop window are the top-level windows; EnumChildProc runs
				// once for each of them until it returns false.
				EnumChildWindows(GetDesktopWindow(),new EnumFunc(EnumChildProc),0);
				
			}
		
			private bool EnumChildProc(Int32 hWnd, Int32 lParam)
			{	  
				Int32 PID = 0;
				GetWindowThreadProcessId(hWnd,ref PID);

				if(PID == _ProcessId)
				{
					int MAX_CLASS_NAME=255;
	
					byte [] bWindowClassName = new byte [MAX_CLASS_NAME]; 
					Int32 int_retGetClassName =GetClassName(hWnd,bWindowClassName,MAX_CLASS_NAME);
					string strWindowClassName = Encoding.Latin1.GetString(bWindowClassName, 0, int_retGetClassName);

					// An empty class name accepts any window of the process.
					if(_ClassName == "" || string.Compare(strWindowClassName,_ClassName,true) == 0)
					{
						Win32.ShowWindow(hWnd,_CmdShow);
						Win32.BringWindowToTop(hWnd);
						// Returning false stops the enumeration, so only the first matching window
						// is shown and raised.
						return false;
					}
				}

				return true;
			}
		}

		/// <summary>
		/// Returns true whenever the process is found, even when none of its windows matched the
		/// class name.
		/// </summary>
		public static bool BringToTheTop(string moduleName, string className, Int32 cmdShow)
		{
		
			Int32 PID = IsProcessRunning(moduleName);
			if(PID > 0)
			{
				BringProcessToTheTop task = new BringProcessToTheTop(PID, className, cmdShow);
				task.Do();
				return true;
			}
			else
				return false;
		}
	}
}
