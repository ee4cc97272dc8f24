/*
 * Each test builds a TerminalSession whose body holds the activities under test, runs it with
 * WorkflowInvoker and compares what the WriteLine steps printed. The VT sessions talk to the
 * fixture's host, which shows an empty form to each new connection. The field test reaches the
 * EHLLAPI library instead, which is why this class shares EhllapiProviderTests' collection and
 * never runs beside it. The failure tests compare exact exception messages, so changing the
 * activities' texts breaks them.
 */
using System;
using System.Activities;
using System.Activities.Statements;
using System.Drawing;
using System.IO;
using System.Net;
using UiPath.Terminal.Activities;
using UiPath.Terminal.Advanced.Activities;
using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;
using UiPath.Terminal.Helpers;
using Xunit;

namespace UiPath.Terminal.Tests
{
    /// <summary>
    /// The activities, run by a workflow inside a TerminalSession: the built-in provider against
    /// the terminal host replacement, the generic provider against the EHLLAPI stand-in.
    /// </summary>
    [Collection(nameof(EhllapiProviderTests))]
    public class ActivityTests : IClassFixture<VtHostFixture>
    {
        private readonly string _vtConnection;

        /// <summary>
        /// One connection string serves all the VT tests: the built-in provider over an address to
        /// the fixture's port, with no terminal window shown.
        /// </summary>
        public ActivityTests(VtHostFixture host) =>
            _vtConnection = ConnectionStringHelper.Serialize(new ConnectionData { ProviderType = TerminalProviderType.UiPathNew, ConnectionType = ConnectionType.Address, TerminalType = TerminalType.TerminalVT, Host = "127.0.0.1", Port = host.Port, ShowTerminal = false });

        /// <summary>
        /// This cast requires the session's default body to be a Sequence. DelayMS of 0 here and on
        /// every step keeps delays out of the run.
        /// </summary>
        private static TerminalSession Session(string connectionString, params Activity[] steps)
        {
            var session = new TerminalSession { ConnectionString = connectionString, DelayMS = 0 };
            foreach (var step in steps)
                ((Sequence)session.Body.Handler).Activities.Add(step);
            return session;
        }

        /// <summary>
        /// Runs the workflow and returns what its WriteLine steps wrote.
        /// </summary>
        private static string Run(Activity workflow, params Variable[] variables)
        {
            // Workflow variables must be declared on an enclosing activity, so the root Sequence
            // owns them and the steps inside the session can bind to them.
            var root = new Sequence { Activities = { workflow } };
            foreach (var variable in variables)
                root.Variables.Add(variable);
            var output = new StringWriter();
            var invoker = new WorkflowInvoker(root);
            // WriteLine writes to a TextWriter extension when one is present, so this StringWriter
            // collects every printed line, each ended by a newline.
            invoker.Extensions.Add(output);
            // The 60-second limit makes a hung host end the test with a TimeoutException instead
            // of blocking it.
            invoker.Invoke(TimeSpan.FromSeconds(60));
            return output.ToString();
        }

        private static WriteLine Print(Variable<string> variable) => new WriteLine { Text = new InArgument<string>(variable) };

        [Fact]
        public void ScreenActivities_ReadTheForm()
        {
            var title = new Variable<string>();
            var area = new Variable<string>();
            var colour = new Variable<Color>();
            var field = new Variable<string>();
            var session = Session(_vtConnection,
                new TerminalWaitScreenText { Text = "ENTER=Submit", DelayMS = 0 },
                new TerminalGetTextAtPosition { Row = 1, Column = 30, Length = 11, Text = title, DelayMS = 0 },
                new TerminalGetScreenArea { Row = 3, Column = 2, EndRow = 4, EndColumn = 10, Text = area, DelayMS = 0 },
                new TerminalGetColorAtPosition { Row = 3, Column = 12, TerminalColor = colour, DelayMS = 0 },
                new TerminalGetFieldAtPosition { Row = 4, Column = 2, Text = field, DelayMS = 0 },
                Print(title), Print(area), Print(field),
                new WriteLine { Text = new InArgument<string>(c => colour.Get(c).Name) });

            var output = Run(session, title, area, colour, field);

            // The region from 3,2 to 4,10 is nine columns wide, so the Name row comes back as
            // 'Name:' plus four spaces. The field at 4,2 is the Quantity label, and the Name
            // field's SGR 36 colour reads back as Cyan. The final empty string stands for the
            // newline after the last printed line.
            Assert.Equal(string.Join(Environment.NewLine, "ORDER ENTRY", "Name:    ", "Quantity:", "Quantity:", "Cyan", ""), output);
        }

        [Fact]
        public void KeyActivities_FillTheForm_AndSubmitIt()
        {
            var screen = new Variable<string>();
            // The secure text types 7 into the Quantity field and Tab moves on to the Name field.
            // The wait checks that CAROL landed at 3,12 before Transmit submits.
            var session = Session(_vtConnection,
                new TerminalWaitScreenText { Text = "ENTER=Submit", DelayMS = 0 },
                new TerminalMoveCursor { Row = 4, Column = 12, DelayMS = 0 },
                new TerminalSendKeysSecure { SecureText = new NetworkCredential("", "7").SecurePassword, DelayMS = 0 },
                new TerminalSendControlKey { Key = ControlKey.Tab, DelayMS = 0 },
                new TerminalSendKeys { Keys = "CAROL", DelayMS = 0 },
                new TerminalWaitTextAtPosition { Row = 3, Column = 12, Text = "CAROL", DelayMS = 0 },
                new TerminalSendControlKey { Key = ControlKey.Transmit, DelayMS = 0 },
                new TerminalWaitScreenText { Text = "ORDER ACCEPTED", DelayMS = 0 },
                new TerminalGetText { Text = screen, DelayMS = 0 },
                Print(screen));

            var output = Run(session, screen);

            Assert.Contains("Customer: CAROL", output);
            // The total is quantity times the host's unit price: 7 × 4.50 = 31.50.
            Assert.Contains("Total: 31.50", output);
        }

