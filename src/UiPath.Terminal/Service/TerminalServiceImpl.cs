/*
 * Runs terminal commands against an ITerminalClient provider and forwards its events to an
 * ITerminalCallback, most of them through one ordered chain of thread-pool tasks. Most commands
 * check the connection, optionally wait for the screen or keyboard, call the provider and return a
 * TerminalResultCode. Screens read from the provider are reworked in place: fields are sorted,
 * pruned and tagged with neighbouring label text and an index, which FilterFields matches against
 * caller criteria. CommandOptions.Timeout bounds each wait, with a negative value or missing
 * options meaning no limit, enforced by Task.Wait and by polling loops that retry while a step
 * returns InternalTimeout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;
using UiPath.Terminal.Events;
using UiPath.Terminal.Helpers;

namespace UiPath.Terminal.Service
{
    /// <summary>
    /// Keeps one provider for its whole life, set only by the constructors; every public method
    /// except the static Shutdown goes to that provider, and the Connect task, the event handlers
    /// and the polling loops all read the same instance fields from different threads.
    /// </summary>
    public class TerminalServiceImpl
    {
        #region Public methods

        /// <summary>
        /// With this constructor _callback stays null, and the events go nowhere.
        /// </summary>
        public TerminalServiceImpl(ITerminalClient terminalImpl)
        {
            Log.Instance.Trace("TerminalServiceImpl creating");
            _terminalImpl = terminalImpl;

            // Each provider event is unpacked from its EventArgs and handed to the matching
            // private handler; the anonymous delegates capture this, so while they stay subscribed
            // the provider keeps this instance reachable.
            _terminalImpl.ScreenChanged += delegate (
                                            Object sender,
                                            ScreenChangedEventArgs e)
                                        {
                                            Callback_ScreenChanged(e.Screen);
                                        };

            _terminalImpl.FieldChanged += delegate (
                                            Object sender,
                                            FieldChangedEventArgs e)
                                        {
                                            Callback_FieldChanged(e.Field, e.Cursor);
                                        };

            _terminalImpl.CursorChanged += delegate (
                                            Object sender,
                                            CursorChangedEventArgs e)
                                        {
                                            Callback_CursorChanged(e.Cursor);
                                        };

            _terminalImpl.ConnectionChanged += delegate (
                                            Object sender,
                                            ConnectionChangedEventArgs e)
                                        {
                                            Callback_ConnectionChanged(e.Status, e.Error);
                                        };

            _terminalImpl.TerminalErrorRaised += delegate (
                                            Object sender,
                                            TerminalErrorEventArgs e)
                                        {
                                            Callback_TerminalError(e.Error);
                                        };

            _terminalImpl.ControlKeyReceived += delegate (
                                            Object sender,
                                            ControlKeyReceivedEventArgs e)
                                        {
                                            Callback_ControlKeyReceived(e.Key);
                                        };

            Log.Instance.Trace("TerminalServiceImpl create ok");
        }

        /// <summary>
        /// Makes the same subscriptions as the one-argument constructor, but with a callback, so
        /// notifications reach a client.
        /// </summary>
        public TerminalServiceImpl(ITerminalClient terminalImpl, ITerminalCallback callback)
        {
            Log.Instance.Trace("TerminalServiceImpl creating");
            _terminalImpl = terminalImpl;
            // The callback is stored before any event is subscribed, so an event raised as soon as
            // a handler is attached already finds it set.
            _callback = callback;

            _terminalImpl.ScreenChanged += delegate (
                                            Object sender,
                                            ScreenChangedEventArgs e)
                                        {
                                            Callback_ScreenChanged(e.Screen);
                                        };

            _terminalImpl.FieldChanged += delegate (
                                            Object sender,
                                            FieldChangedEventArgs e)
                                        {
                                            Callback_FieldChanged(e.Field, e.Cursor);
                                        };

            _terminalImpl.CursorChanged += delegate (
                                            Object sender,
                                            CursorChangedEventArgs e)
                                        {
                                            Callback_CursorChanged(e.Cursor);
                                        };

            _terminalImpl.ConnectionChanged += delegate (
                                            Object sender,
                                            ConnectionChangedEventArgs e)
                                        {
                                            Callback_ConnectionChanged(e.Status, e.Error);
                                        };

            _terminalImpl.TerminalErrorRaised += delegate (
                                            Object sender,
                                            TerminalErrorEventArgs e)
                                        {
                                            Callback_TerminalError(e.Error);
                                        };

            _terminalImpl.ControlKeyReceived += delegate (
                                            Object sender,
                                            ControlKeyReceivedEventArgs e)
                                        {
                                            Callback_ControlKeyReceived(e.Key);
                                        };

            Log.Instance.Trace("TerminalServiceImpl create ok");
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Sends one notification to the client on the thread pool, after those raised before it.
        /// </summary>
        private void Notify(Action notify)
        {
            // The lock makes reading the chain's tail and replacing it one step; without it two
            // threads could continue the same task, and their notifications would run concurrently
            // in no fixed order.
            lock (_notifyLock)
            {
                // ContinueWith with no continuation options runs after the previous task whatever
                // its outcome, on TaskScheduler.Default; because each notification's exception is
                // caught inside the continuation, no link in the chain ends faulted.
                _notifications = _notifications.ContinueWith(_ => { try { notify(); } catch (Exception) { } }, TaskScheduler.Default);
            }
        }

        private void Callback_ConnectionChanged(
                                    ConnectionStatus status,
                                    TerminalResultCode error)
        {
            Log.Instance.Trace("TerminalServiceImpl ConnectionChanged to {0}", status);
            // The callback runs on a thread-pool task and its exceptions are swallowed, so a
            // failing client cannot break the terminal event thread; Notify keeps the order in
            // which the notifications were raised.
            Notify(() => _callback.ConnectionChanged(status, error));
        }

        /// <summary>
        /// When SetField raises this after writing a field, the cursor is null, so the client
        /// receives a null cursor in that case.
        /// </summary>
        private void Callback_FieldChanged(TerminalField field, CursorPosition cursor)
        {
            Log.Instance.Trace("TerminalServiceImpl FieldChanged");
            Notify(() => _callback.FieldChanged(field, cursor));
        }

        private void Callback_CursorChanged(CursorPosition cursor)
        {
            Log.Instance.Trace("TerminalServiceImpl CursorChanged");
            Notify(() => _callback.CursorChanged(cursor));
        }

        /// <summary>
        /// Unlike the other handlers, this one does not go through Notify: it reworks the screen
        /// and calls the client synchronously on the provider's thread, so it is not queued behind
        /// pending notifications, and an exception thrown by the client propagates to the provider.
        /// </summary>
        private void Callback_ScreenChanged(ScreenData screen)
        {
            Log.Instance.Trace("TerminalServiceImpl ScreenChanged");
            if (screen != null)
            {
                Log.Instance.Trace("TerminalServiceImpl ScreenChanged, text = {0}", screen.RawText);
            }
            // ComputeMetadata changes the screen object in place, so the client sees sorted,
            // pruned and tagged fields and row-split raw text, the same shape GetScreen returns; a
            // null screen is only logged there and passed on as null.
            ComputeMetadata(screen);
            _callback?.ScreenChanged(screen);
        }

        private void Callback_TerminalError(TerminalResultCode error)
        {
            Log.Instance.Trace("TerminalServiceImpl TerminalError raised: {0}", error);
            // Connect's polling condition and its final result both read _errorStatus, so an error
            // raised while Connect waits ends the wait early and becomes Connect's return value.
            _errorStatus = error;
            Notify(() => _callback.ErrorRaised(error));
        }

        private void Callback_ControlKeyReceived(ControlKey key)
        {
            Log.Instance.Trace("TerminalServiceImpl ControlKeyReceived: {0}", key);
            Notify(() => _callback.ControlKeyPressed(key));
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns AlreadyConnected or InvalidConnectionData at once after reporting them.
        /// Otherwise it runs the provider's connect on a task and waits for the link to come up. It
        /// reports Connected only when the result is Success and the provider says it is connected,
        /// and Disconnected with the result code in every other case.
        /// </summary>
        public TerminalResultCode Connect(
                                    ConnectionData connectionData,
                                    CommandOptions options)
        {
            Log.Instance.Trace("TerminalServiceImpl.Connect start");
            if (_terminalImpl.Connected)
            {
                Log.Instance.Trace("TerminalServiceImpl.Connect already connected");
                // The existing session is left as is, so Connected is reported together with
                // AlreadyConnected as the error code.
                Callback_ConnectionChanged(ConnectionStatus.Connected,
                                            TerminalResultCode.AlreadyConnected);
                return TerminalResultCode.AlreadyConnected;
            }

            if (IsInvalidConnection(connectionData))
            {
                Log.Instance.Trace("TerminalServiceImpl.Connect invalid connection data");
                Callback_ConnectionChanged(ConnectionStatus.Disconnected,
                                            TerminalResultCode.InvalidConnectionData);
                return TerminalResultCode.InvalidConnectionData;
            }

            // With null options, options?.Timeout is null and the comparison is false, so the
            // timeout is Infinite; a Timeout of 5000 gives 5000 ms, and -1 gives Infinite.
            int timeout = options?.Timeout >= 0 ? options.Timeout : Timeout.Infinite;
            _errorStatus = TerminalResultCode.Success;

            Log.Instance.Trace("TerminalServiceImpl.Connect initiating connection");
            Task<TerminalResultCode> connectRunningTask = Task<TerminalResultCode>.Factory.StartNew(() =>
            {
                // A Success from the provider only starts the poll below; the session counts as up
                // only once Connected turns true.
                TerminalResultCode result = _terminalImpl.Connect(connectionData);
                Log.Instance.Trace("TerminalServiceImpl.Connect terminal provider returned {0}", result);
                if (TerminalResultCode.Success == result)
                {
                    Log.Instance.Trace("TerminalServiceImpl.Connect waiting for connection {0}", timeout);
                    // The condition becomes true as soon as the provider is connected or the error
                    // handler has changed _errorStatus. The timeout and POLL_INTERVAL are passed
                    // to Utils.WaitUntilConditionOrTimeout, and a false from it turns the result
                    // into InternalTimeout.
                    result = Utils.WaitUntilConditionOrTimeout(
                                        () => { bool connected = (_terminalImpl.Connected || TerminalResultCode.Success != _errorStatus); Log.Instance.Trace("TerminalServiceImpl.Connect polling the terminal for connection {0}", connected); return connected; },
                                        timeout,
                                        POLL_INTERVAL) ? result : TerminalResultCode.InternalTimeout;
                }

                // _errorStatus is set by the error callback and cleared when Connect starts, so
                // only an error raised during this connection is reported.
                return TerminalResultCode.Success == _errorStatus ? result : _errorStatus;
            });

            Log.Instance.Trace("TerminalServiceImpl.Connect waiting for task {0}", timeout);
            // The same timeout also bounds this outer wait, so the inner poll and the wait on the
            // task run against one budget measured from nearly the same start.
            TerminalResultCode resultWait = WaitTaskTimeout(connectRunningTask, options);
            Log.Instance.Trace("TerminalServiceImpl.Connect wait for task returned: {0}", resultWait);
            // resultWait is the task's result, or Timeout when WaitTaskTimeout gave up, so this
            // line does not wait for the connect task beyond the timeout.
            if (TerminalResultCode.Success == resultWait && _terminalImpl.Connected)
            {
                // This is reported after the wait, on the calling thread; because Notify keeps the
                // order in which notifications are raised, it comes after any events the provider
                // raised during the connection.
                Callback_ConnectionChanged(ConnectionStatus.Connected, TerminalResultCode.Success);
            }
            else
            {
                Callback_ConnectionChanged(ConnectionStatus.Disconnected, resultWait);
            }
            Log.Instance.Trace("TerminalServiceImpl.Connect exit: {0}", resultWait);
            return resultWait;
        }

        /// <summary>
        /// Runs the provider's disconnect on a task bounded by the options timeout. The
        /// Disconnected notification is raised inside the task, so after a timeout it can still be
        /// sent later, once this method has already returned Timeout.
        /// </summary>
        public TerminalResultCode Disconnect(CommandOptions options)
        {
            Log.Instance.Trace("TerminalServiceImpl.Disconnect enter");
            TerminalResultCode resultWait = WaitTaskTimeout(
                                Task<TerminalResultCode>.Factory.StartNew(() =>
                                {
                                    TerminalResultCode result = _terminalImpl.Disconnect();
                                    // Disconnected is reported whatever the provider returned,
                                    // with that code as the error.
                                    Callback_ConnectionChanged(ConnectionStatus.Disconnected, result);

                                    return result;
                                }
                                ),
                                options);
            Log.Instance.Trace("TerminalServiceImpl.Disconnect exit: {0}", resultWait);
            return resultWait;
        }

        /// <summary>
        /// Unlike most commands this one does not run on its own task: the only bound is the
        /// screen-ready wait, and the provider call itself runs on the caller's thread with no
        /// limit. Row and column are passed as given, with no range check here.
        /// </summary>
        public TerminalResultCode MoveCursor(
                                    CursorPosition cursor,
                                    CommandOptions options)
        {
            Log.Instance.Trace("TerminalServiceImpl.MoveCursor enter");
            TerminalResultCode resultWait = WaitScreenReady(options);
            LogHelper.CheckError(resultWait, "TerminalServiceImpl.MoveCursor - WaitScreenReady error");
            if (TerminalResultCode.Success != resultWait)
            {
                return resultWait;
            }

            TerminalResultCode result = _terminalImpl.MoveCursor(cursor.Row, cursor.Column);

            Log.Instance.Trace("TerminalServiceImpl.MoveCursor exit: {0}", result);
            return result;
        }

        /// <summary>
        /// Reads and reworks the screen on a task, so a slow provider cannot hold the caller beyond
        /// the timeout. Task.Wait does not cancel the task on timeout, so it may finish later and
        /// its result is then discarded. No connection check or screen-ready wait happens here.
        /// </summary>
        public ScreenData GetScreen(
                                CommandOptions options)
        {
            Task<ScreenData> getScreenTask = Task<ScreenData>.Factory.StartNew(() => {
                                                                    Log.Instance.Trace("TerminalServiceImpl.GetScreen enter");
                                                                    ScreenData screenData = _terminalImpl.GetScreen();
                                                                    // A null from the provider is logged as an error and
                                                                    // returned as is.
                                                                    LogHelper.CheckError(screenData?.Error ?? TerminalResultCode.Error, "BrokerService.GetScreen - GetScreen error");
                                                                    // FilterFields and GetScreenInformation both read
                                                                    // their fields through this method, so the fields
                                                                    // they see have been reworked here.
                                                                    ComputeMetadata(screenData);
                                                                    Log.Instance.Trace("TerminalServiceImpl.GetScreen exit");
                                                                    if (screenData != null)
                                                                    {
                                                                        Log.Instance.Trace("TerminalServiceImpl.GetScreen exit, text={0}", screenData.RawText);
                                                                    }
                                                                    return screenData;
                                                            });

            int timeout = options != null && options.Timeout >= 0 ? options.Timeout : System.Threading.Timeout.Infinite;
            if (getScreenTask.Wait(timeout))
            {
                return getScreenTask.Result;
            }

            // A timeout is reported through the screen's Error; no other member of this ScreenData
            // is set here.
            return new ScreenData { Error = TerminalResultCode.Timeout };
        }

        /// <summary>
        /// Static, and ignores options. Application.Exit asks every Windows Forms message loop of
        /// the process to stop and closes its forms, and this method returns Success right away
        /// without waiting for them.
        /// </summary>
        public static TerminalResultCode Shutdown(CommandOptions options)
        {
            Log.Instance.Trace("TerminalServiceImpl.Shutdown, exiting");
            System.Windows.Forms.Application.Exit();
            return TerminalResultCode.Success;
        }

        /// <summary>
        /// Runs on a task bounded by the options timeout. The steps go in order: reject null text,
        /// wait for the screen, find exactly one unprotected field matching criteria, then write
        /// through the provider. An empty text string passes the null check and is written.
        /// </summary>
        public TerminalResultCode SetField(
                                    TerminalField criteria,
                                    string text,
                                    CommandOptions options)
        {
            return WaitTaskTimeout(
                        Task<TerminalResultCode>.Factory.StartNew(() =>
                        {
                            Log.Instance.Trace("TerminalServiceImpl.SetField enter");

                            if (null == text)
                            {
                                return TerminalResultCode.ErrorNullInputValue;
                            }

                            TerminalResultCode resultWait = WaitScreenReady(options);
                            LogHelper.CheckError(resultWait, "BrokerService.SetField - WaitScreenReady error");
                            if (TerminalResultCode.Success != resultWait)
                            {
                                return resultWait;
                            }

                            // Passing true limits the search to fields that are not Protected, so
                            // a protected field matching the criteria is never written to.
                            TerminalField[] fields = FilterFields(criteria, options, true);
                            if (0 == fields.Length)
                            {
                                return TerminalResultCode.FieldNotFound;
	                        }
                            else if (1 < fields.Length)
	                        {
		                        return TerminalResultCode.FieldTooMany;
	                        }

                            TerminalField field = fields[0];
                            // The matched field's Text is replaced with the criteria's Text, or
                            // null when there are no criteria, before the field is passed to the
                            // provider.
                            field.Text = criteria?.Text;

                            string notInsertedText = string.Empty;
                            resultWait = _terminalImpl.SetField(field, text, out notInsertedText);
                            LogHelper.CheckError(resultWait, "BrokerService.SetField - SetField error");
                            if (TerminalResultCode.Success == resultWait)
                            {
                                // After a successful write, the notification carries as the
                                // field's Text what the provider reported through notInsertedText,
                                // and no cursor.
                                field.Text = notInsertedText;
                                Callback_FieldChanged(field, null);
                            }

                            Log.Instance.Trace("TerminalServiceImpl.SetField exit {0}", resultWait);

                            return resultWait;
                        }),
                        options);
        }

        /// <summary>
        /// Goes straight to the provider with no connection check, no screen wait and no timeout;
        /// options is not used.
        /// </summary>
        public Color GetColorAtPosition(int row, int column, CommandOptions options)
        {
            Log.Instance.Trace("TerminalServiceImpl.GetColorAtPosition enter");
            return _terminalImpl.GetColorAtPosition(row, column);
        }

        /// <summary>
        /// Uses the same lookup as SetField but includes protected fields, and runs without its own
        /// task, so only the screen wait and GetScreen's timeout bound it. text stays empty for
        /// every failure code.
        /// </summary>
        public TerminalResultCode GetField(
                                    TerminalField criteria,
                                    CommandOptions options,
                                    out string text)
        {
            Log.Instance.Trace("TerminalServiceImpl.GetField enter");
            text = string.Empty;

            TerminalResultCode resultWait = WaitScreenReady(options);
            LogHelper.CheckError(resultWait, "BrokerService.GetField - WaitScreenReady error");
            if (TerminalResultCode.Success != resultWait)
            {
                return resultWait;
            }

            TerminalField[] fields = FilterFields(criteria, options, false);
            if (0 == fields.Length)
	        {
		        return TerminalResultCode.FieldNotFound;
	        }
            else if (1 < fields.Length)
	        {
		        return TerminalResultCode.FieldTooMany;
            }

            // ComputeMetadata has already cut the field's Text at its first NUL.
            text = fields[0].Text;
            Log.Instance.Trace("TerminalServiceImpl.GetField exit ok");
            return TerminalResultCode.Success;
        }

        /// <summary>
        /// Passes format true, so when the screen has fields the text holds every row followed by a
        /// NewLine; with no fields, the raw text is returned as ComputeMetadata split it.
        /// </summary>
        public TerminalResultCode GetText(CommandOptions options, out string text)
        {
            Log.Instance.Trace("TerminalServiceImpl.GetText enter");
            return GetScreenInformation(options, true, out text);
        }

        /// <summary>
        /// Reads text from the unformatted screen at a 1-based row and column, either length
        /// characters or up to the end of the screen, so a read can run past the end of a row into
        /// the next one.
        /// </summary>
        public TerminalResultCode GetTextAtPosition(
                                        TerminalField criteria,
                                        int? length,
                                        CommandOptions options,
                                        out string text)
        {
            Log.Instance.Trace("TerminalServiceImpl.GetTextAtPosition enter");
            text = string.Empty;

            string textAtPosition = string.Empty;
            ScreenSize screenSize = new ScreenSize();
            // With format false the text is one string with no line breaks, and its offsets are
            // row-major, which the offset formula below depends on.
            TerminalResultCode resultOperation = GetScreenInformation(options, false, ref screenSize, out textAtPosition);
            if (TerminalResultCode.Success != resultOperation)
            {
                return resultOperation;
            }

            try
            {
                // This is a row-major offset from 1-based coordinates: on an 80-column screen, row
                // 3 column 10 gives (3-1)*80 + (10-1) = 169.
                int startPosition = (criteria.RowStart - 1) * screenSize.Columns
                                    + (criteria.ColStart - 1);

                // Invalid position: start position greater than screen size
                int screenLength = screenSize.Rows * screenSize.Columns;
                if (startPosition < 0 || startPosition >= screenLength)
                {
                    throw new ArgumentOutOfRangeException("criteria", "Invalid position: Start position beyond screen size.");
                }


                if (length.HasValue)
                {
                    // On a screen of 24 rows of 80, screenLength is 1920. From offset 1900, a
                    // length of 20 ends exactly at the last cell and passes, while 21 is refused.
                    // A negative length passes this check, makes Substring throw, and ends in the
                    // same catch.
                    if (startPosition + length > screenLength)
                    {
                        throw new ArgumentOutOfRangeException("length", "Invalid position: End position beyond screen size.");
                    }
                }

                StringBuilder screenText = new StringBuilder(textAtPosition);
                // Text from the raw-text path can be shorter than rows * columns; padding it with
                // spaces keeps every in-range offset readable.
                if (textAtPosition.Length < screenLength)
                {
                    screenText.Append(new string(SPACE, screenLength - textAtPosition.Length));
                }

                if (length.HasValue)
                {
                    text = screenText.ToString().Substring(startPosition, length.Value);
                }
                else
                {
                    text = screenText.ToString().Substring(startPosition);
                }
            }
            catch (ArgumentOutOfRangeException exAOOR)
            {
                // The explicit range checks and any out-of-range Substring both end here as
                // InvalidCoordinates; anything else, such as a null criteria, becomes Error below.
                Log.Instance.Error("BrokerService.GetText invalid coordinates: {0}", exAOOR.ToString());
                resultOperation = TerminalResultCode.InvalidCoordinates;
            }
            catch (Exception ex)
            {
                Log.Instance.Error("BrokerService.GetText error: {0}", ex.ToString());
                resultOperation = TerminalResultCode.Error;
            }

            Log.Instance.Trace("TerminalServiceImpl.GetTextAtPosition exit {0}", resultOperation);
            return resultOperation;
        }

        /// <summary>
        /// Runs on a task bounded by the options timeout. A null string is refused before anything
        /// else, even when disconnected. An empty string still goes through the keyboard wait, so
        /// it still returns NotConnected when the session is down, but nothing is sent.
        /// </summary>
        public TerminalResultCode SendKeys(
                                    string keys,
                                    CommandOptions options)
        {
            return WaitTaskTimeout(
                        Task<TerminalResultCode>.Factory.StartNew(() =>
                        {
                            if (null == keys)
                            {
                                Log.Instance.Error("TerminalServiceImpl.SendKeys null input");
                                return TerminalResultCode.ErrorNullInputValue;
                            }

                            Log.Instance.Trace("TerminalServiceImpl.SendKeys enter {0}", keys);

                            // Wait KB enabled (only if specified)
                            TerminalResultCode resultWait = WaitKbEnabled(options);
                            LogHelper.CheckError(resultWait, "BrokerService.SendKeys - WaitKbEnabled error");
                            if (TerminalResultCode.Success != resultWait)
                            {
                                return resultWait;
                            }

                            if (0 == keys.Length)
                            {
                                return TerminalResultCode.Success;
                            }

                            // Push the keys
                            TerminalResultCode result;
                            // The whole string goes to the provider in one call; any special
                            // sequences in it are interpreted by the provider.
                            result = _terminalImpl.SendKeys(keys);

                            Log.Instance.Trace("TerminalServiceImpl.SendKeys exit {0}", result);

                            return result;
                        }),
                        options);
        }

        /// <summary>
        /// Polls until the text appears, using one of three reads each round: the whole screen when
        /// criteria is null, the single field found by LabeledBy or FollowedBy, or the cells at the
        /// criteria's start position. A round that does not find the text returns InternalTimeout,
        /// so RunWithTimeout tries again; read failures, a missing field and several matching
        /// fields are retried until the timeout instead of being returned.
        /// </summary>
        public TerminalResultCode WaitText(
                                    TerminalField criteria,
                                    string text,
                                    bool matchCase,
                                    CommandOptions options)
        {
            Log.Instance.Trace("TerminalServiceImpl.WaitText enter {0}", text);

            Func<TerminalResultCode> action = () =>
                                    {
                                        if (null == criteria)
                                        {
                                            string screenText = string.Empty;
                                            // Each round runs the full screen-ready wait and
                                            // GetScreen with the same options, so a single round
                                            // can take up to the whole timeout.
                                            TerminalResultCode result = GetScreenInformation(options, false, out screenText);
                                            if (TerminalResultCode.Success.Equals(result))
                                            {
                                                if (RegExpSearch(screenText, text, matchCase))
                                                {
                                                    Log.Instance.Trace("TerminalServiceImpl.WaitText text found");
                                                    return TerminalResultCode.Success;
                                                }
                                            }
                                        }
                                        else if (null != criteria.LabeledBy || null != criteria.FollowedBy)
                                        {
                                            TerminalField[] fields = FilterFields(
                                                                                    criteria,
                                                                                    options,
                                                                                    false);
                                            // Zero or several matching fields count as not found
                                            // yet, so polling continues.
                                            if (1 != fields.Length)
                                            {
                                                return TerminalResultCode.InternalTimeout;
                                            }

                                            TerminalField field = fields[0];
                                            if (null != field.Text && RegExpSearch(field.Text, text, matchCase))
                                            {
                                                return TerminalResultCode.Success;
                                            }
                                        }
                                        else
                                        {
                                            string textAtPosition;
                                            // Reads exactly text.Length cells from the start
                                            // position, so waiting for "READY" at row 1 column 1
                                            // compares the first five cells. When text holds
                                            // wildcards, the window is still the pattern's
                                            // character count.
                                            TerminalResultCode result = GetTextAtPosition(
                                                                                    criteria,
                                                                                    text.Length,
                                                                                    options,
                                                                                    out textAtPosition);

                                            if (TerminalResultCode.Success.Equals(result))
                                            {
                                                if (RegExpSearch(textAtPosition, text, matchCase))
                                                {
                                                    return TerminalResultCode.Success;
                                                }
                                            }
                                        }
                                        // Read errors in the whole-screen and position branches
                                        // also fall through to here and are retried.
                                        return TerminalResultCode.InternalTimeout;
                                    };

            Log.Instance.Trace("TerminalServiceImpl.WaitText running wait");
            TerminalResultCode result = RunWithTimeout(action, options);

            Log.Instance.Trace("TerminalServiceImpl.WaitText exit {0}", result);

            return result;
        }

        /// <summary>
        /// Runs on a task bounded by the options timeout. Reset and Attention skip WaitKbEnabled,
        /// and with it the connection check inside it, so these two keys go to the provider even
        /// when the keyboard is locked or the session reports disconnected.
        /// </summary>
        public TerminalResultCode SendControlKey(
                                    ControlKey key,
                                    CommandOptions options)
        {
            return WaitTaskTimeout(
                        Task<TerminalResultCode>.Factory.StartNew(() =>
                        {
                            Log.Instance.Trace("TerminalServiceImpl.SendControlKey enter {0}", key);

                            if (ControlKey.Reset != key && ControlKey.Attention != key)
                            {
                                // Wait KB enabled (only if specified); this condition is needed for letting the
                                // possibility of PAL reset for a disconnected session when KB may not be enabled
	                            TerminalResultCode resultWait = WaitKbEnabled(options);
                                LogHelper.CheckError(resultWait, "BrokerService.SendControlKey - WaitKbEnabled error");
                                if (TerminalResultCode.Success != resultWait)
                                {
		                            return resultWait;
                                }
                            }

                            TerminalResultCode result = _terminalImpl.SendControlKey(key);

                            Log.Instance.Trace("TerminalServiceImpl.SendControlKey exit {0}", result);

                            return result;
                        }),
                        options);
        }

        /// <summary>
        /// Copies a rectangle from the unformatted screen, taking its corners in either order: one
        /// line per row, joined by NewLine, with none after the last row.
        /// </summary>
        public TerminalResultCode GetScreenArea(
                                        TerminalField criteria,
                                        CommandOptions options,
                                        out string text)
        {
            Log.Instance.Trace("TerminalServiceImpl.GetScreenArea enter");
            text = string.Empty;

            ScreenSize screenSize=new ScreenSize();
            string screenText;
            TerminalResultCode resultOperation = GetScreenInformation(options, false, ref screenSize, out screenText);
            if (TerminalResultCode.Success != resultOperation)
            {
                return resultOperation;
            }

            try
            {
                StringBuilder screenArea = new StringBuilder();
                // Rows run from the smaller to the larger of RowStart and RowEnd, both included.
                for (int crtRow = Math.Min(criteria.RowStart, criteria.RowEnd);
                            crtRow <= Math.Max(criteria.RowStart, criteria.RowEnd);
                            crtRow++)
                {
                    if (screenArea.Length > 0)
                    {
                        screenArea.AppendLine();
                    }
                    // With 80 columns, RowStart 5, RowEnd 3, ColStart 12 and ColEnd 10 give rows 3
                    // to 5. Each row starts at (row-1)*80 + 10 - 1 and is 1 + |12-10| = 3
                    // characters long, so row 3 reads offsets 169 to 171.
                    int startPosition = (crtRow - 1) * screenSize.Columns
                                            + Math.Min(criteria.ColStart, criteria.ColEnd) - 1;
                    int length = 1 + Math.Abs(criteria.ColStart - criteria.ColEnd);
                    // A rectangle that reaches outside the text makes Substring throw, which
                    // becomes InvalidCoordinates below.
                    screenArea.Append(screenText.Substring(startPosition, length));
                }
                text = screenArea.ToString();
            }
            catch (ArgumentOutOfRangeException exAOOR)
            {
                Log.Instance.Error("BrokerService.GetScreenArea invalid coordinates: {0}", exAOOR.ToString());
                resultOperation = TerminalResultCode.InvalidCoordinates;
            }
            catch (Exception ex)
            {
                Log.Instance.Error("BrokerService.GetScreenArea error: {0}", ex.ToString());
                resultOperation = TerminalResultCode.Error;
            }

            Log.Instance.Trace("TerminalServiceImpl.GetScreenArea exit {0}", resultOperation);
            return resultOperation;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Only the two types checked here need data: Profile needs a non-empty Profile, and
        /// Address needs a non-empty Host; any other type passes.
        /// </summary>
        private static bool IsInvalidConnection(ConnectionData connectionData)
        {
            return (ConnectionType.Profile == connectionData.ConnectionType
                                        && string.IsNullOrEmpty(connectionData.Profile))
                            || (ConnectionType.Address == connectionData.ConnectionType
                                        && string.IsNullOrEmpty(connectionData.Host));
        }

        /// <summary>
        /// Task.Wait with a timeout does not cancel the task, so after a Timeout the work keeps
        /// running and can still act on the terminal after this method returns. A Timeout of 0 in
        /// options returns Timeout unless the task has already finished.
        /// </summary>
        private static TerminalResultCode WaitTaskTimeout(
                                                Task<TerminalResultCode> task,
                                                CommandOptions options)
        {
            int timeout = options != null && options.Timeout >= 0 ? options.Timeout : System.Threading.Timeout.Infinite;
            if (task.Wait(timeout))
            {
                return task.Result;
            }

            Log.Instance.Warn("BrokerService.WaitTaskTimeout - timeout({0})", timeout);
            return TerminalResultCode.Timeout;
        }

        /// <summary>
        /// Returns NotConnected when disconnected, and Success without waiting when the options ask
        /// for WaitMode.NONE. Otherwise it repeats the provider's screen wait, WAIT_SCREEN ms each
        /// time, until the provider returns something other than InternalTimeout or the options
        /// timeout runs out.
        /// </summary>
        private TerminalResultCode WaitScreenReady(CommandOptions options)
        {
            Log.Instance.Trace("TerminalServiceImpl.WaitScreenReady enter");
            if (false == _terminalImpl.Connected)
            {
                Log.Instance.Error("TerminalServiceImpl.WaitScreenReady not connected");
                return TerminalResultCode.NotConnected;
            }

            // Missing options wait for the screen without limit, as RunWithTimeout does.
            if (WaitMode.NONE == options?.WaitType)
            {
                Log.Instance.Trace("TerminalServiceImpl.WaitScreenReady no need to wait");
                return TerminalResultCode.Success;
            }

            Func<TerminalResultCode> action = () =>
            {
                Log.Instance.Trace("TerminalServiceImpl.WaitScreenReady asking provider to wait");
                // The provider's code passes through unchanged, so only its InternalTimeout makes
                // RunWithTimeout try again; any other code, an error included, ends the wait with
                // that code.
                return _terminalImpl.WaitScreenReady(WAIT_SCREEN);
            };

            TerminalResultCode result = RunWithTimeout(action, options);

            Log.Instance.Trace("TerminalServiceImpl.WaitScreenReady exit {0}", result);

            return result;
        }

        /// <summary>
        /// Works like WaitScreenReady, but every non-Success reply from the provider is turned into
        /// InternalTimeout, so a locked keyboard or a provider error is retried until the options
        /// timeout instead of being returned.
        /// </summary>
        private TerminalResultCode WaitKbEnabled(CommandOptions options)
        {
            Log.Instance.Trace("TerminalServiceImpl.WaitKbEnabled enter");
            if (false == _terminalImpl.Connected)
            {
                Log.Instance.Error("TerminalServiceImpl.WaitKbEnabled not connected");
                return TerminalResultCode.NotConnected;
            }

            if (WaitMode.NONE == options?.WaitType)
            {
                Log.Instance.Trace("TerminalServiceImpl.WaitKbEnabled no need to wait");
                return TerminalResultCode.Success;
            }

            Func<TerminalResultCode> action = () =>
                    {
                        Log.Instance.Trace("TerminalServiceImpl.WaitKbEnabled asking provider to wait");
                        if (TerminalResultCode.Success == _terminalImpl.WaitKbEnabled(WAIT_KB))
                        {
                            return TerminalResultCode.Success;
                        }

                        return TerminalResultCode.InternalTimeout;
                    };

            TerminalResultCode result = RunWithTimeout(action, options);

            Log.Instance.Trace("TerminalServiceImpl.WaitKbEnabled exit {0}", result);

            return result;
        }

        /// <summary>
        /// Reworks a screen in place, first its fields and then its raw text; either part is
        /// skipped with a warning when it is empty.
        /// </summary>
        private static void ComputeMetadata(ScreenData screenData)
        {
            if (null == screenData)
            {
                Log.Instance.Error("BrokerService.ComputeMetadata error: invalid param");
                return;
            }

            if (null != screenData.Fields && 0 != screenData.Fields.Length)
            {
                ComputeFieldsMetadata(screenData);
            }
            else
            {
                Log.Instance.Warn("BrokerService.ComputeMetadata fields warning: no fields");
            }

            if (!string.IsNullOrEmpty(screenData.RawText))
            {
                FormatRawText(screenData);
            }
            else
            {
                Log.Instance.Warn("BrokerService.ComputeMetadata raw text warning: no text");
            }
        }

        /// <summary>
        /// Cleans the field list in four steps: reset each field's metadata and cut its text at
        /// NUL, sort by start row then column, drop fields that lie off screen, are blank labels or
        /// overlap the next field, and finally link neighbours. Validity is judged before anything
        /// is removed, so a field that is dropped as off screen can still mark its predecessor as
        /// overlapping.
        /// </summary>
        private static void ComputeFieldsMetadata(ScreenData screenData)
        {
            if (null == screenData || null == screenData.Fields)
            {
                Log.Instance.Error("BrokerService.ComputeFieldsMetadata error: invalid param");
                return;
            }

            foreach (TerminalField crtField in screenData.Fields)
            {
                // Trimming must come before the blank-text test below and before neighbours copy
                // this text as LabeledBy and FollowedBy.
                crtField.ResetMetadata();
                TrimFieldText(crtField);
            }

            // Order fields by (row, col) coordinates
            List<TerminalField> orderedFields = screenData.Fields
                                                        .OrderBy(field => field.RowStart)
                                                        .ThenBy(field => field.ColStart)
                                                        .ToList();

            // Invalidate fields outside screen
            int maxRow = screenData.Size.Rows;
            int maxCol = screenData.Size.Columns;
            // A field is dropped when RowStart or RowEnd is outside 1..Rows, ColStart is below 1,
            // ColEnd is beyond Columns, or its text is blank while it is neither Editable nor
            // Reverse; blank Editable fields and blank Reverse fields are kept.
            List<TerminalField> fieldsToRemove =
                                    screenData.Fields
                                        .Where(field => (field.RowStart < 1)
                                                        || (field.RowStart > maxRow)
                                                        || (field.RowEnd < 1)
                                                        || (field.RowEnd > maxRow)
                                                        || (field.ColStart < 1)
                                                        || (field.ColEnd > maxCol)
                                                        || ((string.IsNullOrWhiteSpace(field.Text))
                                                            && (!field.Editable)
                                                            && (!field.Reverse)))
                                        .ToList();

            // Invalidate intersecting fields
            TerminalField prevField = null;
            int fieldEnd = 0;
            foreach (TerminalField crtField in orderedFields)
            {
                if (null != prevField)
	            {
                    // Both sides use row * Columns + column, which orders cells the same way as
                    // the 0-based offset. With 80 columns, a previous field ending at row 2 column
                    // 20 gives 180 and one starting at row 2 column 15 gives 175, so they overlap;
                    // a start at column 20 also counts, since 180 >= 180.
                    int crtFieldStart = crtField.RowStart * screenData.Size.Columns + crtField.ColStart;
                    fieldEnd = prevField.RowEnd * screenData.Size.Columns + prevField.ColEnd;
                    if (fieldEnd >= crtFieldStart)
                    {
                        // Only the earlier of two overlapping fields is dropped, and each field is
                        // compared only with the one just before it in sorted order.
                        fieldsToRemove.Add(prevField);
                    }
	            }

                prevField = crtField;
            }

            // Remove invalid fields
            foreach (TerminalField crtField in fieldsToRemove)
            {
                // A field listed twice, once as off screen and once as overlapping, is removed
                // once; the second Remove finds nothing and returns false.
                orderedFields.Remove(crtField);
            }

            // Update fields
            screenData.Fields = orderedFields.ToArray();

            // Populate previous and next field
            PopulatePrevNextField(screenData);
        }

        /// <summary>
        /// Runs over the final sorted list, so a field's neighbours are the fields next to it on
        /// screen after pruning. LabeledBy takes the Text of the field before it and FollowedBy the
        /// Text of the field after it, but only when that neighbour is not Editable; otherwise this
        /// method leaves them unchanged.
        /// </summary>
        private static void PopulatePrevNextField(ScreenData screenData)
        {
            for (int crtFieldIdx = 0; crtFieldIdx < screenData.Fields.Length; crtFieldIdx++)
            {
                TerminalField crtField = screenData.Fields[crtFieldIdx];

                int prevFieldIdx = crtFieldIdx - 1;
                if (0 <= prevFieldIdx)
                {
                    TerminalField prevField = screenData.Fields[prevFieldIdx];
                    if (!prevField.Editable)
                    {
                        crtField.LabeledBy = prevField.Text;
                    }
                }

                int nextFieldIdx = crtFieldIdx + 1;
                if (nextFieldIdx < screenData.Fields.Length)
                {
                    TerminalField nextField = screenData.Fields[nextFieldIdx];
                    if (!nextField.Editable)
                    {
                        crtField.FollowedBy = nextField.Text;
                    }
                }

                // Index numbers the fields that share both LabeledBy and FollowedBy, in screen
                // order, by counting matching fields whose Index is already above 0. Fields
                // earlier in the loop have each just been given an Index of at least 1, so if
                // later fields still hold 0 or less, the third field with the same pair gets 1 + 2
                // = 3.
                crtField.Index = 1 + screenData.Fields.Count(
                                                        field => field.LabeledBy.Equals(crtField.LabeledBy)
                                                                && field.FollowedBy.Equals(crtField.FollowedBy)
                                                                && field.Index > 0);

                Log.Instance.Trace("Field ({0}, {1}), Length: {2}, Text: {3}",
                                            crtField.RowStart,
                                            crtField.ColStart,
                                            crtField.Length,
                                            crtField.Text);
            }
        }

        /// <summary>
        /// Cuts a field's text at its first NUL character, so "ABC\0\0" becomes "ABC"; text that is
        /// null, empty or only whitespace is left as it is.
        /// </summary>
        private static void TrimFieldText(TerminalField crtField)
        {
            if (!string.IsNullOrWhiteSpace(crtField.Text))
            {
                int nullTerminatorIdx = crtField.Text.IndexOf('\0');
                if (nullTerminatorIdx >= 0)
                {
                    crtField.Text = crtField.Text.Substring(0, nullTerminatorIdx);
                }
            }
        }

        /// <summary>
        /// Rewrites RawText as rows of at most Columns characters joined by NewLine, with no
        /// NewLine after the last row.
        /// </summary>
        private static void FormatRawText(ScreenData screenData)
        {
            if (null == screenData || null == screenData.RawText)
            {
                Log.Instance.Error("BrokerService.ComputeRawTextMetadata error: invalid param");
                return;
            }

            // Break the raw text in rows
            string[] rows = screenData.RawText.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
            StringBuilder sbRawText = new StringBuilder();
            // Text that is already split by NewLine keeps its rows, cut to the screen size: rows
            // beyond Rows are dropped, and each row is cut to Columns characters.
            if (rows.Length > 1) // Text already broken in rows
            {
                for (int crtRow = 0; crtRow < rows.Length && crtRow < screenData.Size.Rows; crtRow++)
                {
                    string rowText = rows[crtRow];
                    if (sbRawText.Length > 0)
                    {
                        sbRawText.AppendLine();
                    }
                    sbRawText.Append(rowText.Substring(0, Math.Min(rowText.Length, screenData.Size.Columns)));
                }
            }
            else
            {
                // Break the rows based on the number of columns
                int numCols = screenData.Size.Columns;

                int textPos = 0;
                while (textPos < screenData.RawText.Length)
                {
                    if (sbRawText.Length > 0)
                    {
                        sbRawText.AppendLine();
                    }
                    // Otherwise the text is cut every Columns characters, so "ABCDEFGHIJ" with 4
                    // columns becomes ABCD, EFGH and IJ on three lines; the number of rows is not
                    // limited here.
                    sbRawText.Append(screenData.RawText.Substring(textPos,
                                                        Math.Min(screenData.RawText.Length - textPos,
                                                                screenData.Size.Columns)));
                    textPos += numCols;
                }
            }

            screenData.RawText = sbRawText.ToString();
        }

        /// <summary>
        /// Matches the fields of a freshly read screen against criteria. LabeledBy and FollowedBy
        /// must be equal strings, while Index, RowStart and ColStart are compared only when they
        /// are at least 1, so 0 or a negative value matches any field. Null criteria return every
        /// field, or every unprotected field when editable is true.
        /// </summary>
        private TerminalField[] FilterFields(
                                        TerminalField criteria,
                                        CommandOptions options,
                                        bool editable)
        {
            // Each lookup reads the screen again through GetScreen, so it sees the current screen;
            // a screen with no field list gives an empty result.
            ScreenData screenData = GetScreen(options);
            if (null == screenData || null == screenData.Fields)
            {
                return Array.Empty<TerminalField>();
            }

            IEnumerable<TerminalField> filteredFields = screenData.Fields;
            if (editable)
            {
                filteredFields = filteredFields.Where(terminalField => !terminalField.Protected);
            }

            if (null == criteria)
            {
                return filteredFields.ToArray();
            }

            if (null != criteria.LabeledBy)
            {
                filteredFields = filteredFields.Where(terminalField => terminalField.LabeledBy.Equals(criteria.LabeledBy));
            }
            if (null != criteria.FollowedBy)
            {
                filteredFields = filteredFields.Where(terminalField => terminalField.FollowedBy.Equals(criteria.FollowedBy));
            }
            if (criteria.Index >= 1)
            {
                filteredFields = filteredFields.Where(terminalField => terminalField.Index == criteria.Index);
            }
            if (criteria.RowStart >= 1)
            {
                filteredFields = filteredFields.Where(terminalField => terminalField.RowStart == criteria.RowStart);
            }
            if (criteria.ColStart >= 1)
            {
                filteredFields = filteredFields.Where(terminalField => terminalField.ColStart == criteria.ColStart);
            }

            return filteredFields.ToArray();
        }

        /// <summary>
        /// A negative Timeout, or missing options, polls without limit, as Task.Wait does with -1.
        /// </summary>
        private TerminalResultCode RunWithTimeout(Func<TerminalResultCode> action, CommandOptions options)
        {
            int timeout = null != options ? options.Timeout : Timeout.Infinite;
            return RunWithTimeout(action, timeout);
        }

        /// <summary>
        /// Polls action on a task until it returns anything but InternalTimeout, sleeping
        /// POLL_INTERVAL ms between tries and checking the elapsed wall-clock time; the same
        /// timeout also bounds the Task.Wait on that task. With a 200 ms timeout and an action that
        /// keeps asking to retry, action runs about four times before the result is Timeout.
        /// </summary>
        private TerminalResultCode RunWithTimeout(Func<TerminalResultCode> action, int timeout)
        {
            Log.Instance.Trace("TerminalServiceImpl.RunWithTimeout enter");
            Task<TerminalResultCode> task = Task.Run(() =>
                                {
                                    // The connection is checked once, before the first try;
                                    // whether the link drops during polling is left to action to
                                    // detect.
                                    if (!_terminalImpl.Connected)
                                    {
                                        return TerminalResultCode.NotConnected;
                                    }

                                    long start = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

                                    // poll for condition or timeout
                                    long now = 0;
                                    do
                                    {
                                        // action runs at least once inside the task, even with a
                                        // timeout of 0, because the elapsed-time test comes after
                                        // it.
                                        TerminalResultCode result = action();
                                        if (TerminalResultCode.InternalTimeout != result)
                                        {
                                            return result;
                                        }

                                        Thread.Sleep(POLL_INTERVAL);
                                        now = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                                    } while (timeout < 0 || now - start < timeout);

                                    Log.Instance.Warn("BrokerService.RunWithTimeout timeout:{0}", timeout);
                                    return TerminalResultCode.Timeout;
                                });

            // If this outer wait gives up first, the task is not cancelled; it keeps polling until
            // its own elapsed-time check ends it.
            if (task.Wait(timeout))
            {
                Log.Instance.Trace("TerminalServiceImpl.RunWithTimeout exit {0}", task.Result);
                return task.Result;
            }

            Log.Instance.Trace("TerminalServiceImpl.RunWithTimeout exit with timeout");
            return TerminalResultCode.Timeout;
        }

        /// <summary>
        /// A shorter form for callers that do not need the screen size.
        /// </summary>
        private TerminalResultCode GetScreenInformation(
                                        CommandOptions options,
                                        bool format,
                                        out string text)
        {
            ScreenSize screenSize = new ScreenSize();
            return GetScreenInformation(options, format, ref screenSize, out text);
        }

        /// <summary>
        /// Builds the screen's text. It waits for the screen, reads it once more through GetScreen
        /// and returns its size through screenSize. When there are fields, the text is rebuilt from
        /// field positions on a blank grid of rows * columns, so only text inside the kept fields
        /// appears; when there are none, the raw text is used.
        /// </summary>
        private TerminalResultCode GetScreenInformation(
                                        CommandOptions options,
                                        bool format,
                                        ref ScreenSize screenSize,
                                        out string text)
        {
            text = string.Empty;
            TerminalResultCode resultWait = WaitScreenReady(options);
            LogHelper.CheckError(resultWait, "BrokerService.GetScreenInformation - WaitScreenReady error");
            // KeyboardLocked is let through, so the screen can still be read while input is
            // blocked.
            if (TerminalResultCode.Success != resultWait && TerminalResultCode.KeyboardLocked != resultWait)
            {
                return resultWait;
            }

            ScreenData screenData = GetScreen(options);
            if (null == screenData || null == screenData.Fields)
            {
                Log.Instance.Trace("TerminalServiceImpl.GetScreenInformation no field found");
                return TerminalResultCode.FieldNotFound;
            }

            if (TerminalResultCode.Success != screenData.Error)
            {
                Log.Instance.Trace("TerminalServiceImpl.GetScreenInformation screen data error: {0}", screenData.Error);
                return screenData.Error;
            }

            // The caller's screenSize is replaced by the screen's Size before the text is built,
            // including when the field list is empty.
            if (null != screenSize)
            {
                screenSize = screenData.Size;
            }

            if (0 == screenData.Fields.Length)
            {
                // Without formatting, NewLine is removed, which undoes the row split
                // ComputeMetadata added and gives one row-major string.
                text = format ? screenData.RawText : screenData.RawText.Replace(Environment.NewLine, string.Empty);
                return TerminalResultCode.Success;
            }

            int numRows = screenData.Size.Rows;
            int numCols = screenData.Size.Columns;
            if (numRows <= 0 || numCols <= 0)
            {
                return TerminalResultCode.InvalidScreenSize;
            }

            // Place the text for each field in the position where it was found
            int textLength = numRows * numCols;
            // Starts from rows * columns spaces, so 24 rows of 80 give 1920 spaces; this is what
            // makes each offset match a screen cell.
            StringBuilder textWithPosition = new StringBuilder(new string(SPACE, textLength));
            foreach (TerminalField terminalField in screenData.Fields)
            {
                if (terminalField.Text.Length > 0)
                {
                    // Row 2, column 5 on an 80-column screen lands at (2-1)*80 + 4 = 84; a field
                    // later in the list overwrites any cells an earlier field already wrote.
                    int startPosition = (terminalField.RowStart - 1) * numCols
                                            + (terminalField.ColStart - 1);
                    if (startPosition < textLength)
                    {
                        // The field text overwrites the cells it covers, cut at the end of the
                        // screen, so the buffer stays rows * columns. A start past it is skipped.
                        int length = Math.Min(terminalField.Text.Length, textLength - startPosition);
                        textWithPosition.Remove(startPosition, length).Insert(startPosition, terminalField.Text.Substring(0, length));
                    }
                }
            }

            text = textWithPosition.ToString();

            // Format the text, if needed
            if (format)
            {
                textWithPosition.Clear();
                for (int row = 0; row < numRows; row++)
                {
                    // Formatting slices the buffer into numRows pieces of numCols characters and
                    // puts a NewLine after each one, the last included, unlike FormatRawText.
                    textWithPosition.Append(text.Substring(row * numCols, numCols));
                    textWithPosition.AppendLine();
                }

                text = textWithPosition.ToString();
            }

            Log.Instance.Trace("TerminalServiceImpl.GetScreenInformation exit ok");
            return TerminalResultCode.Success;
        }
                
        /// <summary>
        /// Searches text for pattern as a wildcard match anywhere in it: * stands for any run of
        /// characters, ? for exactly one, and Regex.Escape keeps every other character literal. A
        /// null text never matches.
        /// </summary>
        private static bool RegExpSearch(string text, string pattern, bool matchCase)
        {
            if (null == text)
            {
                return false;
            }

            // Wrapping the pattern in * turns a whole-string match into a contains test; a null
            // pattern concatenates as empty, so it matches any text.
            string regexPattern = "*" + pattern + "*";
            
            // Escape turns * and ? into \* and \?, which are then replaced, so "A?C" becomes
            // ^.*A.C.*$ and matches "xxABCyy". Without RegexOptions.Singleline, . does not match a
            // line feed, so a match cannot span rows in text that contains one.
            Regex regexText = new Regex(
                            "^" + Regex.Escape(regexPattern).Replace(@"\*", ".*")
                                        .Replace(@"\?", ".") + "$", matchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
            return regexText.IsMatch(text);
        }

        #endregion

        #region Members

        /// <summary>
        /// The provider behind every command; only the constructors assign it.
        /// </summary>
        private ITerminalClient _terminalImpl;
        /// <summary>
        /// Read by the handlers on the provider's thread and by Notify's thread-pool tasks.
        /// </summary>
        private ITerminalCallback _callback;
        /// <summary>
        /// Written by the error handler on the provider's thread and read by the task inside
        /// Connect.
        /// </summary>
        private TerminalResultCode _errorStatus;
        /// <summary>
        /// Guards only the swap of _notifications.
        /// </summary>
        private readonly object _notifyLock = new object();
        /// <summary>
        /// The tail of the notification chain; it starts completed, so the first notification runs
        /// at once.
        /// </summary>
        private Task _notifications = Task.CompletedTask;

        private static readonly char SPACE = ' ';
        public const bool PING = true;
        /// <summary>
        /// The sleep between tries in RunWithTimeout, also passed as the poll interval for
        /// Connect's wait.
        /// </summary>
        private static int POLL_INTERVAL = 50; // milliseconds
        /// <summary>
        /// The budget for each single provider keyboard wait; WaitKbEnabled repeats such calls
        /// until the options timeout, so this does not limit the whole wait.
        /// </summary>
        private static readonly int WAIT_KB = 1000; // milliseconds
        /// <summary>
        /// The budget for each single provider screen wait in WaitScreenReady, repeated in the same
        /// way until the options timeout.
        /// </summary>
        private static readonly int WAIT_SCREEN = 1000; // milliseconds

        #endregion
    }
}
