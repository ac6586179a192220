/*
 * Runs the client as a single instance: OnStartup takes a named mutex, and the process that
 * creates it goes on to normal startup, while any later process sends its arguments to an existing
 * instance's main window through WM_COPYDATA and then shuts down. In the first instance, AppMain
 * reads the startup arguments through ParametersParser callbacks that write into
 * SettingsManager.Instance.Settings or fill a local file list. It then sets the culture, shows
 * JobsWindow modally while files are queued in the background, and after the window closes saves
 * settings, hands off pending tasks, cleans the temp folder and trims the log. AppMutex is the
 * state shared between startup and the final cleanup callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Globalization;
using System.Reflection;
using Alvavex.Wrappers;
using FairbrieftClient.UI;
using FairbrieftClient.Utils;

using System.Runtime.InteropServices;
using System.Diagnostics;

namespace FairbrieftClient
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		/// <summary>
		/// The attribute lets the catch block below also receive corrupted-state exceptions on .NET
		/// Framework, so they are logged and the app shuts down instead of the process simply
		/// ending.
		/// </summary>
		[HandleProcessCorruptedStateExceptions()]
		private void AppMain(object sender, StartupEventArgs e)
		{
			// Any exception thrown during startup, argument parsing, the dialog or cleanup is
			// logged, and the application shuts down.
			try
			{
				QuickLogger.LogInfo("=== Application start up ===");
				QuickLogger.LogInfo("Version: " + AssemblyName.GetAssemblyName(Assembly.GetExecutingAssembly().Location).Version.ToString());
				QuickLogger.LogInfo("Settings:", SettingsManager.Instance.Settings.DumpSettings(false));

				QuickLogger.LogInfo("Setting handlers...");
				AppDomain.CurrentDomain.UnhandledException += UnhandledException;
				App.Current.DispatcherUnhandledException += CurrentDispatcherUnhandledException;

				// Set global concurrent connections limit
				int MaxThreads = Math.Max(Environment.ProcessorCount, SettingsManager.Instance.Settings.Threads);
				// MaxThreads is never below the processor count because SetMaxThreads rejects
				// smaller values; e.g. 8 processors and Threads = 2 gives 8 for the pool, while
				// the library below is still throttled to 2.
				int MaxWorkerThreads;
				int MaxIOC;
				ThreadPool.GetMaxThreads(out MaxWorkerThreads, out MaxIOC);
				// The current I/O completion port maximum is passed back unchanged, so only the
				// worker limit moves; Result is false when the runtime refuses the value.
				bool Result = ThreadPool.SetMaxThreads(MaxThreads, MaxIOC);
				QuickLogger.LogInfo(String.Format("Setting limit in ThreadPool to {0} ({1})", MaxThreads, Result));
				// Set maximum library consurrency
				FairbrieftLibrary.Instance.SetMaxThreads(SettingsManager.Instance.Settings.Threads);
				QuickLogger.LogInfo(String.Format("Library throttled to {0} concurrent connections", SettingsManager.Instance.Settings.Threads));

				List<String> Files = new List<string>();
				bool DeleteAfterUsage = false;
				bool ConfigureDefaults = false;
				String PrintType = "";

				// Read console parameters
				ParametersParser ArgParser = new ParametersParser(
					(Arg) =>
					{
						// The parser passes an argument to this callback when no registered name
						// takes it, and it is treated as a file to submit.
						Files.Add(Arg);
					}
				);

				// All names must be registered before Parse runs, or their arguments would be
				// handled by the file callback instead.
				RegisterProxyParameters(ArgParser);
				RegisterPrintSettingsParameters(ArgParser);

				ArgParser.RegisterSwitch("DeleteAfterUsage", () =>
				{
					DeleteAfterUsage = true;
				});

				ArgParser.RegisterSwitch("ConfigureDefaults", () =>
				{
					ConfigureDefaults = true;
				});

				ArgParser.RegisterParameter("PrintType", (Arg) =>
				{
					// Lower-casing here lets the later "duplex" check match any casing.
					PrintType = Arg.ToLower();
				}, false);

				ArgParser.RegisterParameter("Language", (Arg) =>
				{
					if (!SettingsManager.Instance.Settings.IgnoreBrewerLanguage)
					{
						int LanguageInt;
						// A numeric value is read as a culture identifier, e.g. 1031 gives "de";
						// GetCultureInfo throws for an unknown identifier.
						if (int.TryParse(Arg, out LanguageInt))
						{
							SettingsManager.Instance.Settings.Language = CultureInfo.GetCultureInfo(LanguageInt).TwoLetterISOLanguageName;
							return;
						}
						SettingsManager.Instance.Settings.Language = Arg;
					}
				}, false);

				// Read contents of a file that contains all files to be submitted including attachments, separated by '|'
				ArgParser.RegisterParameter("ProxiedFiles", (Arg) =>
				{
					if (File.Exists(Arg))
					{
						// Splitting on '|' with nothing trimmed means a trailing separator adds an
						// empty entry, which later fails File.Exists and is only logged; the list
						// file is deleted once read.
						Files.AddRange(File.ReadAllText(Arg).Split('|'));
						File.Delete(Arg);
					}
					else
						QuickLogger.LogWarning("Received stream of files via \"" + Arg + "\", but file did not exist.");
				}, false);

				// Read console parameters
				ArgParser.Parse(e.Args);

				QuickLogger.LogInfo(String.Format("Read {0} file(s) from program arguments", Files.Count));

				// Set language and culture
				QuickLogger.LogInfo("Setting language: " + SettingsManager.Instance.Settings.Language);
				// GetCultureInfo throws for an unknown name, which lands in the outer catch and
				// shuts the app down.
				CultureInfo Culture = CultureInfo.GetCultureInfo(SettingsManager.Instance.Settings.Language);
				CultureInfo.DefaultThreadCurrentCulture = Culture;
				CultureInfo.DefaultThreadCurrentUICulture = Culture;
				// The default cultures only reach threads that start later, so the thread that is
				// already running is set explicitly.
				Thread.CurrentThread.CurrentCulture = Culture;
				Thread.CurrentThread.CurrentUICulture = Culture;

				bool UseDuplex = SettingsManager.Instance.Settings.Duplex;

				if (SettingsManager.Instance.Settings.UseBrewerPrintSettings)
				{
					// With brewer print settings on, duplex depends only on PrintType, so a
					// missing PrintType means simplex even if the Duplex parameter was set.
					UseDuplex = PrintType == "duplex";
				}

				// Show main window
				JobsWindow Window = new JobsWindow();

				if (ConfigureDefaults)
				{
					Window.GoToPrintSettings();
				}
				else
				{
					// Queue files from args
					Task.Run(() =>
					{
						// This runs on a pool thread at the same time as ShowDialog, so the window
						// appears without waiting for the file checks.
						foreach (string File in Files)
						{
							if (System.IO.File.Exists(File))
								Window.JobDataGrid.AddJob(File, DeleteAfterUsage, UseDuplex);
							else
								QuickLogger.LogWarning("Input file does not exist: \"" + File + "\"");
						}
					});
				}
				// ShowDialog blocks until the window closes, so everything after this is shutdown
				// work.
				Window.ShowDialog();

				// Save changes to settings
				QuickLogger.LogInfo("Saving settings");
				// Settings are saved after the window closes, so values set from the command line
				// are persisted as well.
				SettingsManager.Instance.Save();

				// Wait until in-flight tasks are finished
				QuickLogger.LogInfo("Waiting in-flight tasks");
				// The callback receives the number of tasks still pending, and it is where the
				// logger stops and the single-instance mutex is closed.
				Window.StopInFlightTasks((Tasks) => {

					QuickLogger.LogInfo(String.Format("There are {0} task(s) pending, they will be handled in the background", Tasks));

					QuickLogger.LogInfo("Application mutex released");
					QuickLogger.LogInfo("Goodbye");

					// Stop logger
					QuickLogger.Stop();

					// Release application lock
					AppMutex.Close();
				
				});

				
				QuickLogger.LogInfo("Garbage collection");
				GC.Collect();

				// Clean up garbage
				QuickLogger.LogInfo("Clean up");
				CleanUpTemp();
				QuickLogger.LogInfo("Goodbye");
				// Trim log file to 10MB
				QuickLogger.TrimLogFile();

			} catch(Exception ex) {
				QuickLogger.LogError("Something went wrong: " + ex.ToString());
				App.Current.Shutdown();
			}
		}

		/// <summary>
		/// Unhandled exceptions on the UI dispatcher are logged and the app shuts down; Handled is
		/// left unset.
		/// </summary>
		void CurrentDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
		{
			QuickLogger.LogError("Unhandled caught: " + e.Exception.ToString());
			App.Current.Shutdown();
		}

		void UnhandledException(object sender, UnhandledExceptionEventArgs args)
		{
			QuickLogger.LogError("Unhandled caught: " + args.ExceptionObject.ToString());
			App.Current.Shutdown();
		}
		
		/// <summary>
		/// A value that fails to parse is logged and the setting keeps its earlier value.
		/// Enum.TryParse ignores case and also accepts numeric strings, including ones that match
		/// no named member.
		/// </summary>
		private void RegisterPrintSettingsParameters(ParametersParser Parser)
		{
			Parser.RegisterParameter("Duplex", (Arg) =>
			{
				// bool.TryParse accepts only "true" or "false", ignoring surrounding whitespace;
				// "1" or "yes" fail.
				bool value;
				// verified value: FALSE, true, False, TRUE
				if (bool.TryParse(Arg, out value))
				{
					SettingsManager.Instance.Settings.Duplex = value;
				}
				else
				{
					QuickLogger.LogError("Cannot parse Duplex from command line");
				}

			}, false);

			Parser.RegisterParameter("Color", (Arg) =>
			{
				bool value;
				// verified value: FALSE, true, False, TRUE
				if (bool.TryParse(Arg, out value))
				{
					SettingsManager.Instance.Settings.Color = value;
				}
				else
				{
					QuickLogger.LogError("Cannot parse Color from command line");
				}

			}, false);

			Parser.RegisterParameter("Envelope", (Arg) =>
			{
				FairbrieftPrinterSettings.Envelope value;
				if (Enum.TryParse(Arg, true, out value))
				{
					SettingsManager.Instance.Settings.Envelope = value;
				}
				else
				{
					QuickLogger.LogError("Cannot parse Envelope from command line");
				}

			}, false);

			Parser.RegisterParameter("Grammage", (Arg) =>
			{
				FairbrieftPrinterSettings.Grammage value;
				if (Enum.TryParse(Arg, true, out value))
				{
					SettingsManager.Instance.Settings.Grammage = value;
				}
				else
				{
					QuickLogger.LogError("Cannot parse Grammage from command line");
				}

			}, false);

			Parser.RegisterParameter("Certified", (Arg) =>
			{
				FairbrieftPrinterSettings.Certified value;
				if (Enum.TryParse(Arg, true, out value))
				{
					SettingsManager.Instance.Settings.Certified = value;
				}
				else
				{
					QuickLogger.LogError("Cannot parse Certified from command line");
				}

			}, false);

			Parser.RegisterParameter("Priority", (Arg) =>
			{
				FairbrieftPrinterSettings.Priority value;
				if (Enum.TryParse(Arg, true, out value))
				{
					SettingsManager.Instance.Settings.Priority = value;
				}
				else
				{
					QuickLogger.LogError("Cannot parse Priority from command line");
				}

			}, false);

			Parser.RegisterParameter("ReceiptNotification", (Arg) =>
			{
				FairbrieftPrinterSettings.ReceiptNotification value;
				if (Enum.TryParse(Arg, true, out value))
				{
					SettingsManager.Instance.Settings.ReceiptNotification = value;
				}
				else
				{
					QuickLogger.LogError("Cannot parse ReceiptNotification from command line");
				}
			}, false);

			Parser.RegisterParameter("DeliveryAttempts", (Arg) =>
			{
				int value;
				// Any integer is stored, including zero or a negative count.
				if (int.TryParse(Arg, out value))
				{
					SettingsManager.Instance.Settings.DeliveryAttempts = value;
				}
				else
				{
					QuickLogger.LogError("Cannot parse DeliveryAttempts from command line");
				}

			}, false);

		}

		/// <summary>
		/// Host, user name and password are stored as given; only the protocol and port are parsed.
		/// </summary>
		private void RegisterProxyParameters(ParametersParser Parser)
		{
			Parser.RegisterParameter("ProxyHost", (Arg) =>
			{
				SettingsManager.Instance.Settings.ProxyHost = Arg;
			}, false);

			Parser.RegisterParameter("ProxyType", (Arg) =>
			{
				ProxyType Type;
				if (Enum.TryParse(Arg, true, out Type))
				{
					SettingsManager.Instance.Settings.ProxyProtocol = Type;
				}
				else
				{
					QuickLogger.LogError("Cannot parse ProxyType from command line");
				}
			}, false);

			Parser.RegisterParameter("ProxyPort", (Arg) =>
			{
				int Port;
				// The port is not range-checked, so 70000 or -1 would be stored.
				if (Int32.TryParse(Arg, out Port))
				{
					SettingsManager.Instance.Settings.ProxyPort = Port;
				}
				else
				{
					QuickLogger.LogError("Cannot parse ProxyPort from command line");
				}
			}, false);

			Parser.RegisterParameter("ProxyUsername", (Arg) =>
			{
				SettingsManager.Instance.Settings.ProxyUserName = Arg;
			}, true);

			Parser.RegisterParameter("ProxyPassword", (Arg) =>
			{
				SettingsManager.Instance.Settings.ProxyPassword = Arg;
			}, true);
		}

		/// <summary>
		/// Deletes the whole temp folder recursively; any failure, such as a file still in use, is
		/// ignored and the folder may remain.
		/// </summary>
		private void CleanUpTemp()
		{
			// Remove temp files
			try
			{
				String tempDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ALVAVEX fairBrieft");

				if (System.IO.Directory.Exists(tempDir))
					System.IO.Directory.Delete(tempDir, true);

			}
			catch
			{
			}
		}

		public App()
		{
			// Set in the constructor so it applies before any window is created; false lets WPF
			// rescale when the DPI changes.
			AppContext.SetSwitch("Switch.System.Windows.DoNotScaleForDpiChanges", false);
		}

		/// <summary>
		/// Only the instance that creates the mutex calls base.OnStartup, which raises Startup; a
		/// second instance skips it, forwards its arguments and shuts down.
		/// </summary>
		protected override void OnStartup(StartupEventArgs e)
		{

			bool Created;

			// Lock application
			AppMutex = new Mutex(true, "ALVAVEX fairBrieft", out Created);

			// Process command
			if (Created)
			{
				base.OnStartup(e);
				return;
			}

			// Both pointers start at zero so the finally block has defined values even if an
			// allocation fails partway.
			IntPtr ArgsPtr = IntPtr.Zero;
			IntPtr CopyDataPtr = IntPtr.Zero;
			try
			{
				// Arguments are joined with '|', so an argument that itself contains '|' reaches
				// the receiver as two entries.
				String Args = String.Join("|", e.Args);
				ArgsPtr = Marshal.StringToHGlobalUni(Args);
				// cbData counts two bytes per character and the terminating null that
				// StringToHGlobalUni appends, e.g. "a.pdf|b.pdf" is 11 characters and gives 24.
				CopyDataPtr = User32Utils.StructAlloc(new User32Utils.COPYDATASTRUCT()
				{
					dwData = new IntPtr(3408460623650551L),
					lpData = ArgsPtr,
					cbData = (Args.Length + 1) * 2
				});

				IntPtr hWnd = IntPtr.Zero;

				// The process name is the friendly name up to its first dot, e.g. "App.exe" gives
				// "App".
				String thisProcessName = AppDomain.CurrentDomain.FriendlyName.Split('.')[0];
				int thisProcessId = Process.GetCurrentProcess().Id;
				// The query is deferred and runs Process.GetProcesses again on every pass of the
				// loop below, so instances that start later are found.
				IEnumerable<Process> OtherInstances = from p in Process.GetProcesses()
								  where p.ProcessName == thisProcessName && p.Id != thisProcessId
								  select p;

				// i is tested before it increments, so the loop makes 50 passes of 200 ms, about
				// 10 seconds.
				for (int i = 0; i++ < 50; /* 10 seconds */ )
				{
					Thread.Sleep(200); // Let another process to catchup our mutex check
					foreach (Process p in OtherInstances)
					{
						try
						{
							// Refresh drops cached process data, which matters because
							// MainWindowHandle stays zero until the other instance has created its
							// window; errors such as the process exiting are ignored.
							p.Refresh();
							hWnd = p.MainWindowHandle;
							if (hWnd != IntPtr.Zero)
								break;
						}
						catch
						{
						}
					}
					if (hWnd != IntPtr.Zero)
						break;
				}

				if (hWnd != IntPtr.Zero)
				{
					// A zero result is taken as the message not being accepted, so the send is
					// retried up to 50 more times at 200 ms intervals.
					if (User32Utils.SendMessage(hWnd, AlvavexConstants.WM_COPYDATA, hWnd, CopyDataPtr) == IntPtr.Zero)
					{
						// Windows may yield the target process a little bit longer in the first attempt
						bool Delivered = false;
						for (int i = 0; i++ < 50; /* 10 seconds */ )
						{
							Thread.Sleep(200);
							if (User32Utils.SendMessage(hWnd, AlvavexConstants.WM_COPYDATA, hWnd, CopyDataPtr) != IntPtr.Zero)
							{
								// No need to perform MessageBox when pick up succeeds
								Delivered = true;
								break;
							}
						}
						if (!Delivered)
							MessageBox.Show("Cannot add letter to the original ALVAVEX fairBrieft instance.");
					}
				}
				else
				{
					MessageBox.Show("Cannot find window of the original ALVAVEX fairBrieft instance.");
				}
			}
			finally
			{
				// Always clear the shared allocated memory
				User32Utils.FreePtr(ref ArgsPtr);
				User32Utils.FreePtr(ref CopyDataPtr);
			}
			// This instance exits whether or not the arguments were delivered.
			App.Current.Shutdown();
		}

		/// <summary>
		/// The static field keeps the mutex referenced while the first instance runs; it is closed
		/// in the callback passed to StopInFlightTasks.
		/// </summary>
		private static Mutex AppMutex;
	}
}