        [Fact]
        public void FieldActivities_SetAndReadFieldsByLabelAndPosition()
        {
            var account = new Variable<string>();
            var branch = new Variable<string>();
            var session = Session(ConnectionStringHelper.Serialize(EhllapiProviderTests.Data(true)),
                new TerminalSetField { LabeledBy = "Account:", Text = "314159", DelayMS = 0 },
                new TerminalWaitFieldText { LabeledBy = "Account:", Text = "314159", DelayMS = 0 },
                new TerminalSetFieldAtPosition { Row = 3, Column = 30, Text = "SF", DelayMS = 0 },
                new TerminalGetField { LabeledBy = "Account:", Text = account, DelayMS = 0 },
                new TerminalGetField { FollowedBy = "Branch:", Index = 1, Text = branch, DelayMS = 0 },
                new TerminalGetField { LabeledBy = "Branch:", Text = branch, DelayMS = 0 },
                Print(account), Print(branch));

            var output = Run(session, account, branch);

            // Only the last value written to branch is printed. The FollowedBy read with Index 1
            // must merely succeed, and then the LabeledBy read overwrites it with the four-cell
            // field, 'SF  '.
            Assert.Equal(string.Join(Environment.NewLine, "314159", "SF  ", ""), output);
        }

        [Fact]
        public void Session_OutputConnection_IsReusedAsExistingConnection()
        {
            var connection = new Variable<TerminalConnection>();
            var text = new Variable<string>();
            // The first session hands its live connection out through OutputConnection. The second
            // runs on it with CloseConnection false, so Connected still prints True after both.
            var first = Session(_vtConnection, new TerminalWaitScreenText { Text = "ENTER=Submit", DelayMS = 0 });
            first.OutputConnection = connection;
            var second = new TerminalSession { ExistingConnection = connection, CloseConnection = false, DelayMS = 0 };
            ((Sequence)second.Body.Handler).Activities.Add(new TerminalGetTextAtPosition { Row = 1, Column = 30, Length = 11, Text = text, DelayMS = 0 });
            var workflow = new Sequence { Activities = { first, second, Print(text), new WriteLine { Text = new InArgument<string>(c => connection.Get(c).Connected.ToString()) } } };

            var output = Run(workflow, connection, text);

            Assert.Equal(string.Join(Environment.NewLine, "ORDER ENTRY", "True", ""), output);
        }

        [Fact]
        public void Session_ContinueOnError_SwallowsAFailingChild()
        {
            // Both wait 500 ms for text the host never shows. Only the second has ContinueOnError,
            // so its timeout is swallowed and the sequence goes on to print done.
            var failing = Session(_vtConnection, new TerminalWaitScreenText { Text = "NEVER SHOWN", TimeoutMS = 500, DelayMS = 0 });
            var swallowing = Session(_vtConnection, new TerminalWaitScreenText { Text = "NEVER SHOWN", TimeoutMS = 500, DelayMS = 0 });
            swallowing.ContinueOnError = true;

            var error = Assert.ThrowsAny<Exception>(() => Run(failing));
            Assert.Equal("Terminal timed out in locating text or location on screen", error.Message);
            Assert.Equal("done" + Environment.NewLine, Run(new Sequence { Activities = { swallowing, new WriteLine { Text = "done" } } }));
        }

        [Fact]
        public void Session_WithoutAConnection_FailsWithTheActivityMessage()
        {
            var error = Assert.ThrowsAny<Exception>(() => Run(new TerminalSession()));

            Assert.Equal("No valid terminal connection found in input.", error.Message);
        }

        [Fact]
        public void Session_WithADisconnectedExistingConnection_Fails_AndAStepOutsideASessionFindsNone()
        {
            // This connection is constructed but never started, so the session sees it as
            // disconnected.
            var idle = new TerminalConnection(_vtConnection);

            var existing = Assert.ThrowsAny<Exception>(() => Run(new TerminalSession { ExistingConnection = idle }));
            var outside = Assert.ThrowsAny<Exception>(() => Run(new TerminalGetText()));

            Assert.Equal("Input Connection of type 'TerminalConnection' has been disconnected", existing.Message);
            Assert.Equal("Terminal emulator reported an 'SessionNotFound' error", outside.Message);
        }

        [Fact]
        public void Session_ForTheDeprecatedProvider_AndAStepMissingARequiredArgument_FailValidation()
        {
            // The deprecated provider and the missing Text argument are both rejected while the
            // workflow is validated, before any step runs. That is why both throw
            // InvalidWorkflowException rather than a runtime error.
            var session = new TerminalSession { ConnectionString = ConnectionStringHelper.Serialize(new ConnectionData { ProviderType = TerminalProviderType.UiPath }) };

            var error = Assert.Throws<InvalidWorkflowException>(() => Run(session));
            var missing = Assert.Throws<InvalidWorkflowException>(() => Run(Session(_vtConnection, new TerminalWaitScreenText { DelayMS = 0 })));

            Assert.Contains("Using Internal Terminal Provider is no longer supported", error.Message);
            Assert.Equal("Value for a required activity argument 'Text' was not supplied.", missing.Message);
        }
    }
}
