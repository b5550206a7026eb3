/*
 * Turns button presses into text commands for a video matrix. Each of the eleven digital inputs,
 * when pushed, builds one command string and writes it to the single string output TX_MATRIX. The
 * string uses the current numbers on the two analog inputs HDMI_INPUT and HDMI_OUTPUT. Those
 * analog inputs have no handlers, so they only supply values and must already hold the intended
 * numbers when the push arrives. LogosSplusInitialize creates every signal, registers it by index
 * and attaches the push handlers, so it must run before any event can reach the class. Every
 * handler follows the same pattern: format numbers, update TX_MATRIX, and hand errors and cleanup
 * to the base class.
 */
using Crestron.Logos.SplusObjects;
using Crestron.SimplSharp;

namespace UserModule_SWITCHER
{
    /// <summary>
    /// Keeps no state of its own apart from the signal objects and the NVRAM object. Each handler
    /// reads the analog inputs at the moment it runs and writes the result straight out, so pushes
    /// don't depend on each other.
    /// </summary>
    public class UserModuleClass_SWITCHER : Crestron.Logos.SplusObjects.SplusObject
    {
        /// <summary>
        /// Digital input indices run from 0 to 10, one per push handler. Index 0 is also used by
        /// HDMI_INPUT and TX_MATRIX, but that causes no clash because each kind of signal is added
        /// to its own list in LogosSplusInitialize.
        /// </summary>
        private const uint AV_SWITCHER__DigitalInput__ = 0u;
        private const uint HDMI_SCALER_BYPASS__DigitalInput__ = 1u;
        private const uint HDMI_SCALER_4K_1080P__DigitalInput__ = 2u;
        private const uint HDMI_SCALER_AUTO__DigitalInput__ = 3u;
        private const uint HDMI_ARC_ON__DigitalInput__ = 4u;
        private const uint HDMI_ARC_OFF__DigitalInput__ = 5u;
        private const uint HDMI_STREAM_ENABLE__DigitalInput__ = 6u;
        private const uint HDMI_STREAM_DISABLE__DigitalInput__ = 7u;
        private const uint SAVE_PRESET__DigitalInput__ = 8u;
        private const uint RECALL_PRESET__DigitalInput__ = 9u;
        private const uint CLEAR_PRESET__DigitalInput__ = 10u;
        /// <summary>
        /// Analog indices: 0 is the source number and 1 is the destination number. Every handler
        /// reads HDMI_OUTPUT, and only the AV_SWITCHER handler also reads HDMI_INPUT.
        /// </summary>
        private const uint HDMI_INPUT__AnalogSerialInput__ = 0u;
        private const uint HDMI_OUTPUT__AnalogSerialInput__ = 1u;
        /// <summary>
        /// Index of the one string output; every command from every handler goes out through this
        /// signal.
        /// </summary>
        private const uint TX_MATRIX__AnalogSerialOutput__ = 0u;
        private Crestron.Logos.SplusObjects.DigitalInput AV_SWITCHER;
        private Crestron.Logos.SplusObjects.DigitalInput HDMI_SCALER_BYPASS;
        private Crestron.Logos.SplusObjects.DigitalInput HDMI_SCALER_4K_1080P;
        private Crestron.Logos.SplusObjects.DigitalInput HDMI_SCALER_AUTO;
        private Crestron.Logos.SplusObjects.DigitalInput HDMI_ARC_ON;
        private Crestron.Logos.SplusObjects.DigitalInput HDMI_ARC_OFF;
        private Crestron.Logos.SplusObjects.DigitalInput HDMI_STREAM_ENABLE;
        private Crestron.Logos.SplusObjects.DigitalInput HDMI_STREAM_DISABLE;
        private Crestron.Logos.SplusObjects.DigitalInput SAVE_PRESET;
        private Crestron.Logos.SplusObjects.DigitalInput RECALL_PRESET;
        private Crestron.Logos.SplusObjects.DigitalInput CLEAR_PRESET;
        private Crestron.Logos.SplusObjects.AnalogInput HDMI_INPUT;
        private Crestron.Logos.SplusObjects.AnalogInput HDMI_OUTPUT;
        private Crestron.Logos.SplusObjects.StringOutput TX_MATRIX;
        /// <summary>
        /// Set in LogosSplusInitialize and then handed to the base NVRAM property. The nested type
        /// declares no members, so nothing is kept in it.
        /// </summary>
        private UserModuleClass_SWITCHER.SplusNVRAM _SplusNVRAM;
        /// <summary>
        /// Routes the source in HDMI_INPUT to the destination in HDMI_OUTPUT. For example, input 3
        /// and output 2 produce "s in 3 av out 2!".
        /// </summary>
        private object AV_SWITCHER_OnPush_0(object __EventInfo__)
        {
            // The framework passes the event as a plain object; the cast assumes it is always
            // signal event data, and the finally block needs it too.
            Crestron.Logos.SplusObjects.SignalEventArgs __SignalEventArg__ = (Crestron.Logos.SplusObjects.SignalEventArgs)__EventInfo__;
            try
            {
                // Starts the framework's per-event thread context. It must come before any signal
                // is read or written.
                SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
                Crestron.Logos.SplusObjects.CrestronString INCHAR;
                // Both buffers use ASCII and a capacity of 25 characters. A ushort in decimal
                // needs at most five digits (65535), so the numbers always fit.
                INCHAR  = new Crestron.Logos.SplusObjects.CrestronString( Crestron.Logos.SplusObjects.CrestronStringEncoding.eEncodingASCII, 25, this );
                Crestron.Logos.SplusObjects.CrestronString OUTCHAR;
                OUTCHAR  = new Crestron.Logos.SplusObjects.CrestronString( Crestron.Logos.SplusObjects.CrestronStringEncoding.eEncodingASCII, 25, this );
                
                
                __context__.SourceCodeLine = 168;
                // "{0:d}" writes the analog value as plain decimal with no padding, so 7 becomes
                // "7" rather than "007".
                MakeString ( INCHAR , "{0:d}", (ushort)( HDMI_INPUT  .UshortValue ) ) ; 
                __context__.SourceCodeLine = 169;
                MakeString ( OUTCHAR , "{0:d}", (ushort)( HDMI_OUTPUT  .UshortValue ) ) ; 
                __context__.SourceCodeLine = 170;
                // The string is built by concatenation in a fixed order and always ends with "!",
                // the same ending every command in this class uses.
                TX_MATRIX  .UpdateValue ( "s in " + INCHAR + " av out " + OUTCHAR + "!"  ) ; 
                
                
            }
            catch (System.Exception __edmException__)
            {
                // Any exception goes to the base class handler and is not rethrown, so a failed
                // push doesn't stop other events.
                ObjectCatchHandler(__edmException__);
            }
            finally
            {
                // Runs whether or not the body threw, and releases the context that
                // SplusThreadStartCode opened for this event.
                ObjectFinallyHandler(__SignalEventArg__);
            }
            // The return value is the module itself; the framework's wrapper, not this code,
            // decides what to do with it.
            return this;
            
        }
        
