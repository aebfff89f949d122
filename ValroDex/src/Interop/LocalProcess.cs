/*
 * Launches a child program and links it to the launcher so each side can ask the other for
 * interface objects. The child is either a separate OS process, whose pipe details travel in an
 * environment variable, or an executable run in a new AppDomain on its own STA thread inside this
 * process. Launch picks the variant, then starts a background wait that disposes the returned
 * handle when the child ends. Inside the child, AcceptBrokering detects the variant, checking the
 * AppDomain data slot first and the broker variable second, and registers the child's callback or
 * objects. Each side answers a request first from its object list, matched by interface type, then
 * through the InterfaceRequested callback.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Collections;
using System.Threading;
using ValroDex.PInvoke;
using GlobalCommon.Text;

namespace ValroDex.Interop
{
	public class LocalProcess
	{
		/// <summary>
		/// Answers interface requests from an object list and an optional callback. Its static
		/// members run the in-process variant: the parent holds a MasterAppDomainProcess and the
		/// child domain holds a plain AppDomainProcess as its slave. The virtual process methods
		/// here do nothing and return zero, false or IntPtr.Zero.
		/// </summary>
		public class AppDomainProcess : InfiniteMarshalByRef, IProcess, IDisposable
		{
			/// <summary>
			/// Static fields exist once per AppDomain. Inside the child domain these hold the
			/// master read from domain data and the slave created there; in the parent they stay
			/// null.
			/// </summary>
			internal static MasterAppDomainProcess _castedMaster = null;
			internal static AppDomainProcess _slave = null;
			/// <summary>
			/// Searched in insertion order by RequestInterface, and the first object whose type
			/// implements the requested interface wins.
			/// </summary>
			internal ArrayList _retrievableInterfaces = new ArrayList();

			protected InterfaceRequestedCallback _interfaceRequestedEvent;

			/// <summary>
			/// Unlike the parameterless constructor, neither this constructor nor the array
			/// constructor subscribes to Application.ThreadException.
			/// </summary>
			public AppDomainProcess(InterfaceRequestedCallback interfaceRequestCallback)
			{
				InterfaceRequested += interfaceRequestCallback;
			}
			public AppDomainProcess(object[] supportedInterfaces)
			{
				foreach (object o in supportedInterfaces)
				{
					_retrievableInterfaces.Add(o);
				}
			}

			public AppDomainProcess()
			{
				Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
			}

			public virtual void Dispose()
			{
			}

			/// <summary>
			/// The timeout is ignored and the lookup happens at once.
			/// </summary>
			public object RequestInterface(Type interfaceType, int millisecondsTimeout)
			{
				return RequestInterface(interfaceType);
			}
			/// <summary>
			/// The requested type is compared only with interfaces that the object's runtime type
			/// implements, inherited ones included, so a class type never matches a list entry. For
			/// example, an object implementing IB, where IB extends IA, satisfies a request for IA.
			/// When nothing matches, the callback gets only the short name from
			/// Messages.CommonName, such as IWidget for Ui.Shell.IWidget, and whatever it puts in
			/// InterfacedObject is returned, possibly null.
			/// </summary>
			public virtual object RequestInterface(Type interfaceType)
			{
				object ret = null;
				Type objType;
				Type[] interfaces;
				foreach (object o in _retrievableInterfaces)
				{
					objType = o.GetType();
					interfaces = objType.GetInterfaces();
					foreach (Type t in interfaces)
					{
						if (t == interfaceType)
						{
							ret = o;
							break;
						}
					}
					if (ret != null)
						break;
				}

				if (ret == null && _interfaceRequestedEvent != null)
				{
					InterfaceRequestedArgs e = new InterfaceRequestedArgs(this, Messages.CommonName(interfaceType));
					_interfaceRequestedEvent(e);
					ret = e.InterfacedObject;
				}

				return ret;
			}

			public virtual void WaitForProcessExit()
			{
				// do nothing
			}
			public virtual IntPtr GetProcessHandle()
			{
				return IntPtr.Zero;
			}

			public virtual int GetProcessId()
			{
				return 0;
			}

			public virtual void WaitForInputIdle()
			{
				// do nothing
			}

			public virtual void CloseProcess()
			{
			}

			public virtual void KillProcess()
			{
			}

			public virtual bool ProcessHasExited()
			{
				return false;
			}

			/// <summary>
			/// Add and remove work without a lock. Each pass combines or removes against a
			/// snapshot, and CompareExchange stores the result only if the field still holds that
			/// snapshot. Otherwise the value it returned becomes the new snapshot and the pass
			/// repeats, so concurrent subscribers don't drop each other's handlers.
			/// </summary>
			event InterfaceRequestedCallback InterfaceRequested
			{
				add
				{
					InterfaceRequestedCallback _tempEvent = _interfaceRequestedEvent;
					InterfaceRequestedCallback _eventToInsert = _tempEvent;
					do
					{
						_tempEvent = _eventToInsert;
						InterfaceRequestedCallback _copy = (InterfaceRequestedCallback)Delegate.Combine(_tempEvent, value);
						_eventToInsert = System.Threading.Interlocked.CompareExchange<InterfaceRequestedCallback>(ref _interfaceRequestedEvent, _copy, _tempEvent);
					} while (_eventToInsert != _tempEvent);
				}
				remove
				{
					InterfaceRequestedCallback _tempEvent = _interfaceRequestedEvent;
					InterfaceRequestedCallback _eventToInsert = _tempEvent;
					do
					{
						_tempEvent = _eventToInsert;
						InterfaceRequestedCallback _copy = (InterfaceRequestedCallback)Delegate.Remove(_tempEvent, value);
						_eventToInsert = System.Threading.Interlocked.CompareExchange<InterfaceRequestedCallback>(ref _interfaceRequestedEvent, _copy, _tempEvent);
					} while (_eventToInsert != _tempEvent);
				}
			}

			/// <summary>
			/// In the master, Dispose kills the child's windows and unloads its domain, so this
			/// covers a handle the caller never disposed.
			/// </summary>
			~AppDomainProcess()
			{
				Dispose();
			}


			/// <summary>
			/// This blocks until the child domain accepts brokering or 30 seconds pass, because the
			/// master constructor waits for startup. The wrapper makes parent-side RequestInterface
			/// calls reach the objects the child registered.
			/// </summary>
			public static IProcess Launch(string exePath, string arguments, InterfaceRequestedCallback interfaceRequestCallback)
			{
				return new MasterWrapper(new MasterAppDomainProcess(exePath, arguments, interfaceRequestCallback));
			}
			public static IProcess Launch(string exePath, string arguments, object[] supportedInterfaces)
			{
				return new MasterWrapper(new MasterAppDomainProcess(exePath, arguments, supportedInterfaces));
			}

			/// <summary>
			/// This is true only inside a domain made by MasterAppDomainProcess.start, which stores
			/// the master under this key before the child code runs.
			/// </summary>
			public static bool IsAppDomainProcess()
			{
				return AppDomain.CurrentDomain.GetData("_castedMaster") != null;
			}

			/// <summary>
			/// Called from the child's code. The first successful call reads the master from domain
			/// data, creates the slave, subscribes the callback and hands the slave to the master,
			/// which also ends the master's 30-second startup wait. Later calls only add callbacks.
			/// Outside such a domain it returns null and leaves _slave null, so a later call tries
			/// again. The returned master answers the child's requests from the parent's own
			/// objects and callback.
			/// </summary>
			public static IProcess AcceptBrokering(InterfaceRequestedCallback interfaceRequestCallback)
			{
				if (_slave == null)
				{
					_castedMaster = (MasterAppDomainProcess)AppDomain.CurrentDomain.GetData("_castedMaster");
					if (_castedMaster != null)
					{
						_slave = new AppDomainProcess();
						_slave.InterfaceRequested += interfaceRequestCallback;
						_castedMaster.SetSlaveProcess(_slave);
					}
				}
				else
				{
					_slave.InterfaceRequested += interfaceRequestCallback;
				}
				return _castedMaster;
			}

			/// <summary>
			/// Same flow as the callback overload, but the objects are appended to the slave's
			/// list. They are added before SetSlaveProcess, so they are already in place when the
			/// parent's wait ends.
			/// </summary>
			public static IProcess AcceptBrokering(object[] supportedInterfaces)
			{
				if (_slave == null)
				{
					_castedMaster = (MasterAppDomainProcess)AppDomain.CurrentDomain.GetData("_castedMaster");
					if (_castedMaster != null)
					{
						_slave = new AppDomainProcess();
						foreach (Object o in supportedInterfaces)
						{
							_slave._retrievableInterfaces.Add(o);
						}
						_castedMaster.SetSlaveProcess(_slave);
					}
				}
				else
				{
					foreach (Object o in supportedInterfaces)
					{
						_slave._retrievableInterfaces.Add(o);
					}
				}
				return _castedMaster;
			}

			/// <summary>
			/// Because a handler is attached, Windows Forms doesn't show its default error dialog.
			/// Here something is shown only while a debugger is attached; otherwise the exception
			/// is dropped.
			/// </summary>
			private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
			{
				if (System.Diagnostics.Debugger.IsAttached)
					System.Windows.Forms.MessageBox.Show(e.ToString());
			}

			/// <summary>
			/// Returns null in the parent, and in a child domain until AcceptBrokering succeeds.
			/// </summary>
			public static IProcess GetCurrentMasterProcess()
			{
				return _castedMaster;
			}


			/// <summary>
			/// Parent-side half of the in-process variant. It runs the executable on its own STA
			/// thread in a fresh AppDomain, keeps the parent's objects and callback for requests
			/// coming from the child, and holds the child's slave for requests going the other way.
			/// </summary>
			public class MasterAppDomainProcess : AppDomainProcess
			{
				/// <summary>
				/// Set from the child domain through SetSlaveProcess. It stays null if the child
				/// never accepts brokering.
				/// </summary>
				public AppDomainProcess _slave = null;
				/// <summary>
				/// Signalled by SetSlaveProcess to end the wait in start.
				/// </summary>
				internal AutoResetEvent _startupEvent = new AutoResetEvent(false);
				internal string _exePath;
				internal System.Threading.Thread _runningThread;
				/// <summary>
				/// Native id of the runner thread, recorded by runApplication and used to enumerate
				/// the windows that thread owns. It is zero until the thread starts.
				/// </summary>
				internal uint _threadId = 0;
				internal bool _disposed = false;
				/// <summary>
				/// Scratch list filled by EnumChromeProc during one enumeration; closeWindows and
				/// killWindows reuse it under lock(this).
				/// </summary>
				internal ArrayList _windowHandles = new ArrayList();
				internal AppDomain _appDomain;
				internal string[] _args;

				public MasterAppDomainProcess(string exePath, string arguments, InterfaceRequestedCallback interfaceRequestCallback)
					: base(interfaceRequestCallback)
				{
					start(exePath, arguments);
				}
				public MasterAppDomainProcess(string exePath, string arguments, object[] supportedInterfaces)
					: base(supportedInterfaces)
				{
					start(exePath, arguments);
				}

				/// <summary>
				/// Passing true searches this master's own objects and callback; a call arriving
				/// from the child reaches this path through the override below. Passing false
				/// forwards to the child's slave, which yields null until the child has registered
				/// one.
				/// </summary>
				public object RequestInterface(bool masterInterface, Type interfaceType)
				{
					if (masterInterface)
						return base.RequestInterface(interfaceType);
					else
					{
						if (_slave != null)
							return _slave.RequestInterface(interfaceType);
						else
							return null;
					}
				}

				public override object RequestInterface(Type interfaceType)
				{
					return RequestInterface(true, interfaceType);
				}

				/// <summary>
				/// Returns when the runner thread ends, that is, when the child's entry point
				/// returns or throws. Exceptions from Join are ignored.
				/// </summary>
				public override void WaitForProcessExit()
				{
					try
					{
						if (_runningThread != null)
							_runningThread.Join();
					}
					catch { }
				}

				public override void WaitForInputIdle()
				{
					// do nothing
				}

				/// <summary>
				/// Once Dispose has set _appDomain to null, closing and killing do nothing.
				/// </summary>
				public override void CloseProcess()
				{
					if (_appDomain != null)
						closeWindows();
				}

				public override void KillProcess()
				{
					if (_appDomain != null)
						killWindows();
				}

				/// <summary>
				/// With no thread, nothing was started, and that counts as exited.
				/// </summary>
				public override bool ProcessHasExited()
				{
					if (_runningThread != null)
						return !_runningThread.IsAlive;
					else
						return true;
				}

				/// <summary>
				/// The id is recorded before ExecuteAssembly so window enumeration can target this
				/// thread while the child runs. ExecuteAssembly blocks here until the child's entry
				/// point returns, and any exception it throws ends the thread quietly.
				/// </summary>
				private void runApplication()
				{
					_threadId = Kernel32.GetCurrentThreadId();
					try
					{
						_appDomain.ExecuteAssembly(_exePath, null, _args);
					}
					catch { }
				}

				/// <summary>
				/// The order of steps matters. The domain data is set before the thread starts so
				/// the child's AcceptBrokering finds the master, and the STA apartment is set
				/// before Start as Windows Forms code requires. The result of the 30-second wait is
				/// ignored, so if the child never calls AcceptBrokering the constructor returns
				/// with _slave null.
				/// </summary>
				private void start(string exePath, string arguments)
				{
					_exePath = exePath;
					_args = StringUtils.ConvertCommandLineArgsToStringArray(arguments);

					// The new domain gets a random GUID name and reuses this domain's evidence,
					// base directory and relative search path, with shadow copying off.
					_appDomain = AppDomain.CreateDomain(
						Guid.NewGuid().ToString(),
						AppDomain.CurrentDomain.Evidence,
						AppDomain.CurrentDomain.BaseDirectory,
						AppDomain.CurrentDomain.RelativeSearchPath,
						false);
					_appDomain.SetData("_castedMaster", this);

					_runningThread = new Thread(new ThreadStart(runApplication));
					_runningThread.SetApartmentState(ApartmentState.STA);
					_runningThread.Start();
					_startupEvent.WaitOne(TimeSpan.FromSeconds(30), false);
				}

				/// <summary>
				/// Runs when the child calls AcceptBrokering, and releases the wait in start.
				/// </summary>
				public void SetSlaveProcess(AppDomainProcess process)
				{
					_slave = process;
					_startupEvent.Set();
				}

				/// <summary>
				/// Returning true keeps EnumThreadWindows going through all of the thread's
				/// windows.
				/// </summary>
				private bool EnumChromeProc(IntPtr hWnd, IntPtr lParam)
				{
					_windowHandles.Add(hWnd);
					return true;
				}

				/// <summary>
				/// Collects the runner thread's top-level windows, then posts WM_CLOSE to each one.
				/// PostMessage doesn't wait, so the windows may still be open when this returns.
				/// The lock stops concurrent close, kill and Dispose calls from sharing
				/// _windowHandles while it is in use.
				/// </summary>
				private void closeWindows()
				{
					User32.EnumThreadDelegate callback;
					lock (this)
					{
						_windowHandles.Clear();
						callback = new User32.EnumThreadDelegate(EnumChromeProc);
						User32.EnumThreadWindows(_threadId, callback, IntPtr.Zero);

						foreach (IntPtr wind in _windowHandles)
						{
							User32.PostMessage(wind, User32.WM_CLOSE, new IntPtr(0), new IntPtr(0));
						}
						_windowHandles.Clear();
					}
				}

				/// <summary>
				/// Uses the same enumeration as closeWindows, but posts WM_QUIT and WM_DESTROY
				/// instead of asking the windows to close.
				/// </summary>
				private void killWindows()
				{
					User32.EnumThreadDelegate callback;
					lock (this)
					{
						_windowHandles.Clear();
						callback = new User32.EnumThreadDelegate(EnumChromeProc);
						User32.EnumThreadWindows(_threadId, callback, IntPtr.Zero);

						foreach (IntPtr wind in _windowHandles)
						{
							User32.PostMessage(wind, User32.WM_QUIT, new IntPtr(0), new IntPtr(0));
							User32.PostMessage(wind, User32.WM_DESTROY, new IntPtr(0), new IntPtr(0));
						}
						_windowHandles.Clear();
					}
				}

				/// <summary>
				/// The _disposed flag, checked under the lock, makes the teardown run once. The
				/// windows get the quit messages first, then the domain is unloaded with unload
				/// failures ignored, and _appDomain is cleared so later close and kill calls do
				/// nothing.
				/// </summary>
				public override void Dispose()
				{
					lock (this)
					{
						if (_disposed == false)
						{
							_disposed = true;
							if (_appDomain != null)
							{
								killWindows();
								try
								{
									AppDomain.Unload(_appDomain);
								}
								catch {}
								_appDomain = null;
							}
						}
					}
				}

			}

			/// <summary>
			/// Parent-facing handle returned by AppDomainProcess.Launch. It routes every
			/// RequestInterface call to the child's slave by passing false, and reports no process
			/// handle or id because the child runs inside this process.
			/// </summary>
			public class MasterWrapper : IProcess, IDisposable
			{
				internal MasterAppDomainProcess _defaultMaster;
				public MasterWrapper(MasterAppDomainProcess master)
				{
					_defaultMaster = master;
				}


				/// <summary>
				/// Unloads the child domain through the master's Dispose.
				/// </summary>
				public void Dispose()
				{
					_defaultMaster.Dispose();
				}

				/// <summary>
				/// The timeout is ignored here as well.
				/// </summary>
				public object RequestInterface(Type interfaceType, int millisecondsTimeout)
				{
					return _defaultMaster.RequestInterface(false, interfaceType);
				}

				public object RequestInterface(Type interfaceType)
				{
					return _defaultMaster.RequestInterface(false, interfaceType);
				}

				public void WaitForProcessExit()
				{
					try
					{
						_defaultMaster.WaitForProcessExit();
					}
					catch { }
				}

				public IntPtr GetProcessHandle()
				{
					return IntPtr.Zero;
				}

				public int GetProcessId()
				{
					return 0;
				}

				public void WaitForInputIdle()
				{
					try
					{
						_defaultMaster.WaitForInputIdle();
					}
					catch { }
				}

				public void CloseProcess()
				{
					_defaultMaster.CloseProcess();
				}

				public void KillProcess()
				{
					_defaultMaster.KillProcess();
				}

				public bool ProcessHasExited()
				{
					return _defaultMaster.ProcessHasExited();
				}
			}
		}

		/// <summary>
		/// Out-of-process variant. The parent starts a real process with pipe details in its
		/// environment, and the child rebuilds the same PipeStartInfo from that variable. Both
		/// sides talk through the PipedCommunication built in these constructors.
		/// </summary>
		protected class PipedProcess : ProcessBroker
		{
			/// <summary>
			/// Set by launch on the parent side; it stays null in the child's singleton.
			/// </summary>
			public Process _process = null;
			bool _disposed = false;

			public PipedProcess(PipeStartInfo pipeStartInfo, InterfaceRequestedCallback callback)
				: base(pipeStartInfo.Id, callback, new PipedCommunication(pipeStartInfo))
			{
			}
			public PipedProcess(PipeStartInfo pipeStartInfo, object[] interfaces)
				: base(pipeStartInfo.Id, interfaces, new PipedCommunication(pipeStartInfo))
			{
			}

			/// <summary>
			/// Child-side instance, created by the first successful AcceptBrokering and cleared by
			/// Dispose.
			/// </summary>
			private static PipedProcess singleton = null;
			/// <summary>
			/// True when the broker variable is present and non-empty, which launch arranges in the
			/// child's environment.
			/// </summary>
			public static bool IsLaunchedForBrokering
			{
				get
				{
					string pipeInfo = Environment.GetEnvironmentVariable(PipeStartInfo.BrokerVariable);
					return (pipeInfo != null && pipeInfo.Length > 0);
				}
			}

			/// <summary>
			/// Builds the child's environment block from this process's variables, dropping any
			/// inherited broker variable and appending a fresh one that carries pipeInfo. It then
			/// starts the process with CreateProcess and wraps it in a Process object.
			/// </summary>
			private static IProcess launch(string exePath, string arguments, PipeStartInfo pipeInfo, PipedProcess ret)
			{
				// get startup settings
				Kernel32.STARTUPINFO sInfo = new Kernel32.STARTUPINFO();
				sInfo.cb = Marshal.SizeOf(sInfo); // must set before passing.  Very important step.
				Kernel32.PROCESS_INFORMATION pInfo = new Kernel32.PROCESS_INFORMATION();

				// build environment: copies all environment variables except the messaging info
				string environment = string.Empty;
				// Each entry is written as name=value followed by a NUL character, so a variable
				// FOO with value 1 becomes FOO=1 and then a NUL.
				System.Collections.IDictionary variables = Environment.GetEnvironmentVariables();
				foreach (string s in variables.Keys)
				{
					if (s != PipeStartInfo.BrokerVariable) // do not inherit the brokering message
						environment += s + "=" + variables[s] + "\0"; // each environment block element is terminated with null byte
				}

				// add this on so that we can pass it via the pipe on get get on the other side
				// (named, so the child finds it by BrokerVariable; the extra null ends the block)
				environment += PipeStartInfo.BrokerVariable + PipeStartInfo.EnvStartChar + pipeInfo.ToString() + PipeStartInfo.EnvEndChar + "\0";

				// environment block must be unicode on NT/2000/2003+, not on 9x.
				int unicode = 0x000;
				byte[] bvals;
				// On Win32NT the block is encoded as UTF-16 and the matching CreateProcess flag is
				// set; other platforms use the ANSI code page.
				if (Environment.OSVersion.Platform == PlatformID.Win32NT) // 0x0400 is unicode flag value
				{
					unicode = 0x400;
					bvals = Encoding.Unicode.GetBytes(environment);
				}
				else
					bvals = Encoding.Default.GetBytes(environment);

				// pin our environment block, we do this because it is done WAY down low
				GCHandle ptrEnvironment = GCHandle.Alloc(bvals, GCHandleType.Pinned);
				// The pinned handle is freed in finally even when CreateProcess fails and the
				// exception is thrown.
				try
				{
					// use default security, default current directory
					IntPtr p = ptrEnvironment.AddrOfPinnedObject();
					// The trimmed path is quoted so spaces survive: the path " my tool.exe" with
					// arguments -v gives the command line "my tool.exe" -v. Handle inheritance is
					// off, and the child starts in the parent's current directory.
					if (!Kernel32.CreateProcess(null, "\"" + exePath.Trim() + "\" " + arguments, IntPtr.Zero, IntPtr.Zero, false, unicode, p, null, ref sInfo, ref pInfo))
						throw new Exception("CreateProcess Failed");
				}
				finally
				{
					// free the pinned handle immediently after calling createprocess
					ptrEnvironment.Free();
				}

				// GetProcessById throws if the child has already exited by this point.
				ret._process = Process.GetProcessById(pInfo.dwProcessId);

				return ret;
			}

			/// <summary>
			/// The broker and its pipe details are built before the child starts, so those details
			/// can be written into the child's environment; launch then fills in _process.
			/// </summary>
			public static IProcess Launch(string exePath, string arguments, InterfaceRequestedCallback interfaceRequestCallback)
			{
				PipeStartInfo pipeStartInfo = new PipeStartInfo();
				PipedProcess pipedProcess = new PipedProcess(pipeStartInfo, interfaceRequestCallback);
				return launch(exePath, arguments, pipeStartInfo, pipedProcess);
			}
			public static IProcess Launch(string exePath, string arguments, object[] supportedInterfaces)
			{
				PipeStartInfo pipeStartInfo = new PipeStartInfo();
				PipedProcess pipedProcess = new PipedProcess(pipeStartInfo, supportedInterfaces);
				return launch(exePath, arguments, pipeStartInfo, pipedProcess);
			}

			

			/// <summary>
			/// Child-side entry point. The first call made while the broker variable is set parses
			/// it into a PipeStartInfo and creates the singleton. Later calls add the callback
			/// directly to the delegate field. Without the variable it returns null, and a later
			/// call tries again.
			/// </summary>
			public static IProcess AcceptBrokering(InterfaceRequestedCallback interfaceRequestCallback)
			{
				if (singleton == null)
				{
					string pipeInfo = Environment.GetEnvironmentVariable(PipeStartInfo.BrokerVariable);
					if (pipeInfo != null && pipeInfo != string.Empty)
					{
						PipeStartInfo pipeStartInfo = new PipeStartInfo(pipeInfo);
						singleton = new PipedProcess(pipeStartInfo, interfaceRequestCallback);
					}
				}
				else
					singleton._interfaceRequestedEvent += interfaceRequestCallback;
				return singleton;
			}

			/// <summary>
			/// Same flow as the callback overload, but later calls append the objects to the
			/// singleton's list.
			/// </summary>
			public static IProcess AcceptBrokering(object[] supportedInterfaces)
			{
				if (singleton == null)
				{
					string pipeInfo = Environment.GetEnvironmentVariable(PipeStartInfo.BrokerVariable);
					if (pipeInfo != null && pipeInfo != string.Empty)
					{
						PipeStartInfo pipeStartInfo = new PipeStartInfo(pipeInfo);
						singleton = new PipedProcess(pipeStartInfo, supportedInterfaces);
					}
				}
				else
				{
					foreach (Object o in supportedInterfaces)
					{
						singleton._retrievableInterfaces.Add(o);
					}
				}
				return singleton;
			}

			/// <summary>
			/// Process.Kill ends the child at once with no chance to clean up, unlike CloseProcess.
			/// </summary>
			public override void KillProcess()
			{
				// KILLS
				if (_process != null)
					_process.Kill();
			}

			/// <summary>
			/// In the child, _process is null, so the master side is reported as not exited.
			/// </summary>
			public override bool ProcessHasExited()
			{
				if (_process != null)
					return _process.HasExited;
				else
					return false;
			}

			/// <summary>
			/// Exceptions are swallowed, including the one from a null _process in the child, so
			/// there the call returns at once.
			/// </summary>
			public override void WaitForProcessExit()
			{
				try
				{
					_process.WaitForExit();
				}
				catch { }
			}

			public override IntPtr GetProcessHandle()
			{
				return _process.Handle;
			}

			public override int GetProcessId()
			{
				return _process.Id;
			}

			/// <summary>
			/// Process.WaitForInputIdle throws for a process without a message loop; that exception
			/// is swallowed and the call returns.
			/// </summary>
			public override void WaitForInputIdle()
			{
				try
				{
					_process.WaitForInputIdle();
				}
				catch { }
			}

			/// <summary>
			/// CloseMainWindow only asks the main window to close. Its result is ignored, and the
			/// child may keep running.
			/// </summary>
			public override void CloseProcess()
			{
				if (_process != null)
					_process.CloseMainWindow();
			}

			/// <summary>
			/// Base disposal runs first. Then the communicator, if it is disposable, and the
			/// Process object are released, and singleton is cleared so a later AcceptBrokering
			/// builds a new one.
			/// </summary>
			public override void Dispose()
			{
				base.Dispose();

				if (!_disposed)
				{
					if (_comm != null && _comm is IDisposable)
						_comm.Dispose();
					if (_process != null)
						_process.Dispose();
					_process = null;

					singleton = null;
				}
			}

			public static IProcess GetCurrentMasterProcess()
			{
				return singleton;
			}
		}

		/// <summary>
		/// Lets Launch run endProcessWait asynchronously through BeginInvoke.
		/// </summary>
		private delegate void EndProcessWaitDelegate(IProcess process);


		public LocalProcess()
		{
		}

		/// <summary>
		/// True when either the broker environment variable is set or this code runs in a domain
		/// created by MasterAppDomainProcess.
		/// </summary>
		public static bool IsLaunchedForBrokering
		{
			get
			{
				return PipedProcess.IsLaunchedForBrokering || AppDomainProcess.IsAppDomainProcess();
			}
		}
		/// <summary>
		/// The domain check comes first. Otherwise the piped singleton is returned, which is null
		/// until AcceptBrokering succeeds.
		/// </summary>
		public static IProcess CurrentMasterProcess
		{
			get
			{
				if (AppDomainProcess.IsAppDomainProcess())
					return AppDomainProcess.GetCurrentMasterProcess();
				else
					return PipedProcess.GetCurrentMasterProcess();
			}
		}

		/// <summary>
		/// Defaults to a separate process over pipes rather than a new AppDomain.
		/// </summary>
		public static IProcess Launch(string exePath, string arguments, InterfaceRequestedCallback interfaceRequestCallback)
		{
			return Launch(exePath, arguments, false, interfaceRequestCallback);
		}

		public static IProcess Launch(string exePath, string arguments, params object[] supportedInterfaces)
		{
			return Launch(exePath, arguments, false, supportedInterfaces);
		}

		/// <summary>
		/// After launching, endProcessWait runs on a pool thread, so the returned handle is
		/// disposed as soon as the child ends. Callers shouldn't rely on it after that.
		/// </summary>
		public static IProcess Launch(string exePath, string arguments, bool useAppDomain, InterfaceRequestedCallback interfaceRequestCallback)
		{
			IProcess ret = null;

			if (useAppDomain)
				ret = AppDomainProcess.Launch(exePath, arguments, interfaceRequestCallback);
			else
				ret = PipedProcess.Launch(exePath, arguments, interfaceRequestCallback);

			if (ret != null)
				new EndProcessWaitDelegate(endProcessWait).BeginInvoke(ret, null,null);

			return ret;
		}

		public static IProcess Launch(string exePath, string arguments, bool useAppDomain, object[] supportedInterfaces)
		{
			IProcess ret = null;

			if (useAppDomain)
				ret = AppDomainProcess.Launch(exePath, arguments, supportedInterfaces);
			else
				ret = PipedProcess.Launch(exePath, arguments, supportedInterfaces);

			if (ret != null)
				new EndProcessWaitDelegate(endProcessWait).BeginInvoke(ret, null,null);

			return ret;
		}

		/// <summary>
		/// The domain check decides the variant, so a child domain never reads the pipe variable.
		/// </summary>
		public static IProcess AcceptBrokering(InterfaceRequestedCallback interfaceRequestCallback)
		{
			if (AppDomainProcess.IsAppDomainProcess())
				return AppDomainProcess.AcceptBrokering(interfaceRequestCallback);
			else
				return PipedProcess.AcceptBrokering(interfaceRequestCallback);
		}

		public static IProcess AcceptBrokering(params object[] supportedInterfaces)
		{
			if (AppDomainProcess.IsAppDomainProcess())
				return AppDomainProcess.AcceptBrokering(supportedInterfaces);
			else
				return PipedProcess.AcceptBrokering(supportedInterfaces);
		}

		/// <summary>
		/// Blocks until the child ends, then disposes the handle. For the domain variant this kills
		/// the child's windows and unloads the domain; for the piped variant it releases the
		/// Process object and the communicator.
		/// </summary>
		private static void endProcessWait(IProcess process)
		{
			process.WaitForProcessExit();
			((IDisposable)process).Dispose();
		}

	}
}
