/*
 * Wraps a Reflection application behind the terminal client interfaces by handing each action to
 * an ITerminalProxy built around an IBM or OpenSystems control. Connect calls LoadTypes, which
 * does one of two things: it starts Reflection and creates a control from a profile or a
 * terminal-type GUID, or, in attach mode, it searches running applications for a connected session
 * matching the profile path or host. Only after that succeeds are the proxy's events subscribed
 * and forwarded as ScreenChanged, CursorChanged, FieldChanged and ConnectionChanged. Disconnect
 * removes those handlers, and it disconnects and closes only what this instance started itself. A
 * static AssemblyResolve handler loads assemblies the runtime cannot find from folders on PATH.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;
using UiPath.Terminal.Events;
using UiPath.Terminal.Helpers;
using UiPath.Terminal.Properties;
using UiPath.Terminal.Service;
using Attachmate.Reflection.Framework;
using Attachmate.Reflection.Emulation.OpenSystems;
using Attachmate.Reflection.Emulation.IbmHosts;
using System.Drawing;

namespace UiPath.Terminal.Attachmate
{
  /// <summary>
  /// Terminal client for Reflection sessions on IBM and OpenSystems hosts
  /// </summary>
  public class AttachmateTerminal : ITerminalClient, ITerminalActions, ITerminalEvents
    {
        /// <summary>
        /// Folder where the first assembly was found on PATH. Once it is set, later lookups search
        /// only this folder; while it is null, every failed lookup scans PATH again.
        /// </summary>
        static string resolvePath = null;
        /// <summary>
        /// Control type IDs passed to CreateControl for TN3270, TN5250 and VT connections made
        /// without a profile.
        /// </summary>
        static readonly Guid _guid_3270 = new Guid("{09E5A1B4-0BA6-4546-A27D-FE4762B7ACE1}");
        static readonly Guid _guid_5250 = new Guid("{AF03A446-F278-4624-B9EF-C896DF2CA1CA}");
        static readonly Guid _guid_VT = new Guid("{BE835A80-CAB2-40d2-AFC0-6848E486BF58}");

        /// <summary>
        /// Runs once, before the first instance is created or a static member is used, so the
        /// handler is in place for every later assembly the runtime fails to resolve in this
        /// AppDomain.
        /// </summary>
        static AttachmateTerminal()
        {
            AppDomain.CurrentDomain.AssemblyResolve += AssemblyResolveHandler;
        }

        static Assembly AssemblyResolveHandler(object sender, ResolveEventArgs args)
        {
            // Keeps only the simple name from the full display name, so "Some.Lib,
            // Culture=neutral, PublicKeyToken=null" becomes "Some.Lib.dll".
            string name = args.Name.Split(',')[0] + ".dll";
            if (resolvePath == null)
            {
                // PATH entries are tried in order and the first folder holding the file wins. The
                // version and culture in the request are not checked against the file found.
                foreach (var folder in Environment.GetEnvironmentVariable("PATH").Split(';'))
                {
                    var file = Path.Combine(folder, name);
                    if (File.Exists(file))
                    {
                        resolvePath = folder;
                        return Assembly.LoadFile(file);
                    }
                }
            }
            else
            {
                // Once a folder is cached, a file missing there returns null and PATH is not
                // searched again.
                var file = Path.Combine(resolvePath, name);
                if (File.Exists(file))
                {
                    return Assembly.LoadFile(file);
                }
            }
            return null;
        }

        /// <summary>
        /// Proxy over the Reflection control. It is null before a successful LoadTypes and after
        /// Disconnect, and the action methods below use it without a null check.
        /// </summary>
        private ITerminalProxy terminalDelegate;
        /// <summary>
        /// Reflection application that owns the control, either started by LoadTypes or taken from
        /// a running instance when attaching.
        /// </summary>
        private Application reflectionApp;
        /// <summary>
        /// True when the session was found in an application that was already running; Disconnect
        /// then leaves that session and application open.
        /// </summary>
        private bool attachMode = false;

        public event ScreenChangedEventHandler ScreenChanged;
        public event FieldChangedEventHandler FieldChanged;
        public event CursorChangedEventHandler CursorChanged;
        public event ConnectionChangedEventHandler ConnectionChanged;
        public event TerminalErrorEventHandler TerminalErrorRaised
        {
            add
            {
                // not implemented
            }
            remove
            {
                // not implemented
            }
        }
        public event ControlKeyReceivedEventHandler ControlKeyReceived
        {
            add
            {
                // not implemented
            }
            remove
            {
                // not implemented
            }
        }

        /// <summary>
        /// LoadTypes must succeed before anything is subscribed, so a failed load returns its code
        /// with no handlers attached. Exceptions, including the NotSupportedException for
        /// unsupported terminal types, are logged and reported as InvalidOperation.
        /// </summary>
        public TerminalResultCode Connect(ConnectionData connectionData)
        {
            try
            {
                TerminalResultCode resultLoad = LoadTypes(connectionData);
                if (TerminalResultCode.Success.Equals(resultLoad) == false)
                {
                    return resultLoad;
                }

                terminalDelegate.Connected += ConnectedHandler;
                terminalDelegate.Disconnected += DisconnectedHandler;
                terminalDelegate.Closed += ClosedHandler;
                terminalDelegate.CursorChanged += CursorChangedHandler;
                terminalDelegate.ScreenChanged += ScreenChangedHandler;
                terminalDelegate.KeysSent += KeysSentHandler;
                // Connect is called on the proxy in attach mode too, and its result is mapped to a
                // TerminalResultCode.
                return terminalDelegate.Connect().ToResultCode();
            }
            catch (Exception ex)
            {
                Log.Instance.Error("Error connecting terminal: {0}", ex.ToString());
                return TerminalResultCode.InvalidOperation;
            }
        }

        private void KeysSentHandler(object sender, UKeysSentEventArgs args)
        {
            // The field lookup runs off the event thread, so the cursor read inside it can already
            // reflect keys sent later. It uses the terminal of this event, which a Disconnect in
            // between does not take away.
            var terminal = terminalDelegate;
            Task.Run(() =>
            {
                var field = terminal.GetField(args.Row, args.Column);
                if (field != null)
                {
                    FieldChanged?.Invoke(this, new FieldChangedEventArgs(field, new CursorPosition(terminal.CursorRow, terminal.CursorColumn)));
                }
            });
        }

        /// <summary>
        /// Each change notification builds a full screen snapshot through GetScreen.
        /// </summary>
        private void ScreenChangedHandler(object sender, EventArgs e)
        {
            ScreenChanged?.Invoke(this, new ScreenChangedEventArgs(GetScreen()));
        }
        private void CursorChangedHandler(object sender, EventArgs e)
        {
            // The position is read from the proxy when the event arrives, not taken from the event
            // arguments.
            CursorChanged?.Invoke(this, new CursorChangedEventArgs(new CursorPosition(terminalDelegate.CursorRow, terminalDelegate.CursorColumn)));
        }

        private void ClosedHandler(object sender, EventArgs e)
        {
            // Forwards the proxy's sender rather than this instance. Both Closed and Disconnected
            // map to Disconnected with Success.
            ConnectionChanged?.Invoke(sender, new ConnectionChangedEventArgs(ConnectionStatus.Disconnected, TerminalResultCode.Success));
        }

        private void DisconnectedHandler(object sender, EventArgs e)
        {
            ConnectionChanged?.Invoke(sender, new ConnectionChangedEventArgs(ConnectionStatus.Disconnected, TerminalResultCode.Success));
        }

        private void ConnectedHandler(object sender, EventArgs e)
        {
            // Once the connection is up, adds a view of the underlying control to the
            // application's Frame. If the application returns no Frame, nothing is done.
            global::Attachmate.Reflection.UserInterface.IFrame iFrame = (global::Attachmate.Reflection.UserInterface.IFrame)reflectionApp.GetObject("Frame");
            if (iFrame != null)
            {
                iFrame.CreateView(terminalDelegate.InnerTerminal);
            }
        }

        public TerminalResultCode Disconnect()
        {
            try
            {
                // Disconnect returns NotConnected if there is neither a delegate nor an application;
                // an application started without a supported control is still closed.
                if (terminalDelegate != null)
                {
                    // In attach mode the proxy is not disconnected, so the existing session stays
                    // as it was found.
                    if (!attachMode)
                    {
                        terminalDelegate.Disconnect();
                    }
                    terminalDelegate.Connected -= ConnectedHandler;
                    terminalDelegate.Disconnected -= DisconnectedHandler;
                    terminalDelegate.Closed -= ClosedHandler;
                    terminalDelegate.CursorChanged -= CursorChangedHandler;
                    terminalDelegate.ScreenChanged -= ScreenChangedHandler;
                    terminalDelegate.KeysSent -= KeysSentHandler;
                    // Handlers are removed before the reference is dropped, so events from the old
                    // control no longer reach this instance.
                    terminalDelegate = null;
                }
                else if (reflectionApp == null)
                {
                    return TerminalResultCode.NotConnected;
                }

                if (reflectionApp != null)
                {
                    if (!attachMode)
                    {
                        // Reflection is closed only when LoadTypes started it; an attached
                        // application keeps running and is only released.
                        reflectionApp.Close(ApplicationCloseOption.Light);
                    }
                    reflectionApp = null;
                }
                return TerminalResultCode.Success;
            }
            catch
            {
                return TerminalResultCode.UnexpectedFailure;
            }
        }

        /// <summary>
        /// A null delegate means never connected or already disconnected; otherwise the proxy
        /// reports the live state.
        /// </summary>
        public bool Connected
        {
            get
            {
                if (terminalDelegate == null)
                {
                    return false;
                }
                return terminalDelegate.IsConnected;
            }
        }

        /// <summary>
        /// This and the action methods below forward to the proxy without checks. They need a
        /// successful Connect with no Disconnect since; otherwise the null proxy throws.
        /// </summary>
        public ScreenData GetScreen()
        {
            return terminalDelegate.GetScreen();
        }

        public TerminalResultCode MoveCursor(int row, int column)
        {
            return terminalDelegate.MoveCursor(row, column);
        }

        public TerminalResultCode SendControlKey(ControlKey key)
        {
            return terminalDelegate.SendControlKey(key);
        }

        public TerminalResultCode SendKeys(string keys)
        {
            return terminalDelegate.SendKeys(keys);
        }

        public TerminalResultCode SetField(TerminalField criteria, string text, out string actualText)
        {
            return terminalDelegate.SetField(criteria, text, out actualText);
        }

        public TerminalResultCode WaitKbEnabled(int timeout)
        {
            return terminalDelegate.WaitKbEnabled(timeout);
        }

        public TerminalResultCode WaitScreenReady(int timeout)
        {
            return terminalDelegate.WaitScreenReady(timeout);
        }

        public TerminalResultCode WaitText(TerminalField criteria, string text, bool matchCase, int timeout)
        {
            return terminalDelegate.WaitText(criteria, text, matchCase, timeout);
        }

        public Color GetColorAtPosition(int row, int column)
        {
            return terminalDelegate.GetColorAtPosition(row, column);
        }

        /// <summary>
        /// Wraps a control in the proxy that matches its interface. The ITerminal test comes first,
        /// so an object implementing both interfaces gets a VirtualTerminalProxy. Null and any
        /// other type give null, which LoadTypes reports as InvalidOperation and AttachToSession
        /// skips through its catch.
        /// </summary>
        private ITerminalProxy Assign(object obj)
        {
            if (null == obj)
            {
                return null;
            }
            if (obj is ITerminal)
            {
                return new VirtualTerminalProxy(obj as ITerminal);
            }
            if (obj is IIbmTerminal)
            {
                return new IbmTerminalProxy(obj as IIbmTerminal);
            }
            return null;
        }

        TerminalResultCode LoadTypes(ConnectionData connectionData)
        {
            // Reset first so a flag left over from an earlier attach cannot make Disconnect skip
            // closing an application started here.
            attachMode = false;
            if (connectionData.AttachExisting == true)
            {
                attachMode = true;
                return AttachToSession(connectionData);
            }

            // Reflection is started with the ShowTerminal flag before the application object is
            // requested.
            MyReflection.Start(connectionData.ShowTerminal);
            reflectionApp = MyReflection.CreateApplication();

            if (connectionData.ConnectionType == ConnectionType.Profile)
            {
                // With a profile, the control is created from the profile file, and Host and Port
                // from connectionData are not applied.
                terminalDelegate = Assign(reflectionApp.CreateControl(connectionData.Profile));
            }
            else
            {
                // Terminal types not listed here leave terminalDelegate as it was. Atlantis and
                // A3274 throw, and Connect turns that into InvalidOperation.
                switch (connectionData.TerminalType)
                {
                    case TerminalType.TN3270:
                        terminalDelegate = Assign(reflectionApp.CreateControl(_guid_3270));
                        break;
                    case TerminalType.TN5250:
                        terminalDelegate = Assign(reflectionApp.CreateControl(_guid_5250));
                        break;
                    case TerminalType.VT:
                        terminalDelegate = Assign(reflectionApp.CreateControl(_guid_VT));
                        break;
                    case TerminalType.Atlantis:
                        throw new NotSupportedException(UiPath_Terminal.InvalidTerminalTypeException);
                    case TerminalType.A3274:
                        throw new NotSupportedException(UiPath_Terminal.InvalidTerminalTypeException);
                }

                if (terminalDelegate != null)
                {
                    terminalDelegate.Host = connectionData.Host;
                    terminalDelegate.Port = connectionData.Port;
                }
            }

            // Covers a control that Assign could not wrap, whether it came from a profile or a
            // GUID.
            if (terminalDelegate == null)
            {
                return TerminalResultCode.InvalidOperation;
            }

            return TerminalResultCode.Success;
        }

        /// <summary>
        /// If the Applications list cannot be read, falls back to a single newly created
        /// application, so attaching then searches only that one.
        /// </summary>
        private IEnumerable<Application> GetApplications()
        {
            IEnumerable<Application> apps = null;

            try
            {
                apps = GetApplications_v2014();
            }
            catch (Exception e)
            {
                Trace.TraceWarning("MyReflection not supporting Applications property: {0}", e.ToString());
                apps = new[] { MyReflection.CreateApplication() };
            }
            return apps;
        }

        /// <summary>
        /// Kept in its own method so that an Applications member missing from the loaded library
        /// fails when this method is compiled at its call, inside the caller's try, and not when
        /// GetApplications itself is compiled.
        /// </summary>
        private IEnumerable<Application> GetApplications_v2014()
        {
            return MyReflection.Applications;
        }

        /// <summary>
        /// Searches the views of every application frame for the first connected session that
        /// matches, then adopts its application and proxy. With a profile, both paths are made
        /// absolute and compared ignoring case, so C:\a\..\b\s matches c:\B\s. Otherwise only the
        /// host name is compared, ignoring case, and the port is not checked.
        /// </summary>
        private TerminalResultCode AttachToSession(ConnectionData connectionData)
        {
            IEnumerable<Application> apps = GetApplications();
            if (apps == null)
            {
                return TerminalResultCode.AttachedSessionNotFound;
            }

            bool sessionFound = false;

            foreach (var app in apps)
            {
                // sessionFound is set inside the inner loop and checked here, so no further
                // application is searched after a match.
                if (sessionFound)
                {
                    break;
                }

                global::Attachmate.Reflection.UserInterface.IFrame iFrame = (global::Attachmate.Reflection.UserInterface.IFrame)app.GetObject("Frame");
                if (iFrame != null)
                {
                    global::Attachmate.Reflection.UserInterface.IView[] views = iFrame.GetViewsByName(string.Empty);

                    if (views != null)
                    {
                        IEnumerable<object> sessions = views.Select(view => { return view.Control; });

                        if (sessions != null)
                        {
                            foreach (var control in sessions)
                            {
                                try
                                {
                                    ITerminalProxy session = Assign(control);
                                    // Disconnected sessions are skipped even if they match. For a
                                    // control Assign cannot wrap, session is null; the exception
                                    // from reading it is logged below and the loop moves on.
                                    if (!session.IsConnected) continue;
                                    if (connectionData.ConnectionType == ConnectionType.Profile)
                                    {
                                        sessionFound = string.Equals(Path.GetFullPath(connectionData.Profile), Path.GetFullPath(session.SessionFilePath), StringComparison.OrdinalIgnoreCase);
                                    }
                                    else
                                    {
                                        sessionFound = string.Equals(connectionData.Host, session.Host, StringComparison.OrdinalIgnoreCase);
                                    }
                                    if (sessionFound)
                                    {
                                        reflectionApp = app;
                                        terminalDelegate = session;
                                        // The current screen is raised right away, before Connect
                                        // subscribes to the proxy's own events.
                                        ScreenChanged?.Invoke(this, new ScreenChangedEventArgs(terminalDelegate.GetScreen()));
                                        break;
                                    }
                                }
                                catch (Exception e)
                                {
                                    Trace.TraceError("Error querying terminal: {0}", e.ToString());
                                }
                            }
                        }
                    }
                }
            }

            if (!sessionFound)
            {
                return TerminalResultCode.AttachedSessionNotFound;
            }

            return TerminalResultCode.Success;
        }
    }
}