    /// <summary>
    /// Sends the scaler command with mode 1 for the destination in HDMI_OUTPUT. HDMI_INPUT is
    /// ignored here. For example, output 4 gives "s hdmi 4 scaler 1!".
    /// </summary>
    private object HDMI_SCALER_BYPASS_OnPush_1(object __EventInfo__)
    {
        Crestron.Logos.SplusObjects.SignalEventArgs __SignalEventArg__ = (Crestron.Logos.SplusObjects.SignalEventArgs)__EventInfo__;
        try
        {
            SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            Crestron.Logos.SplusObjects.CrestronString OUTCHAR;
            OUTCHAR  = new Crestron.Logos.SplusObjects.CrestronString( Crestron.Logos.SplusObjects.CrestronStringEncoding.eEncodingASCII, 25, this );
            
            
            __context__.SourceCodeLine = 180;
            // The destination number is read at push time, so changing HDMI_OUTPUT afterwards has
            // no effect on a command already sent.
            MakeString ( OUTCHAR , "{0:d}", (ushort)( HDMI_OUTPUT  .UshortValue ) ) ; 
            __context__.SourceCodeLine = 181;
            TX_MATRIX  .UpdateValue ( "s hdmi " + OUTCHAR + " scaler 1!"  ) ; 
            
            
        }
        catch (System.Exception __edmException__)
        {
            ObjectCatchHandler(__edmException__);
        }
        finally
        {
            ObjectFinallyHandler(__SignalEventArg__);
        }
        return this;
        
    }
    
/// <summary>
/// Same as the bypass handler but with scaler mode 2. For example, output 1 gives "s hdmi 1 scaler
/// 2!".
/// </summary>
private object HDMI_SCALER_4K_1080P_OnPush_2(object __EventInfo__)
{
    Crestron.Logos.SplusObjects.SignalEventArgs __SignalEventArg__ = (Crestron.Logos.SplusObjects.SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        Crestron.Logos.SplusObjects.CrestronString OUTCHAR;
        OUTCHAR  = new Crestron.Logos.SplusObjects.CrestronString( Crestron.Logos.SplusObjects.CrestronStringEncoding.eEncodingASCII, 25, this );
        
        
        __context__.SourceCodeLine = 192;
        MakeString ( OUTCHAR , "{0:d}", (ushort)( HDMI_OUTPUT  .UshortValue ) ) ; 
        __context__.SourceCodeLine = 193;
        TX_MATRIX  .UpdateValue ( "s hdmi " + OUTCHAR + " scaler 2!"  ) ; 
        
        
    }
    catch (System.Exception __edmException__)
    {
        ObjectCatchHandler(__edmException__);
    }
    finally
    {
        ObjectFinallyHandler(__SignalEventArg__);
    }
    return this;
    
}

/// <summary>
/// Same scaler command with mode 3. The three scaler buttons differ only in that last number (1, 2,
/// 3).
/// </summary>
private object HDMI_SCALER_AUTO_OnPush_3(object __EventInfo__)
{
    Crestron.Logos.SplusObjects.SignalEventArgs __SignalEventArg__ = (Crestron.Logos.SplusObjects.SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        Crestron.Logos.SplusObjects.CrestronString OUTCHAR;
        OUTCHAR  = new Crestron.Logos.SplusObjects.CrestronString( Crestron.Logos.SplusObjects.CrestronStringEncoding.eEncodingASCII, 25, this );
        
        
        __context__.SourceCodeLine = 203;
        MakeString ( OUTCHAR , "{0:d}", (ushort)( HDMI_OUTPUT  .UshortValue ) ) ; 
        __context__.SourceCodeLine = 204;
        TX_MATRIX  .UpdateValue ( "s hdmi " + OUTCHAR + " scaler 3!"  ) ; 
        
        
    }
    catch (System.Exception __edmException__)
    {
        ObjectCatchHandler(__edmException__);
    }
    finally
    {
        ObjectFinallyHandler(__SignalEventArg__);
    }
    return this;
    
}

/// <summary>
/// Sends the ARC command with value 1 for the HDMI_OUTPUT destination. For example, output 2 gives
/// "s hdmi 2 arc 1!".
/// </summary>
private object HDMI_ARC_ON_OnPush_4(object __EventInfo__)
{
    Crestron.Logos.SplusObjects.SignalEventArgs __SignalEventArg__ = (Crestron.Logos.SplusObjects.SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        Crestron.Logos.SplusObjects.CrestronString OUTCHAR;
        OUTCHAR  = new Crestron.Logos.SplusObjects.CrestronString( Crestron.Logos.SplusObjects.CrestronStringEncoding.eEncodingASCII, 25, this );
        
        
        __context__.SourceCodeLine = 214;
        MakeString ( OUTCHAR , "{0:d}", (ushort)( HDMI_OUTPUT  .UshortValue ) ) ; 
        __context__.SourceCodeLine = 215;
        TX_MATRIX  .UpdateValue ( "s hdmi " + OUTCHAR + " arc 1!"  ) ; 
        
        
    }
    catch (System.Exception __edmException__)
    {
        ObjectCatchHandler(__edmException__);
    }
    finally
    {
        ObjectFinallyHandler(__SignalEventArg__);
    }
    return this;
    
}

/// <summary>
/// Counterpart of the ARC-on handler: the same string but ending in "arc 0!".
/// </summary>
private object HDMI_ARC_OFF_OnPush_5(object __EventInfo__)
{
    Crestron.Logos.SplusObjects.SignalEventArgs __SignalEventArg__ = (Crestron.Logos.SplusObjects.SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        Crestron.Logos.SplusObjects.CrestronString OUTCHAR;
        OUTCHAR  = new Crestron.Logos.SplusObjects.CrestronString( Crestron.Logos.SplusObjects.CrestronStringEncoding.eEncodingASCII, 25, this );
        
        
        __context__.SourceCodeLine = 225;
        MakeString ( OUTCHAR , "{0:d}", (ushort)( HDMI_OUTPUT  .UshortValue ) ) ; 
        __context__.SourceCodeLine = 226;
        TX_MATRIX  .UpdateValue ( "s hdmi " + OUTCHAR + " arc 0!"  ) ; 
        
        
    }
    catch (System.Exception __edmException__)
    {
        ObjectCatchHandler(__edmException__);
    }
    finally
    {
        ObjectFinallyHandler(__SignalEventArg__);
    }
    return this;
    
}

/// <summary>
/// Sends the stream command with value 1 for the HDMI_OUTPUT destination. For example, output 3
/// gives "s hdmi 3 stream 1!".
/// </summary>
private object HDMI_STREAM_ENABLE_OnPush_6(object __EventInfo__)
{
    Crestron.Logos.SplusObjects.SignalEventArgs __SignalEventArg__ = (Crestron.Logos.SplusObjects.SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        Crestron.Logos.SplusObjects.CrestronString OUTCHAR;
        OUTCHAR  = new Crestron.Logos.SplusObjects.CrestronString( Crestron.Logos.SplusObjects.CrestronStringEncoding.eEncodingASCII, 25, this );
        
        
        __context__.SourceCodeLine = 234;
        MakeString ( OUTCHAR , "{0:d}", (ushort)( HDMI_OUTPUT  .UshortValue ) ) ; 
        __context__.SourceCodeLine = 235;
        TX_MATRIX  .UpdateValue ( "s hdmi " + OUTCHAR + " stream 1!"  ) ; 
        
        
    }
    catch (System.Exception __edmException__)
    {
        ObjectCatchHandler(__edmException__);
    }
    finally
    {
        ObjectFinallyHandler(__SignalEventArg__);
    }
    return this;
    
}

/// <summary>
/// Counterpart of the stream-enable handler, with value 0. Pushing enable and then disable sends
/// two separate commands, and nothing here tracks the current state.
/// </summary>
private object HDMI_STREAM_DISABLE_OnPush_7(object __EventInfo__)
{
    Crestron.Logos.SplusObjects.SignalEventArgs __SignalEventArg__ = (Crestron.Logos.SplusObjects.SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        Crestron.Logos.SplusObjects.CrestronString OUTCHAR;
        OUTCHAR  = new Crestron.Logos.SplusObjects.CrestronString( Crestron.Logos.SplusObjects.CrestronStringEncoding.eEncodingASCII, 25, this );
        
        
        __context__.SourceCodeLine = 244;
        MakeString ( OUTCHAR , "{0:d}", (ushort)( HDMI_OUTPUT  .UshortValue ) ) ; 
        __context__.SourceCodeLine = 245;
        TX_MATRIX  .UpdateValue ( "s hdmi " + OUTCHAR + " stream 0!"  ) ; 
        
        
    }
    catch (System.Exception __edmException__)
    {
        ObjectCatchHandler(__edmException__);
    }
    finally
    {
        ObjectFinallyHandler(__SignalEventArg__);
    }
    return this;
    
}

/// <summary>
/// The number after "preset" comes from HDMI_OUTPUT, not HDMI_INPUT. For example, a value of 5
/// gives "s save preset 5!".
/// </summary>
private object SAVE_PRESET_OnPush_8(object __EventInfo__)
{
    Crestron.Logos.SplusObjects.SignalEventArgs __SignalEventArg__ = (Crestron.Logos.SplusObjects.SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        Crestron.Logos.SplusObjects.CrestronString OUTCHAR;
        OUTCHAR  = new Crestron.Logos.SplusObjects.CrestronString( Crestron.Logos.SplusObjects.CrestronStringEncoding.eEncodingASCII, 25, this );
        
        
        __context__.SourceCodeLine = 255;
        MakeString ( OUTCHAR , "{0:d}", (ushort)( HDMI_OUTPUT  .UshortValue ) ) ; 
        __context__.SourceCodeLine = 256;
        TX_MATRIX  .UpdateValue ( "s save preset " + OUTCHAR + "!"  ) ; 
        
        
    }
    catch (System.Exception __edmException__)
    {
        ObjectCatchHandler(__edmException__);
    }
    finally
    {
        ObjectFinallyHandler(__SignalEventArg__);
    }
    return this;
    
}

/// <summary>
/// Same number source as save. A value of 5 gives "s recall preset 5!".
/// </summary>
private object RECALL_PRESET_OnPush_9(object __EventInfo__)
{
    Crestron.Logos.SplusObjects.SignalEventArgs __SignalEventArg__ = (Crestron.Logos.SplusObjects.SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        Crestron.Logos.SplusObjects.CrestronString OUTCHAR;
        OUTCHAR  = new Crestron.Logos.SplusObjects.CrestronString( Crestron.Logos.SplusObjects.CrestronStringEncoding.eEncodingASCII, 25, this );
        
        
        __context__.SourceCodeLine = 266;
        MakeString ( OUTCHAR , "{0:d}", (ushort)( HDMI_OUTPUT  .UshortValue ) ) ; 
        __context__.SourceCodeLine = 267;
        TX_MATRIX  .UpdateValue ( "s recall preset " + OUTCHAR + "!"  ) ; 
        
        
    }
    catch (System.Exception __edmException__)
    {
        ObjectCatchHandler(__edmException__);
    }
    finally
    {
        ObjectFinallyHandler(__SignalEventArg__);
    }
    return this;
    
}

/// <summary>
/// Same number source as save and recall. A value of 5 gives "s clear preset 5!".
/// </summary>
private object CLEAR_PRESET_OnPush_10(object __EventInfo__)
{
    Crestron.Logos.SplusObjects.SignalEventArgs __SignalEventArg__ = (Crestron.Logos.SplusObjects.SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        Crestron.Logos.SplusObjects.CrestronString OUTCHAR;
        OUTCHAR  = new Crestron.Logos.SplusObjects.CrestronString( Crestron.Logos.SplusObjects.CrestronStringEncoding.eEncodingASCII, 25, this );
        
        
        __context__.SourceCodeLine = 278;
        MakeString ( OUTCHAR , "{0:d}", (ushort)( HDMI_OUTPUT  .UshortValue ) ) ; 
        __context__.SourceCodeLine = 279;
        TX_MATRIX  .UpdateValue ( "s clear preset " + OUTCHAR + "!"  ) ; 
        
        
    }
    catch (System.Exception __edmException__)
    {
        ObjectCatchHandler(__edmException__);
    }
    finally
    {
        ObjectFinallyHandler(__SignalEventArg__);
    }
    return this;
    
}

/// <summary>
/// Builds every signal object before any handler is attached, because the handlers read and write
/// these fields. Each signal is created with its index constant and then added to the base class
/// list of its kind under the same index.
/// </summary>
public override void LogosSplusInitialize()
{
    // Copies the host name resolver from a socket info object into the initial parameters.
    SocketInfo __socketinfo__ = new SocketInfo( 1, this );
    InitialParametersClass.ResolveHostName = __socketinfo__.ResolveHostName;
    // Created first, but only assigned to NVRAM at the end, after its attribute list is filled.
    _SplusNVRAM = new SplusNVRAM( this );
    
    AV_SWITCHER = new Crestron.Logos.SplusObjects.DigitalInput( AV_SWITCHER__DigitalInput__, this );
    m_DigitalInputList.Add( AV_SWITCHER__DigitalInput__, AV_SWITCHER );
    
    HDMI_SCALER_BYPASS = new Crestron.Logos.SplusObjects.DigitalInput( HDMI_SCALER_BYPASS__DigitalInput__, this );
    m_DigitalInputList.Add( HDMI_SCALER_BYPASS__DigitalInput__, HDMI_SCALER_BYPASS );
    
    HDMI_SCALER_4K_1080P = new Crestron.Logos.SplusObjects.DigitalInput( HDMI_SCALER_4K_1080P__DigitalInput__, this );
    m_DigitalInputList.Add( HDMI_SCALER_4K_1080P__DigitalInput__, HDMI_SCALER_4K_1080P );
    
    HDMI_SCALER_AUTO = new Crestron.Logos.SplusObjects.DigitalInput( HDMI_SCALER_AUTO__DigitalInput__, this );
    m_DigitalInputList.Add( HDMI_SCALER_AUTO__DigitalInput__, HDMI_SCALER_AUTO );
    
    HDMI_ARC_ON = new Crestron.Logos.SplusObjects.DigitalInput( HDMI_ARC_ON__DigitalInput__, this );
    m_DigitalInputList.Add( HDMI_ARC_ON__DigitalInput__, HDMI_ARC_ON );
    
    HDMI_ARC_OFF = new Crestron.Logos.SplusObjects.DigitalInput( HDMI_ARC_OFF__DigitalInput__, this );
    m_DigitalInputList.Add( HDMI_ARC_OFF__DigitalInput__, HDMI_ARC_OFF );
    
    HDMI_STREAM_ENABLE = new Crestron.Logos.SplusObjects.DigitalInput( HDMI_STREAM_ENABLE__DigitalInput__, this );
    m_DigitalInputList.Add( HDMI_STREAM_ENABLE__DigitalInput__, HDMI_STREAM_ENABLE );
    
    HDMI_STREAM_DISABLE = new Crestron.Logos.SplusObjects.DigitalInput( HDMI_STREAM_DISABLE__DigitalInput__, this );
    m_DigitalInputList.Add( HDMI_STREAM_DISABLE__DigitalInput__, HDMI_STREAM_DISABLE );
    
    SAVE_PRESET = new Crestron.Logos.SplusObjects.DigitalInput( SAVE_PRESET__DigitalInput__, this );
    m_DigitalInputList.Add( SAVE_PRESET__DigitalInput__, SAVE_PRESET );
    
    RECALL_PRESET = new Crestron.Logos.SplusObjects.DigitalInput( RECALL_PRESET__DigitalInput__, this );
    m_DigitalInputList.Add( RECALL_PRESET__DigitalInput__, RECALL_PRESET );
    
    CLEAR_PRESET = new Crestron.Logos.SplusObjects.DigitalInput( CLEAR_PRESET__DigitalInput__, this );
    m_DigitalInputList.Add( CLEAR_PRESET__DigitalInput__, CLEAR_PRESET );
    
    // Analog inputs get no handler below, so changing them sends nothing by itself.
    HDMI_INPUT = new Crestron.Logos.SplusObjects.AnalogInput( HDMI_INPUT__AnalogSerialInput__, this );
    m_AnalogInputList.Add( HDMI_INPUT__AnalogSerialInput__, HDMI_INPUT );
    
    HDMI_OUTPUT = new Crestron.Logos.SplusObjects.AnalogInput( HDMI_OUTPUT__AnalogSerialInput__, this );
    m_AnalogInputList.Add( HDMI_OUTPUT__AnalogSerialInput__, HDMI_OUTPUT );
    
    // Registered under the string output list, which is kept apart from the input lists.
    TX_MATRIX = new Crestron.Logos.SplusObjects.StringOutput( TX_MATRIX__AnalogSerialOutput__, this );
    m_StringOutputList.Add( TX_MATRIX__AnalogSerialOutput__, TX_MATRIX );
    
    // Each digital input gets one handler that fires on push only; releases trigger nothing.
    // Registration order has no effect because each handler is tied to its own input.
    AV_SWITCHER.OnDigitalPush.Add( new Crestron.Logos.SplusObjects.InputChangeHandlerWrapper( AV_SWITCHER_OnPush_0, false ) );
    HDMI_SCALER_BYPASS.OnDigitalPush.Add( new Crestron.Logos.SplusObjects.InputChangeHandlerWrapper( HDMI_SCALER_BYPASS_OnPush_1, false ) );
    HDMI_SCALER_4K_1080P.OnDigitalPush.Add( new Crestron.Logos.SplusObjects.InputChangeHandlerWrapper( HDMI_SCALER_4K_1080P_OnPush_2, false ) );
    HDMI_SCALER_AUTO.OnDigitalPush.Add( new Crestron.Logos.SplusObjects.InputChangeHandlerWrapper( HDMI_SCALER_AUTO_OnPush_3, false ) );
    HDMI_ARC_ON.OnDigitalPush.Add( new Crestron.Logos.SplusObjects.InputChangeHandlerWrapper( HDMI_ARC_ON_OnPush_4, false ) );
    HDMI_ARC_OFF.OnDigitalPush.Add( new Crestron.Logos.SplusObjects.InputChangeHandlerWrapper( HDMI_ARC_OFF_OnPush_5, false ) );
    HDMI_STREAM_ENABLE.OnDigitalPush.Add( new Crestron.Logos.SplusObjects.InputChangeHandlerWrapper( HDMI_STREAM_ENABLE_OnPush_6, false ) );
    HDMI_STREAM_DISABLE.OnDigitalPush.Add( new Crestron.Logos.SplusObjects.InputChangeHandlerWrapper( HDMI_STREAM_DISABLE_OnPush_7, false ) );
    SAVE_PRESET.OnDigitalPush.Add( new Crestron.Logos.SplusObjects.InputChangeHandlerWrapper( SAVE_PRESET_OnPush_8, false ) );
    RECALL_PRESET.OnDigitalPush.Add( new Crestron.Logos.SplusObjects.InputChangeHandlerWrapper( RECALL_PRESET_OnPush_9, false ) );
    CLEAR_PRESET.OnDigitalPush.Add( new Crestron.Logos.SplusObjects.InputChangeHandlerWrapper( CLEAR_PRESET_OnPush_10, false ) );
    // Filled before the object is exposed through NVRAM on the next line.
    _SplusNVRAM.PopulateCustomAttributeList( true );
    
    NVRAM = _SplusNVRAM;
    
}

/// <summary>
/// Takes no action; all setup happens in LogosSplusInitialize.
/// </summary>
public override void LogosSimplSharpInitialize()
{
    
    
}

/// <summary>
/// Passes the instance name, reference ID and string encoding straight to the base class. Signals
/// are not created here but in LogosSplusInitialize.
/// </summary>
public UserModuleClass_SWITCHER ( string InstanceName, string ReferenceID, Crestron.Logos.SplusObjects.CrestronStringEncoding nEncodingType ) : base( InstanceName, ReferenceID, nEncodingType ) {}

/// <summary>
/// Returns an integer instead of a bool: 1 for null and 0 otherwise.
/// </summary>
public int IsNull( object obj )
{
    return (obj == null) ? 1 : 0;
}

/// <summary>
/// Static, so one lock object is shared by every instance of this module class in the process.
/// </summary>
static Crestron.SimplSharp.CCriticalSection g_criticalSection = new Crestron.SimplSharp.CCriticalSection();


/// <summary>
/// Declares no fields, so the NVRAM area it describes is empty.
/// </summary>
[Crestron.Logos.SplusObjects.SplusStruct(-1, true, false)]
public class SplusNVRAM : Crestron.Logos.SplusObjects.SplusStructureBase
{
    
