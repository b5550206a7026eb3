/*
 * Routes lines that arrive on one serial buffer input to one of two destinations. Each change to
 * the buffer runs the change handler. A line ending in "]\r\n" that carries the case-insensitive
 * tag "#*PORT" goes to the numbered port output chosen by the digits after the tag. A line ending
 * only in "\r\n" goes to the single main output. LogosSplusInitialize must run first, because it
 * builds the buffer, the outputs and the working strings and attaches the handler. The parse
 * fields NSTART, NLEN and NZONE are shared across runs of the handler and rewritten for each
 * tagged line.
 */
namespace UserModule_SYNEVO
{
    using System;
    using Crestron.Logos.SplusLibrary;
    using Crestron.Logos.SplusObjects;
    using Crestron.SimplSharp;
    using S = Crestron.Logos.SplusObjects;
    using SP = Crestron.Logos.SplusLibrary;
    
    /// <summary>
    /// Summary description for UserModuleClass_SYNEVO.
    /// </summary>
    public class UserModuleClass_SYNEVO : SplusObject
    {
        private static CCriticalSection g_criticalSection = new CCriticalSection();
        
        [SplusStructAttribute(-1, true, false)]
        public class SplusNVRAM : SplusStructureBase
        {
        
            public SplusNVRAM( SplusObject __caller__ ) : base( __caller__ ) { }
        }
        
        
        
        
        /// <summary>
        /// Wraps CEvent so that Reset, Set and Wait report their bool results as 1 or 0.
        /// </summary>
        public class __CEvent__ : CEvent
        {
            public __CEvent__() {}
            public void Close() { base.Close();}
            public Int32 Reset() { return (base.Reset() == true) ? (Int32)1 : (Int32)0;}
            public Int32 Set() { return (base.Set() == true) ? (Int32)1 : (Int32)0;}
            public Int32 Wait( Int32 timeOutInMs ) { return (base.Wait( timeOutInMs ) == true) ? 1 : 0;}
        }
            
        /// <summary>
        /// WaitForMutex reports 1 when the mutex was obtained and 0 otherwise.
        /// </summary>
        public class __CMutex__ : CMutex
        {
            public __CMutex__() {}
            public void Close() { base.Close();}
            public void ReleaseMutex() { base.ReleaseMutex();}
            public Int32 WaitForMutex() { return base.WaitForMutex() == true ? (Int32)1 : (Int32)0;}
            }
        
        const uint FM_SWT_MOD___DOLLAR____AnalogSerialInput__ = 0;
        const uint TO_MAIN___DOLLAR____AnalogSerialOutput__ = 0;
        /// <summary>
        /// Port outputs start at output index 1, after the main output at 0, and take indices 1 to
        /// 32.
        /// </summary>
        const uint TO_COMPORT_MOD___DOLLAR____AnalogSerialOutput__ = 1;
        BufferInput FM_SWT_MOD___DOLLAR__;
        StringOutput TO_MAIN___DOLLAR__;
        InOutArray<StringOutput> TO_COMPORT_MOD___DOLLAR__;
        CrestronString SJUNK__DOLLAR__;
        CrestronString STEMP__DOLLAR__;
        /// <summary>
        /// Working values for the tagged-line parse: NSTART is the tag length to skip, NLEN is the
        /// length of the tag plus its number, and NZONE is the chosen port.
        /// </summary>
        ushort NLEN = 0;
        ushort NSTART = 0;
        ushort NZONE = 0;
        SplusNVRAM _SplusNVRAM = null;
        
        public UserModuleClass_SYNEVO ( string InstanceName, string ReferenceID, Crestron.Logos.SplusObjects.CrestronStringEncoding nEncodingType ) : base( InstanceName, ReferenceID, nEncodingType ) {}
        
        
        
        /// <summary>
        /// Runs on every change of the input buffer. Text builds up in the buffer until a
        /// terminator appears, so a call that finds no terminator does nothing.
        /// </summary>
        object FM_SWT_MOD___DOLLAR___OnChange_0 ( Object __EventInfo__ )
        
