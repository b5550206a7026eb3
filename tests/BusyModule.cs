/*
 * Keeps a main loop busy so the manager has a running thread and a current source line to report,
 * and copies digital input join 0 onto output join 0. LogosSplusInitialize registers both signals
 * under key 0 and hooks Changed to input changes. Each change runs between SplusThreadStartCode
 * and ObjectFinallyHandler, the same bracket FunctionMain puts around its loop.
 */
using System;
using System.Threading;
using Crestron.Logos.SplusObjects;

namespace SplusManager.Tests
{
    /// <summary>
    /// A module whose main thread keeps running at line 12 until the program stops, and whose
    /// digital input 1 drives digital output 1.
    /// </summary>
    public class BusyModule : SplusObject
    {
        private DigitalInput input;
        private DigitalOutput output;

        public BusyModule(string instanceName, string referenceId, CrestronStringEncoding encoding)
            : base(instanceName, referenceId, encoding) { }

        public override void LogosSplusInitialize()
        {
            input = new DigitalInput(0, this);
            m_DigitalInputList.Add(0, input);
            output = new DigitalOutput(0, this);
            m_DigitalOutputList.Add(0, output);
            input.OnDigitalChange.Add(new InputChangeHandlerWrapper(Changed, false));
        }

        private object Changed(object eventInfo)
        {
            SignalEventArgs args = (SignalEventArgs)eventInfo;
            try
            {
                SplusThreadStartCode(args);
                output.Value = input.Value;
            }
            catch (Exception e) { ObjectCatchHandler(e); }
            finally { ObjectFinallyHandler(args); }
            return this;
        }

        public override object FunctionMain(object obj)
        {
            try
            {
                SplusExecutionContext context = SplusFunctionMainStartCode();
                while (true)
                {
                    context.SourceCodeLine = 12;
                    Thread.Sleep(50);
                }
            }
            catch (Exception e) { ObjectCatchHandler(e); }
            finally { ObjectFinallyHandler(); }
            return obj;
        }
    }
}
