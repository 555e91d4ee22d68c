/*
 * Checks four program behaviours that touch process-wide state: the console writer, the shared
 * Commands instance, the stored options and the resource texts. Each test that changes such state
 * puts it back in a finally block, so a failing assertion does not leak into other tests.
 */
using System;
using System.ComponentModel;
using NLog;
using NLog.Config;
using NLog.Targets;
using WELNEVEL.NAVIS;
using WELNEVEL.NAVIS.Properties;
using Xunit;

namespace Navis.Tests
{
    public class ProgramPartsTests
    {
        [Fact]
        public void ConsoleOutputLandsInTheLog()
        {
            var memory = new MemoryTarget { Layout = "${message}" };
            var config = new LoggingConfiguration();
            // Only Info messages from the logger named "stdout" reach the memory target, so the
            // test passes only if LoggerWriter logs there at that level.
            config.AddRule(LogLevel.Info, LogLevel.Info, memory, "stdout");
            LogManager.Configuration = config;
            var console = Console.Out;
            Console.SetOut(new LoggerWriter("stdout"));
            try
            {
                Console.WriteLine("position fixed");
            }
            finally
            {
                Console.SetOut(console);
            }
            // The runtime's TextWriter may hand the line ending over in a write of its own.
            Assert.Equal("position fixed" + Environment.NewLine, string.Concat(memory.Logs));
        }

        [Fact]
        public void SettingACommandNotifiesItsBindings()
        {
            PropertyChangedEventArgs raised = null;
            object sender = null;
            PropertyChangedEventHandler handler = (s, e) => { sender = s; raised = e; };
            // Commands.Instance is shared, so the handler is removed in finally to keep it from
            // outliving this test.
            Commands.Instance.PropertyChanged += handler;
            try
            {
                Commands.Instance.FullScreenCommand = null;
            }
            finally
            {
                Commands.Instance.PropertyChanged -= handler;
            }
            Assert.Same(Commands.Instance, sender);
            Assert.Equal("FullScreenCommand", raised.PropertyName);
        }

        [Fact]
        public void OptionsWrittenAreReadBackAfterTheSettingsReload()
        {
            var helper = new OptionsReadWriteHelper();
            // The stored options are kept and written back afterwards, because Write changes
            // persisted user settings.
            string saved = helper.Read();
            try
            {
                helper.Write("<Options><GeneralProperties /></Options>");
                // Reload refreshes the settings from their stored values, so the Read that follows
                // shows whether the write persisted.
                Settings.Default.Reload();
                Assert.Equal("<Options><GeneralProperties /></Options>", helper.Read());
            }
            finally
            {
                helper.Write(saved);
            }
        }

        [Fact]
        public void TextsComeFromTheResources()
        {
            Assert.Equal("Keyboard shortcuts", TH.Localise("opt_shortcuts_title"));
        }
    }
}