    public SplusNVRAM( Crestron.Logos.SplusObjects.SplusObject __caller__ ) : base ( __caller__ ) { }
}


/// <summary>
/// Thin wrapper over the CEvent class that turns each bool result into 1 for true or 0 for false.
/// </summary>
public class __CEvent__ : Crestron.SimplSharp.CEvent
{
    public __CEvent__() {}
    public void Close() { base.Close(); }
    public int Reset() { return base.Reset() ? 1 : 0; }    
    public int Set() { return base.Set() ? 1 : 0; }    
    /// <summary>
    /// The timeout is in milliseconds. The method returns 1 if the event was signaled and 0 if the
    /// base Wait returned false.
    /// </summary>
    public int Wait( int timeOutInMs ) { return base.Wait( timeOutInMs ) ? 1 : 0; }     
}
    /// <summary>
    /// Wraps the CMutex class the same way, turning the wait result into 1 or 0.
    /// </summary>
    public class __CMutex__ : Crestron.SimplSharp.CMutex
{
    public __CMutex__() {}
    public void Close() { base.Close(); }
    public void ReleaseMutex() { base.ReleaseMutex(); }
    /// <summary>
    /// Returns 1 when the base wait reports that the mutex was acquired, and 0 otherwise.
    /// </summary>
    public int WaitForMutex() { return base.WaitForMutex() ? 1 : 0; }   
}
}
}