            { 
            SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__; 
            try 
            { 
                SplusExecutionContext __context__ = SplusThreadStartCode( __SignalEventArg__ );
                
                __context__.SourceCodeLine = 33;
                // The "]\r\n" test must come before the bare "\r\n" test, because every tagged
                // line also contains "\r\n". In the other order, tagged lines would go to the main
                // output.
                if ( Functions.TestForTrue  ( ( Functions.Find( "]\r\n" , FM_SWT_MOD___DOLLAR__ ))  ) ) 
                    {
                    __context__.SourceCodeLine = 35;
                    if ( Functions.TestForTrue  ( ( Functions.FindNoCase( "#*PORT" , FM_SWT_MOD___DOLLAR__ ))  ) ) 
                        {
                        __context__.SourceCodeLine = 37;
                        NSTART = (ushort) ( 6 ) ; 
                        __context__.SourceCodeLine = 39;
                        // The parse expects the line to begin with the six-character tag. Example:
                        // for "#*PORT3[abc]\r\n" the "[" is at position 8, so NLEN is 7 and Left
                        // gives "#*PORT3".
                        NLEN = (ushort) ( (Functions.Find( "[" , FM_SWT_MOD___DOLLAR__ ) - 1) ) ; 
                        __context__.SourceCodeLine = 40;
                        STEMP__DOLLAR__  .UpdateValue ( Functions.Left (  (CrestronString) ( FM_SWT_MOD___DOLLAR__ ), (int)( NLEN ) )  ) ; 
                        __context__.SourceCodeLine = 41;
                        // Remove with a count moves the first six characters, the tag, from STEMP
                        // into SJUNK. In the example this leaves "3", which Atoi turns into zone
                        // 3.
                        SJUNK__DOLLAR__  .UpdateValue ( Functions.Remove (  (int) ( NSTART ), STEMP__DOLLAR__ )  ) ; 
                        __context__.SourceCodeLine = 42;
                        NZONE = (ushort) ( Functions.Atoi( STEMP__DOLLAR__ ) ) ; 
                        __context__.SourceCodeLine = 44;
                        // Remove takes everything up to and including the first "]\r\n", so the
                        // port receives the whole line with its tag and terminator. The port array
                        // is indexed from 1.
                        TO_COMPORT_MOD___DOLLAR__[ NZONE]  .UpdateValue ( Functions.Remove ( "]\r\n" , FM_SWT_MOD___DOLLAR__ )  ) ; 
                        } 
                    
                    __context__.SourceCodeLine = 46;
                    // Clearing here drops any text after the first terminator. A terminated line
                    // without the tag is thrown away and produces no output.
                    Functions.ClearBuffer ( FM_SWT_MOD___DOLLAR__ ) ; 
                    } 
                
                else 
                    {
                    __context__.SourceCodeLine = 49;
                    if ( Functions.TestForTrue  ( ( Functions.Find( "\r\n" , FM_SWT_MOD___DOLLAR__ ))  ) ) 
                        {
                        __context__.SourceCodeLine = 51;
                        // The main output receives the line with its "\r\n" still attached.
                        TO_MAIN___DOLLAR__  .UpdateValue ( Functions.Remove ( "\r\n" , FM_SWT_MOD___DOLLAR__ )  ) ; 
                        __context__.SourceCodeLine = 52;
                        Functions.ClearBuffer ( FM_SWT_MOD___DOLLAR__ ) ; 
                        } 
                    
                    // An unfinished chunk stays in the buffer, so a line split across two
                    // changes is handled when its end arrives.
                    }
                
                
            }
            catch(Exception e) { ObjectCatchHandler(e); }
            finally { ObjectFinallyHandler( __SignalEventArg__ ); }
            return this;
            
        }
        
    public override object FunctionMain (  object __obj__ ) 
        { 
        try
        {
            SplusExecutionContext __context__ = SplusFunctionMainStartCode();
            
            __context__.SourceCodeLine = 62;
            // FunctionMain waits here until initialization is reported complete and starts nothing
            // else.
            WaitForInitializationComplete ( ) ; 
            
            
        }
        catch(Exception e) { ObjectCatchHandler(e); }
        finally { ObjectFinallyHandler( ); }
        return __obj__;
        
        }
    
    public override void LogosSplusInitialize()
    {
        _SplusNVRAM = new SplusNVRAM( this );
        
        // Each working string holds at most 12 characters, in ANSI encoding.
        SJUNK__DOLLAR__  = new CrestronString( CrestronStringEncoding.eEncodingANSI, 12, this );
        STEMP__DOLLAR__  = new CrestronString( CrestronStringEncoding.eEncodingANSI, 12, this );
        
        TO_MAIN___DOLLAR__ = new StringOutput( TO_MAIN___DOLLAR____AnalogSerialOutput__, this );
        m_StringOutputList.Add( TO_MAIN___DOLLAR____AnalogSerialOutput__, TO_MAIN___DOLLAR__ );
        
        // InOutArray is indexed from 1, hence i+1, while the signal numbers are the base constant
        // plus i.
        TO_COMPORT_MOD___DOLLAR__ = new InOutArray<StringOutput>( 32, this );
        for( uint i = 0; i < 32; i++ )
        {
            TO_COMPORT_MOD___DOLLAR__[i+1] = new StringOutput( TO_COMPORT_MOD___DOLLAR____AnalogSerialOutput__ + i, this );
            m_StringOutputList.Add( TO_COMPORT_MOD___DOLLAR____AnalogSerialOutput__ + i, TO_COMPORT_MOD___DOLLAR__[i+1] );
        }
        
        // The buffer holds up to 256 characters, which lets a partial line wait across several
        // changes.
        FM_SWT_MOD___DOLLAR__ = new BufferInput( FM_SWT_MOD___DOLLAR____AnalogSerialInput__, 256, this );
        m_StringInputList.Add( FM_SWT_MOD___DOLLAR____AnalogSerialInput__, FM_SWT_MOD___DOLLAR__ );
        
        
        FM_SWT_MOD___DOLLAR__.OnSerialChange.Add( new InputChangeHandlerWrapper( FM_SWT_MOD___DOLLAR___OnChange_0, true ) );
        
        
        _SplusNVRAM.PopulateCustomAttributeList( true );
        
        NVRAM = _SplusNVRAM;
        
    }
    
    public override void LogosSimplSharpInitialize()
    {
        
        
    }
    
    /// <summary>
    /// Returns 1 for null and 0 otherwise, as an integer rather than a bool.
    /// </summary>
    public int IsNull ( object obj )
    {
        return (obj == null) ? 1 : 0;
    }
    
}

}
